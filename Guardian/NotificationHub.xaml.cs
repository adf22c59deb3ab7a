/*
 * Lists the notifications of the parent held in session and lets the user delete one or all of
 * them after a confirmation prompt. The constructor queues loading on the main thread, and loading
 * stops silently when there is no network or no parent in session. The loaded parent and the
 * notification list stay in fields that both delete handlers read, so those handlers depend on
 * loading having filled them. Each handler routes exceptions to the session logger instead of
 * letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Guardian.PCL.Business;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Guardian
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHub
    {
        /// <summary>
        /// Set by LoadPage; DeleteAll_OnClicked reads its _id when sending the bulk delete.
        /// </summary>
        ParentModel _parentModel;
        readonly IToastMessage _toast = DependencyService.Get<IToastMessage>();

        public NotificationHub()
        {
            InitializeComponent();
            // LoadPage sets view properties, so it is queued to the main thread; the page shows
            // nothing until that queued call completes.
            Device.BeginInvokeOnMainThread(LoadPage);
        }


        private async void LoadPage()
        {
            try
            {
                var checkNet = await SessionManager.CheckNetThenShowToast(true);
                if (!checkNet) return;

                _parentModel = SessionManager.GetParentFromSession();
                if (_parentModel == null) return;

                _notifications = await NotificationBusiness.GetByParentId(_parentModel._id);
                // A null result and an empty list both lead to the empty-state label instead of
                // binding the list.
                if (_notifications == null || !_notifications.Any())
                {
                    lbl_ThereIsNothing.IsVisible = true;
                }
                else
                {
                    lbl_ThereIsNothing.IsVisible = false;
                    listGerenciar.ItemsSource = _notifications;
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NotificationHub.LoadPage");
            }
        }

        /// <summary>
        /// The list the view is bound to; the single-delete handler edits it in place so the page
        /// matches the server without reloading.
        /// </summary>
        List<NotificationModel> _notifications;
        async void BtnDeleteOnClicked(object sender, EventArgs e)
        {
            try
            {
                var result = await DisplayAlert(AppResources.AlertTitleAdvise,
                    AppResources.NotificationHubWantToDelete, AppResources.AlertBtnYes,
                    AppResources.AlertBtnNo);
                if (!result) return;

                // Each row's delete button carries its notification id in CommandParameter; a
                // missing sender or parameter gives a null id.
                var id = ((Button)sender)?.CommandParameter?.ToString();
                var deleted = await NotificationBusiness.DeleteById(id);
                // When the delete fails, the local list is left unchanged and only an error toast
                // is shown.
                if (!deleted)
                {
                    _toast.shortAlert(AppResources.NotificationHubNotificationDeletedError);
                    return;
                }

                //remove item from the list and show a toast
                var item = _notifications.FirstOrDefault(n => n._id == id);
                if (item != null)
                {
                    _notifications.Remove(item);
                    // List<T> raises no change notifications, so ItemsSource is cleared and then
                    // reassigned to force the list view to redraw.
                    listGerenciar.ItemsSource = null;
                    listGerenciar.ItemsSource = _notifications;
                }
                // This check also runs when no matching item was found locally, so the label
                // follows the list's actual contents.
                if (!_notifications.Any())
                {
                    lbl_ThereIsNothing.IsVisible = true;
                }

                _toast.shortAlert(AppResources.AlertTitleDone + ", " + AppResources.NotificationHubNotificationDeleted);

            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NotificationHub.BtnDelete_OnClicked");
            }
        }

        async void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        async void DeleteAll_OnClicked(object sender, EventArgs e)
        {
            try
            {
                var result = await DisplayAlert(AppResources.AlertTitleAdvise,
                    AppResources.NotificationHubWantToDeleteAll, AppResources.AlertBtnYes,
                    AppResources.AlertBtnNo);
                if (!result) return;

                // If loading never set _parentModel, this line throws, and the catch below logs
                // the exception.
                var deleted = await NotificationBusiness.DeleteByParentId(_parentModel._id);
                if (deleted)
                {
                    // Slides the list 500 units to the right, off screen, instead of clearing it,
                    // so _notifications still holds the deleted entries.
                    await listGerenciar.TranslateTo(500, 0);
                    lbl_ThereIsNothing.IsVisible = true;
                    _toast.shortAlert(AppResources.AlertTitleDone + ", " + AppResources.NotificationHubNotificationDeleted);
                }
                else
                {
                    _toast.shortAlert(AppResources.NotificationHubNotificationDeletedError);
                }



            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NotificationHub.DeleteAll_OnClicked");
            }
        }

        /// <summary>
        /// Same guard as on the other page: a failure in the base handling is logged, and false
        /// reports the press as not handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception e)
            {
                SessionManager.CheckNetThenLog(e, "NotificationHub.OnBackButtonPressed");
                return false;
            }
        }
    }
}
