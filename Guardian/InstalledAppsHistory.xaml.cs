/*
 * Shows a child's installed-apps history as a list with day headings and offers to open a tapped
 * app's Play Store page. The constructor stores the child id and queues LoadPage on the main
 * thread. LoadPage fills the header from the session's child record, then calls LoadInstalledApps,
 * which fetches the entries, decides where each heading goes and binds the list. Errors from
 * loading, back navigation and tapping are passed to SessionManager.CheckNetThenLog instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Guardian.PCL.Models;
using Guardian.Tutorials;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Guardian.Shared;
using Guardian.Resources;
using Guardian.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian
{
    public partial class InstalledAppsHistory : ContentPage
    {
        /// <summary>
        /// Set by LoadPage from the session; stays null until that call completes.
        /// </summary>
        private ChildModel _childModel;
        private readonly string _childId;

        public InstalledAppsHistory(string childId)
        {
            InitializeComponent();

            lstHistory.ItemTapped += LstHistory_ItemTapped;

            _childId = childId;

            // The returned task is not awaited, so the constructor does not wait for the data to
            // load. Errors are handled inside LoadPage.
            Device.InvokeOnMainThreadAsync(LoadPage);
        }

        public async Task LoadPage()
        {
            try
            {
                _childModel = await SessionManager.GetChildFromSession(_childId);

                // If the session returns no child, this line throws and the catch below logs it,
                // leaving the header and the list empty.
                childName.Text = _childModel.Name.DecryptString();
                childPicture.Source = _childModel.ProfilePictureUrl;

                await LoadInstalledApps();
            }
            catch (Exception exception)
            {
                SessionManager.CheckNetThenLog(exception, "InstalledAppsHistory.LoadPage", true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception exception)
            {
                SessionManager.CheckNetThenLog(exception, "InstalledAppsHistory.OnBackButtonPressed", true);
                // Returning false reports that the page did not handle the back press.
                return false;
            }
        }


        public async Task LoadInstalledApps()
        {
            List<InstalledAppsModel> listHistoryToshow = new List<InstalledAppsModel>();
            var listHistory = await InstalledAppsBusiness.GetAllAppsByChildId(_childId);

            // A null or empty result shows the no-history label and leaves the list without a
            // source.
            if (listHistory == null || listHistory.Count < 1)
            {
                lblNoHistory.IsVisible = true;
                lblNoHistory.Text = AppResources.AppsHistoryNoHistory ?? "";
                return;
            }

            // Results is orederd by date so we has to reverse it for show day separators.
            listHistory.Reverse();

            // These flags carry across loop iterations. The today and yesterday headings are each
            // emitted once. Other days get a heading whenever the day differs from the last one
            // stored in endSeparatorDay.
            bool showDaySeparator = false;
            bool showTodaySeparator = false;
            bool showYesterdaySeparator = false;
            DateTime? endSeparatorDay = null;
            // the days as they fall in Brasília, where the rows' own times are shown
            var today = PCL.Helpers.Extensions.ConvertDateToBrazilianDate(DateTime.UtcNow).Date;

            foreach (var item in listHistory)
            {
                string daySeparatorText = string.Empty;
                var day = PCL.Helpers.Extensions.ConvertDateToBrazilianDate(item.InsertDate).Date;
                // Both sides are whole dates, so the time of day is ignored. An item dated two
                // calendar days before today gives 2 and falls to default, and so does a later
                // date, which gives a negative number.
                switch ((today - day).Days)
                {
                    case 0:
                        if (!showTodaySeparator)
                        {
                            showTodaySeparator = showDaySeparator = true;
                            daySeparatorText = AppResources.BrowserHistoryToday;
                        }
                        else
                        {
                            // This branch must reset the flag explicitly, because otherwise the
                            // value from the previous item would carry over.
                            showDaySeparator = false;
                        }
                        break;
                    case 1:

                        if (!showYesterdaySeparator)
                        {
                            showYesterdaySeparator = showDaySeparator = true;
                            daySeparatorText = AppResources.BrowserHistoryYesterday;
                        }
                        else
                        {
                            showDaySeparator = false;
                        }

                        break;
                    default:

                        // This test only detects when the day changes, so each day gets a single
                        // heading only if its items are adjacent in the reversed list.
                        if (endSeparatorDay != day)
                        {
                            endSeparatorDay = day;
                            showDaySeparator = true;
                            daySeparatorText = day.ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            showDaySeparator = false;
                        }

                        break;
                }

                // A new model is built for each entry. It copies the stored fields and adds the
                // translated action and this item's heading state.
                listHistoryToshow.Add(new InstalledAppsModel
                {
                    _id = item._id,
                    ChildId = item.ChildId,
                    DeviceName = item.DeviceName,
                    AppName = item.AppName,
                    PackageName = item.PackageName,
                    Action = item.Action,
                    ActionTranslated = TranslateModelsTexts.ActionTranslation(item.Action),
                    InsertDate = item.InsertDate,
                    ShowDaySeparator = showDaySeparator,
                    DaySeparatorText = daySeparatorText,
                });
            }

            // The view is sorted newest first whatever order the fetch returned. The reversal
            // above only decides which item of each day carries the heading.
            lstHistory.ItemsSource = listHistoryToshow.OrderByDescending(x => x.InsertDate);
        }

        private async void LstHistory_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // If the tapped item is not an InstalledAppsModel, reading PackageName below
                // throws, and the catch logs the error.
                var tappedItem = e.Item as InstalledAppsModel;

                bool launchInBrowser =
                    await DisplayAlert("",
                        AppResources.AppsHistorySeeItOnGoogle,
                        AppResources.AlertBtnYes,
                        AppResources.AlertBtnNo);

                if (!launchInBrowser)
                    return;

                // The package name is placed directly into the Play Store details query.
                await Launcher.OpenAsync(new Uri($"https://play.google.com/store/apps/details?id={tappedItem.PackageName}"));
            }
            catch (Exception exception)
            {
                SessionManager.CheckNetThenLog(exception, "BrowserHistory.LstHistory_ItemTapped", true);
            }
        }

        private async void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            // Returns to the first page on the navigation stack.
            await Navigation.PopToRootAsync();
        }

        private async void ToolbarItemInstalledAppsTutorial_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new InstalledAppsHistoryTutorial());
        }
    }
}
