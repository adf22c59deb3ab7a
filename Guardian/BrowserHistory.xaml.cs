using System;
using System.Linq;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Guardian.Resources;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian
{
    // The sites the child's browsers opened, newest first, under a separator per day (today, yesterday, dd/MM/yyyy)
    public partial class BrowserHistory : ContentPage
    {
        readonly string _childId;

        public BrowserHistory(string childId)
        {
            InitializeComponent();
            _childId = childId;
            Device.BeginInvokeOnMainThread(LoadPage);
        }

        async void LoadPage()
        {
            try
            {
                var child = await SessionManager.GetChildFromSession(_childId);
                childName.Text = child.Name.DecryptString();
                childPicture.Source = child.ProfilePictureUrl;

                var history = (await BrowserHistoryBusiness.GetAllByChildId(_childId))?.OrderByDescending(h => h.InsertDate).ToList();
                var today = Extensions.ConvertDateToBrazilianDate(DateTime.UtcNow).Date;
                string lastDay = null;
                history?.ForEach(item =>
                {
                    var date = Extensions.ConvertDateToBrazilianDate(item.InsertDate).Date;
                    item.DaySeparatorText = date == today ? AppResources.BrowserHistoryToday
                        : date == today.AddDays(-1) ? AppResources.BrowserHistoryYesterday : date.ToString("dd/MM/yyyy");
                    item.ShowDaySeparator = item.DaySeparatorText != lastDay;
                    lastDay = item.DaySeparatorText;
                });

                lstHistory.ItemsSource = history;
                lblNoHistory.IsVisible = history == null || history.Count == 0;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "BrowserHistory.LoadPage", true);
            }
        }

        async void ToolbarItemHome_Clicked(object sender, EventArgs e) => await Navigation.PopToRootAsync();
    }
}
