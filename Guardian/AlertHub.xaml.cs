using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Guardian.Shared.Helpers;
using Xamarin.Forms;
using Guardian.PCL.Enums;
using static Guardian.PCL.Enums.Alert;
using Guardian.PCL.Helpers;
using Guardian.Tutorials;

namespace Guardian
{
	public partial class AlertHub : ContentPage
	{
		IToastMessage _toast = DependencyService.Get<IToastMessage>();
		private readonly string _childID;
		private ChildModel _childModel = new ChildModel();

		private bool _pageLoaded;

		public AlertHub(string childID)
		{
			InitializeComponent();

			_childID = childID;

			LoadPage();
			LoadNotifications();
		}

		public async Task LoadPage()
		{
			try
			{
				_childModel = await SessionManager.GetChildFromSession(_childID);

				if (_childModel != null)
				{
					this.childName.Text = this.childName2.Text = _childModel.Name.DecryptString();
					childPicture.Source = childPicture2.Source = _childModel.ProfilePictureUrl;
				}
				else
				{
					await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AlertTextPleaseDoItAgainLater, AppResources.AlertBtnOk);

					await Navigation.PopToRootAsync();
					return;
				}

				if (_childModel.IsiOS)
				{
					frmInstalled.IsVisible = frmUnstalled.IsVisible = frmScreenTime.IsVisible = frmLowBattery.IsVisible = false;
				}

				List<string> activeAlerts = _childModel.AppLock.ActiveAlerts;

				SwInstalledApps.IsToggled = activeAlerts.Contains(InstalledApps);
				SwUnstalledApps.IsToggled = activeAlerts.Contains(UninstalledApps);
				SwScreeTime.IsToggled = activeAlerts.Contains(TimeUsed);
				SwImproperContent.IsToggled = activeAlerts.Contains(AdultContent);
				SwLowBattery.IsToggled = activeAlerts.Contains(Battery);

				_pageLoaded = true;
			}
			catch (Exception ex)
			{
				ex.CheckNetThenLog("AlertHub.LoadPage");
			}
		}

		async Task LoadNotifications()
		{
			try
			{
				List<NotificationModel> notifications = await NotificationBusiness.GetByChildId(_childID);

				if (notifications == null || notifications.Count < 1)
				{
					lbl_ThereIsNothing.IsVisible = true;
					return;
				}

				lstNotifications.ItemsSource = notifications;
			}
			catch (Exception ex)
			{
				ex.CheckNetThenLog("AlertHub.LoadNotifications");
			}
		}

		async void SwInstalledApps_Toggled(object sender, ToggledEventArgs e) => await SaveAlerts(new AlertList() { AlertName = InstalledApps, IsEnabled = e.Value });
		async void SwUnstalledApps_Toggled(object sender, ToggledEventArgs e) => await SaveAlerts(new AlertList() { AlertName = UninstalledApps, IsEnabled = e.Value });
		async void SwScreeTime_Toggled(object sender, ToggledEventArgs e) => await SaveAlerts(new AlertList() { AlertName = TimeUsed, IsEnabled = e.Value });
		async void SwImproperContent_Toggled(object sender, ToggledEventArgs e) => await SaveAlerts(new AlertList() { AlertName = AdultContent, IsEnabled = e.Value });
		async void SwLowBattery_Toggled(object sender, ToggledEventArgs e) => await SaveAlerts(new AlertList() { AlertName = Battery, IsEnabled = e.Value });

		async Task SaveAlerts(AlertList alert)
		{
			try
			{
				if (!_pageLoaded)
					return;

				_childModel = await SessionManager.GetChildFromSession(_childID);

				List<string> activeAlerts = _childModel.AppLock.ActiveAlerts;

				if (activeAlerts.Contains(alert.AlertName))
				{
					if (!alert.IsEnabled)
						activeAlerts.Remove(alert.AlertName);
				}
				else if (alert.IsEnabled)
					activeAlerts.Add(alert.AlertName);

				if (string.IsNullOrEmpty(await ChildBusiness.Save(_childModel)))
				{
					_toast.shortAlert(AppResources.AlertTextAnErrorOcurredWhenSave);
					return;
				}
				SessionManager.UpdateChildInSession(_childModel);

				_toast.shortAlert((alert.IsEnabled ? AppResources.ToastActived : AppResources.ToastInactive) + " 👍");
			}
			catch (Exception ex)
			{
				ex.CheckNetThenLog("AlertHub.SaveAlerts");
			}
		}

		private async void ToolbarItemHomeBrowserHistoryTutorial_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new AlertHubTutorial());
		private async void ToolbarItemHome_Clicked(object sender, EventArgs e) => await Navigation.PopToRootAsync();
		protected override bool OnBackButtonPressed()
		{
			try
			{
				return base.OnBackButtonPressed();
			}
			catch (Exception ex)
			{
				ex.CheckNetThenLog("AlertHub.OnBackButtonPressed");
				return false;
			}
		}
		async void ToolbarItemAlertHubTutorial_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new AlertHubTutorial());
	}

	public class AlertList
	{
		public string AlertName;
		public bool IsEnabled;
	}
}
