/*
 * Backs a parent-side chat screen for one child: it loads up to thirty days of messages, then
 * polls for new child messages every six seconds while the chat page stays on top, and sends
 * encrypted parent messages. LoadChat builds the shared _filter. Each poll then moves the filter's
 * InsertDate forward to the last message it received. UpdateTokenList fills _tokenList with the
 * child's device tokens, which every sent message carries. Exceptions are caught in each method
 * and passed to SessionManager.CheckNetThenLog rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using MvvmHelpers;
using Xamarin.Forms;

namespace Guardian
{
    public class MainChatViewModel : BaseViewModel
    {
        private readonly ChildModel _childModel;
        private readonly ParentModel _parentModel;

        /// <summary>
        /// Outgoing messages hold this list itself, so tokens added later by UpdateTokenList also
        /// appear on messages already built.
        /// </summary>
        private readonly List<string> _tokenList = new List<string>();
        private readonly IToastMessage _toast = DependencyService.Get<IToastMessage>();
        private ChatFilterModel _filter;
        private string outgoingText = string.Empty;
        private bool _continueServiceLoop = true;

        public MainChatViewModel(ChildModel childModel)
        {
            try
            {
                _childModel = childModel;
                // Returning here leaves the constructor, so with a null child Messages and
                // SendCommand both stay null.
                if (_childModel == null)
                    return;

                Messages = new ObservableRangeCollection<ChatMessageModel>();

                _parentModel = SessionManager.GetParentFromSession();

                // LoadChat is not awaited, so the timer can start before the first load ends;
                // PerformServiceLoop calls LoadChat again while _filter is still null.
                LoadChat();
                StartServiceLoop();
            }
            catch (Exception exc)
            {
                SessionManager.CheckNetThenLog(exc, nameof(MainChatViewModel));
            }

            SendCommand = new Command(async () =>
            {
                try
                {
                    if (!await SessionManager.CheckNetThenShowToast())
                        return;

                    // Whitespace-only text counts as empty and only shows a toast.
                    if (string.IsNullOrWhiteSpace(OutGoingText))
                    {
                        _toast.shortAlert(AppResources.ChatCantSendEmptyMessage);
                        return;
                    }

                    var message = new ChatMessageModel
                    {
                        ChildId = _childModel._id,
                        ParentId = _parentModel._id,
                        Message = OutGoingText.EncryptString(),
                        Type = ChatMessageType.Parent,
                        Platform = Platform.Android,
                        NotificationTokens = _tokenList,
                        PictureUrl = _parentModel.ProfilePictureUrl,
                        InsertDate = DateTime.Now
                    };

                    // A null or empty id from Save counts as failure, and the message is not shown
                    // locally.
                    if (string.IsNullOrEmpty(await ChatMessageBusiness.Save(message)))
                    {
                        _toast.shortAlert(AppResources.AlertTextAnErrorOcurredWhenSave);
                        return;
                    }

                    // The sent message is added locally because polling asks only for child-type
                    // messages, so it would not return this one.
                    Messages.Add(message);
                    OutGoingText = string.Empty;
                }
                catch (Exception exc)
                {
                    SessionManager.CheckNetThenLog(exc, nameof(MainChatViewModel) + ".SendCommand");
                }
            });
        }

        public ObservableRangeCollection<ChatMessageModel> Messages { get; }

        public string OutGoingText
        {
            get => outgoingText;
            set => SetProperty(ref outgoingText, value);
        }
        public ICommand SendCommand { get; set; }

        private async Task LoadChat()
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                UpdateTokenList();
                _filter = new ChatFilterModel
                {
                    ChildId = _childModel._id,
                    InsertDate = DateTime.Now.AddDays(-30)
                };

                var messageList = await ChatMessageBusiness.GetChatMessageByFilter(_filter);

                // With no messages, _filter keeps its thirty-day start date and Type stays unset.
                if (messageList.Count <= 0)
                    return;

                // Later polls ask from the last loaded message's InsertDate rather than from
                // thirty days back.
                _filter.InsertDate = messageList.Last().InsertDate;

                Messages.ReplaceRange(messageList);
            }
            catch (Exception exc)
            {
                SessionManager.CheckNetThenLog(exc, nameof(MainChatViewModel) + ".LoadChat");
            }
        }

        private void StartServiceLoop()
        {
            _continueServiceLoop = true;
            const int scanInterval = 6;
            // Device.StartTimer repeats while the callback returns true. The flag is cleared later
            // on the main thread, so the timer stops at the first tick after PerformServiceLoop
            // has cleared it.
            Device.StartTimer(TimeSpan.FromSeconds(scanInterval), () =>
            {
                Device.BeginInvokeOnMainThread(PerformServiceLoop);
                return _continueServiceLoop;
            });
        }

        private async void PerformServiceLoop()
        {
            // IsBusy skips a tick when the previous poll is still running, for example a request
            // slower than six seconds.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                try
                {
                    // Polling stops when the top page is not MainChatPage. It also stops when
                    // MainPage is not a NavigationPage, because the null type never equals
                    // MainChatPage.
                    if (typeof (MainChatPage) !=
                        (Application.Current?.MainPage as NavigationPage)?.CurrentPage?.GetType())
                    {
                        _continueServiceLoop = false;
                        return;
                    }
                }
                catch (Exception)
                {
                    _continueServiceLoop = false;
                    return;
                }

                if (_filter == null)
                {
                    await LoadChat();
                    return;
                }

                // From here on the filter requests only messages sent by the child.
                _filter.Type = ChatMessageType.Child;
                var messages = await ChatMessageBusiness.GetChatMessageByFilter(_filter);

                if (messages.Count <= 0)
                    return;

                _filter.InsertDate = messages.Last().InsertDate;
                Messages.AddRange(messages);
            }
            catch (Exception exc)
            {
                SessionManager.CheckNetThenLog(exc, nameof(MainChatViewModel) + ".PerformServiceLoop");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void UpdateTokenList()
        {
            try
            {
                var updateChild = false;
                foreach (var device in _childModel.Devices)
                {
                    var tempDevice = await DeviceBusiness.GetById(device._id);
                    if (tempDevice == null)
                        continue;

                    // A stored token is replaced only by a non-blank token from the server that
                    // differs from it.
                    if (!string.IsNullOrWhiteSpace(tempDevice.NotificationToken))
                        if (tempDevice.NotificationToken != device.NotificationToken)
                        {
                            device.NotificationToken = tempDevice.NotificationToken;
                            updateChild = true;
                        }

                    // Blank tokens are left out, so a device without a token receives no
                    // notification.
                    if (!string.IsNullOrWhiteSpace(device.NotificationToken))
                        _tokenList.Add(device.NotificationToken);
                }

                // The child is saved back to the session only when at least one token changed.
                if (updateChild)
                    SessionManager.UpdateChildInSession(_childModel);
            }
            catch (Exception exc)
            {
                SessionManager.CheckNetThenLog(exc, nameof(MainChatViewModel) + ".UpdateTokenList");
            }
        }
    }
}
