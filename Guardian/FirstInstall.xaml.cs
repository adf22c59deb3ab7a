/*
 * First-run page that asks for location, camera and storage access when its button is pressed,
 * then moves on to the start page. Current statuses are read first, and only permissions not yet
 * granted are requested: together in one call on Android, one at a time on iOS. Each permission
 * still refused after its request adds a line to a message. On Android that message is shown and
 * the user stays on the page until the third press with refusals, which adds guidance and then
 * moves on anyway.
 */
using Guardian.Helpers;
using Guardian.Resources;
using Guardian.Shared;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Guardian.PCL.Enums;
using Xamarin.Forms;

namespace Guardian
{
    public partial class FirstInstall : ContentPage
    {
        readonly Navigation _navigation = new Navigation();
        /// <summary>
        /// Number of Android presses that ended with a refused permission. It is never reset while
        /// the page lives.
        /// </summary>
        int _countClicks;

        public FirstInstall()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            btnShowPermissions.Clicked += BtnShowPermissionsOnClicked;
            AnalyticsService.TrackPage(PageCategory.FirstInstall);
        }

        private async void BtnShowPermissionsOnClicked(object sender, EventArgs eventArgs)
        {
            try
            {
                //First, check permissions on start since the user already denied once
                PermissionStatus permissionResultLocation = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                PermissionStatus permissionResultCamera = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                PermissionStatus permissionResultStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                StringBuilder messageBuilder = new StringBuilder();

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:

                        // Only non-granted permissions go into the single Android request. When
                        // all three are already granted, no request is made and the message stays
                        // empty.
                        var permissionWanted = new List<Permission>();

                        if (permissionResultLocation != PermissionStatus.Granted)
                            permissionWanted.Add(Permission.Location);

                        if (permissionResultCamera != PermissionStatus.Granted)
                            permissionWanted.Add(Permission.Camera);

                        if (permissionResultStorage != PermissionStatus.Granted)
                            permissionWanted.Add(Permission.Storage);

                        if (permissionWanted.Any())
                        {
                            var resultRequest = await CrossPermissions.Current.RequestPermissionsAsync(permissionWanted.ToArray());

                            // ContainsKey guards each lookup because the result holds only the
                            // permissions that were requested.
                            if (resultRequest.ContainsKey(Permission.Location) && resultRequest[Permission.Location] != PermissionStatus.Granted)
                            {
                                messageBuilder.AppendLine(AppResources.FirstInstallAlertLocation);
                            }

                            if (resultRequest.ContainsKey(Permission.Camera) && resultRequest[Permission.Camera] != PermissionStatus.Granted)
                            {
                                messageBuilder.AppendLine(AppResources.FirstInstallAlertCamera);
                            }
                            
                            if (resultRequest.ContainsKey(Permission.Storage) && resultRequest[Permission.Storage] != PermissionStatus.Granted)
                            {
                                messageBuilder.AppendLine(AppResources.FirstInstallAlertMemory);
                            }
                        }
                        break;

                    case Device.iOS:

                        await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);

                        // On iOS each missing permission gets its own request, in the order
                        // location, camera, storage, and each refusal appends its line just as on
                        // Android.
                        if (permissionResultLocation != PermissionStatus.Granted)
                        {
                            var resultRequest = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);

                            if (resultRequest.ContainsKey(Permission.Location) && resultRequest[Permission.Location] != PermissionStatus.Granted)
                            {
                                messageBuilder.AppendLine(AppResources.FirstInstallAlertLocation);
                            }
                        }
                        if (permissionResultCamera != PermissionStatus.Granted)
                        {
                            var resultRequest = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                            if (resultRequest.ContainsKey(Permission.Camera) && resultRequest[Permission.Camera] != PermissionStatus.Granted)
                            {
                                messageBuilder.AppendLine(AppResources.FirstInstallAlertCamera);
                            }
                        }

                        if (permissionResultStorage != PermissionStatus.Granted)
                        {
                            var resultRequest = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                            if (resultRequest.ContainsKey(Permission.Storage) && resultRequest[Permission.Storage] != PermissionStatus.Granted)
                            {
                                messageBuilder.AppendLine(AppResources.FirstInstallAlertMemory);
                            }
                        }

                        break;
                }


                // Platforms other than Android and iOS make no requests, so the message is empty
                // and the page moves straight on.
                var message = messageBuilder.ToString();

                AnalyticsService.TrackEvent(PageCategory.FirstInstall, EventCategory.Permissions);

                // The refusal alert appears only on Android. On iOS any collected lines are
                // dropped and navigation proceeds.
                if (!string.IsNullOrWhiteSpace(message) && Device.RuntimePlatform == Device.Android)
                {
                    _countClicks++;

                    var alertMessage = AppResources.FirstInstallPermissionsNotGiven + "\n\n" + message;

                    // From the third refused press on, the alert also explains how to grant the
                    // permissions by hand.
                    if (_countClicks > 2 && Device.RuntimePlatform == Device.Android)
                    {
                        alertMessage += "\n" + AppResources.FirstInstallPermissionsHowToPermit;
                    }

                    await DisplayAlert(AppResources.AlertTitleErrorOops, alertMessage, AppResources.AlertBtnOk);

                    // Example: the first refused press counts 1 and returns, and the second counts
                    // 2 and returns. The third counts 3, shows the longer alert and falls through
                    // to navigation.
                    if (_countClicks < 3)
                        return;
                }

                // The redirect is posted to the main thread. Reaching here means everything was
                // granted, the platform is not Android, or the Android press count has reached 3.
                Device.BeginInvokeOnMainThread(_navigation.RedirectToStartPageNoCheckPermissions);

            }
            catch (Exception exception)
            {
                // Any failure, including a permission call that throws, is logged and leaves the
                // user on this page to press again.
                SessionManager.CheckNetThenLog(exception, $"{nameof(FirstInstall)}.CheckPermissions", true);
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
                SessionManager.CheckNetThenLog(exception, $"{nameof(FirstInstall)}.{nameof(OnBackButtonPressed)}", true);
                return false;
            }
        }
    }
}
