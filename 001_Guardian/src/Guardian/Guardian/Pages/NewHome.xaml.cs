using System;
using System.Collections.Generic;
using System.Linq;
using Guardian.Helpers;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian
{
    // The parent's home: the children of the session's parent, and the pages of the chosen child
    public partial class NewHome : ContentPage
    {
        readonly Navigation _navigation = new Navigation();
        List<ChildModel> _childs = new List<ChildModel>();
        ChildModel _childModel;

        public NewHome()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadPage();
        }

        void LoadPage()
        {
            try
            {
                var parentModel = SessionManager.GetParentFromSession();
                if (string.IsNullOrWhiteSpace(parentModel?.Email))
                {
                    _navigation.RedirectToStartPage();
                    return;
                }

                lblParent.Text = parentModel.Name.DecryptString();
                _childs = parentModel.Childs.Where(c => c.DeleteDate == null).ToList();
                lstChildren.ItemsSource = _childs.Select(c => c.Name.DecryptString()).ToList();
                lblNoChild.IsVisible = !_childs.Any();
                stkChild.IsVisible = _childModel != null && _childs.Any(c => c._id == _childModel._id);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NewHome.LoadPage");
            }
        }

        void LstChildren_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            _childModel = _childs.First(c => c.Name.DecryptString() == (string)e.Item);
            lblChild.Text = _childModel.Name.DecryptString();
            stkChild.IsVisible = true;
        }

        async void BtnYouTube_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new YouTube(_childModel._id));
    }
}
