using System;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian
{
    // The chat with a child: MainChatViewModel over the child as the API has it
    public partial class MainChatPage : ContentPage
    {
        public MainChatPage(string childId)
        {
            InitializeComponent();
            LoadPage(childId);
        }

        async void LoadPage(string childId)
        {
            try
            {
                BindingContext = new MainChatViewModel(await SessionManager.GetChildFromSession(childId));
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "MainChatPage.LoadPage");
            }
        }
    }
}
