/*
 * Lets a parent link a child's YouTube account through Google OAuth, then shows that account's
 * subscribed channels and liked videos. Cached data lives in SessionManager under YoutubeListModel
 * as a list of YouTubeModel entries matched by ChildId. GetYoutubeCache reloads that list into
 * _youtubeListModel on every call, and the other methods change the field and write it back, so
 * they must run after a fresh read. Without a valid cached token, the StkOne, StkTwo, StkHowTo and
 * StkThree panels lead the user to AskPermission. A completed login stores a new access entry, and
 * the channel and video lists are then fetched and cached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Guardian.Helpers;
using Guardian.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YouTubeAccessModel = Guardian.PCL.Models.YouTubeAccessModel;
using YouTubeBiz = Guardian.PCL.Business.YouTubeBusiness;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Shapes;
using Xamarin.Auth.Presenters;
using Xamarin.Auth;
using Guardian.PCL.Business;
using Guardian.PCL.Models;
using Guardian.Resources;
using Newtonsoft.Json;
using SessionKey = Guardian.Shared.SessionKey;

namespace Guardian
{
    public partial class YouTube : ContentPage
    {
        /// <summary>
        /// Kept in a field so the Completed handler can cancel it and release it when login fails.
        /// </summary>
        OAuth2Authenticator _authAuthenticator;
        /// <summary>
        /// Set only when the cached token passes ValidateToken, and used for the token when a
        /// SaveYoutube method gets no model.
        /// </summary>
        YouTubeAccessModel _accessModel;
        readonly FeatureFeedbackModel _tester;
        /// <summary>
        /// Holds whatever list the last GetYoutubeCache call read from the session, and may be
        /// null.
        /// </summary>
        List<YouTubeModel> _youtubeListModel;
        public readonly string _childId;

        public YouTube(string childId, FeatureFeedbackModel model = null)
        {
            InitializeComponent();

            _tester = model;
            _childId = childId;

            BtnNext.Clicked += BtnNext_Clicked;
            BtnDontKnowGoogle.Clicked += BtnDontKnowGoogle_Clicked;
            BtnNext3.Clicked += BtnNext3_Clicked;
            BtnNext2.Clicked += BtnNext2_Clicked;
            BtnAskPermission.Clicked += BtnAskPermission_Clicked;
            lstSubscribers.ItemTapped += LstSubscribers_ItemTapped;
            lstVideos.ItemTapped += LstVideos_ItemTapped;

            // Not awaited: the check runs on after the constructor returns, and it catches its own
            // exceptions.
            CheckYouTubePermission();
        }

        /// <summary>
        /// Goes to step three and hides the earlier steps and the help panel; BtnNext3 does the
        /// same.
        /// </summary>
        private void BtnNext2_Clicked(object sender, EventArgs e)
        {
            StkOne.IsVisible = StkTwo.IsVisible = StkHowTo.IsVisible = false;
            StkThree.IsVisible = true;
        }

        private void BtnNext3_Clicked(object sender, EventArgs e)
        {
            StkOne.IsVisible = StkTwo.IsVisible = StkHowTo.IsVisible = false;
            StkThree.IsVisible = true;
        }

        /// <summary>
        /// Shows the help panel in place of the first two steps; that panel leads on to step three.
        /// </summary>
        private void BtnDontKnowGoogle_Clicked(object sender, EventArgs e)
        {
            StkOne.IsVisible = StkTwo.IsVisible = false;
            StkHowTo.IsVisible = true;
        }

        private void BtnNext_Clicked(object sender, EventArgs e)
        {
            StkOne.IsVisible = false;
            StkTwo.IsVisible = true;
        }

        private async void LstSubscribers_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The item's Id is the channel id that SaveYoutubeModelChannels copied from
                // Snippet.ResourceId.ChannelId.
                YoutubeChannels model = (YoutubeChannels)e.Item;

                string channelUrl = $"https://www.youtube.com/channel/{model.Id}";

                await Browser.OpenAsync(channelUrl, new BrowserLaunchOptions()
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                    PreferredToolbarColor = Color.FromHex("#ee0077"),
                    PreferredControlColor = Color.White
                });
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "YouTube.LstVideos_ItemTapped", true);
            }
        }
        private async void LstVideos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The item's Id is the id that SaveYoutubeModelVideos copied from each liked-video
                // item.
                YouTubeVideos model = (YouTubeVideos)e.Item;

                string videoUrl = $"https://www.youtube.com/watch?v={model.Id}";

                await Browser.OpenAsync(videoUrl, new BrowserLaunchOptions()
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                    PreferredToolbarColor = Color.FromHex("#ee0077"),
                    PreferredControlColor = Color.White
                });
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "YouTube.LstVideos_ItemTapped", true);
            }
        }

        private async Task CheckYouTubePermission()
        {
            try
            {
                YouTubeModel youtube = GetYoutubeCache();

                var model = youtube?.Access;
                // A missing or out-of-range token makes the cached entry useless, so it is removed
                // before the setup steps are shown.
                if (!ValidateToken(model))
                {
                    // With no cached list, the key is written as null; when a list exists but
                    // holds no entry for this child, nothing is written.
                    if (_youtubeListModel == null)
                        SessionManager.Set(SessionKey.YoutubeListModel, null);
                    else if (youtube != null)
                    {
                        _youtubeListModel.Remove(youtube);
                        SessionManager.Set(SessionKey.YoutubeListModel, _youtubeListModel);
                    }

                    StkPermission.IsVisible = true;

                    // ConfigurateYoutube is set once the permission button has been pressed, so
                    // later visits start at step two, not step one.
                    if (SessionManager.Get<bool>(SessionKey.ConfigurateYoutube))
                        StkTwo.IsVisible = true;
                    else
                        StkOne.IsVisible = true;
                    return;
                }

                // The token is known to be valid at this point; channels load first, then videos.
                _accessModel = model;
                await LoadSubs();
                await LoadVideos();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "YouTube.CheckAccessToken", true);
            }
        }
        async Task LoadSubs()
        {
            try
            {
                // Cached channels are shown without a network call, and an empty or missing list
                // triggers a fetch. With no entry for this child, the OAuth login starts instead.
                YouTubeModel youtube = GetYoutubeCache();

                if (youtube != null)
                {
                    if (youtube.Channels != null && youtube.Channels.Count > 0)
                    {
                        lstSubscribers.ItemsSource = youtube.Channels;
                        TabYoutube.IsVisible = true;
                    }
                    else
                        await SaveYoutubeModelChannels(youtube);
                }
                else
                    AskPermission();

            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "YouTube.LoadSubs", true);
            }
        }
        async Task LoadVideos()
        {
            try
            {
                // Follows the same path as LoadSubs, but for liked videos.
                YouTubeModel youtube = GetYoutubeCache();

                if (youtube != null)
                {
                    if (youtube.Videos != null && youtube.Videos.Count > 0)
                    {
                        lstVideos.ItemsSource = youtube.Videos;
                        TabYoutube.IsVisible = true;
                    }
                    else
                        await SaveYoutubeModelVideos(youtube);
                }
                else
                    AskPermission();

            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "YouTube.LoadVideos", true);
            }
        }

        YouTubeModel GetYoutubeCache()
        {
            try
            {
                // Re-reading replaces the shared field each time, so changes made to the old list
                // object are kept only if they were written back with SessionManager.Set.
                _youtubeListModel = SessionManager.Get<List<YouTubeModel>>(SessionKey.YoutubeListModel);

                if (_youtubeListModel == null || _youtubeListModel.Count == 0)
                    return null;

                // Find returns null when no entry has this child's id. The catch returns null as
                // well, so callers treat a read failure as "not configured".
                return _youtubeListModel.Find(x => x.ChildId == _childId);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Uses the given entry's token when one is passed; otherwise it uses _accessModel.
        /// </summary>
        async Task SaveYoutubeModelVideos(YouTubeModel you = null)
        {
            TabYoutube.IsVisible = true;

            loadingVideos.IsVisible = true;
            Guardian.PCL.Models.YouTubeModel model = await YouTubeBiz.GetLikedVideos(you == null
                                                                     ? _accessModel.AccessToken
                                                                     : you.Access.AccessToken);

            // When the call returns no items, an alert and the empty label are shown and nothing
            // is cached, so the next LoadVideos fetches again.
            if (model?.Items == null || model.Items.Count < 1)
            {
                await DisplayAlert(AppResources.YouTubeOps,
                                   AppResources.YouTubeUnableChilds, AppResources.AlertBtnOk);

                loadingVideos.IsVisible = false;
                lblNoVideos.IsVisible = true;
                return;
            }

            List<YouTubeVideos> listvideos = new List<YouTubeVideos>();
            // Each video takes the Standard thumbnail URL.
            foreach (Items video in model.Items)
            {
                listvideos.Add(new YouTubeVideos
                {
                    Id = video.Id,
                    Title = video.Snippet.Title,
                    ChannelTitle = video.Snippet.ChannelTitle,
                    Thumbnail = video.Snippet.Thumbnails.Standard.Url
                });
            }

            // Without an entry, a new videos-only entry is appended to the list read by the latest
            // GetYoutubeCache call, so that list must not be null.
            if (you == null)
            {
                _youtubeListModel.Add(new YouTubeModel { ChildId = _childId, Videos = listvideos });
                SessionManager.Set(SessionKey.YoutubeListModel, _youtubeListModel);
            }
            else
            {
                // If this child's entry is no longer in the list, the fetched videos are still
                // shown but not cached.
                var index = _youtubeListModel.FindIndex(x => x.ChildId == _childId);
                if (index > -1)
                {
                    _youtubeListModel[index].Videos = listvideos;
                    SessionManager.Set(SessionKey.YoutubeListModel, _youtubeListModel);
                }
            }

            loadingVideos.IsVisible = false;
            lstVideos.ItemsSource = listvideos;
        }
        /// <summary>
        /// Fetches subscriptions and caches them the same way SaveYoutubeModelVideos caches videos,
        /// using each item's High thumbnail.
        /// </summary>
        async Task SaveYoutubeModelChannels(YouTubeModel you = null)
        {
            TabYoutube.IsVisible = true;

            loadingChannels.IsVisible = true;
            Guardian.PCL.Models.YouTubeModel model = await YouTubeBiz.GetSubscribers(you == null
                                                                     ? _accessModel.AccessToken
                                                                     : you.Access.AccessToken);

            if (model?.Items == null || model.Items.Count < 1)
            {
                await DisplayAlert(AppResources.YouTubeOps,
                                   AppResources.YouTubeInscriteChannels, AppResources.AlertBtnOk);

                loadingChannels.IsVisible = false;
                lblNoChannels.IsVisible = true;
                return;
            }

            List<YoutubeChannels> listChannels = new List<YoutubeChannels>();
            foreach (Items channel in model.Items)
            {
                listChannels.Add(new YoutubeChannels
                {
                    Id = channel.Snippet.ResourceId.ChannelId,
                    Title = channel.Snippet.Title,
                    Thumbnail = channel.Snippet.Thumbnails.High.Url
                });
            }

            if (you == null)
            {
                // With no entry passed in, this replaces the whole cached list with a single entry
                // for this child, dropping entries for any other ChildId.
                _youtubeListModel = new List<YouTubeModel>
                {
                    new YouTubeModel
                    {
                        ChildId = _childId, Channels = listChannels
                    }
                };
                SessionManager.Set(SessionKey.YoutubeListModel, _youtubeListModel);
            }
            else
            {
                var index = _youtubeListModel.FindIndex(x => x.ChildId == _childId);
                if (index > -1)
                {
                    _youtubeListModel[index].Channels = listChannels;
                    SessionManager.Set(SessionKey.YoutubeListModel, _youtubeListModel);
                }
            }

            loadingChannels.IsVisible = false;
            lstSubscribers.ItemsSource = listChannels;
        }

        /// <summary>
        /// TimeSpan.Minutes is the minutes component (-59 to 59), not the total. For example,
        /// ExpiresAt set 55 minutes ahead and read 10 minutes later gives 44, which passes, while 2
        /// minutes 30 seconds left gives 2 and any expired token gives a negative value, and both
        /// fail.
        /// </summary>
        bool ValidateToken(YouTubeAccessModel model)
        {
            try
            {
                if (model == null)
                    return false;

                var dif = model.ExpiresAt - DateTime.Now;

                return dif.Minutes < 60 && dif.Minutes > 2;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "YouTube.ValidateToken", true);
                return false;
            }
        }

        /// <summary>
        /// The flag is set after the login is launched, so a later visit without a valid token
        /// opens at step two.
        /// </summary>
        private void BtnAskPermission_Clicked(object sender, EventArgs e)
        {
            AskPermission();

            SessionManager.Set(SessionKey.ConfigurateYoutube, true);
        }
        /// <summary>
        /// Each call builds a new authenticator and attaches both handlers to it before the
        /// presenter shows the Google login.
        /// </summary>
        void AskPermission()
        {
            try
            {
                _authAuthenticator = OAuth2Helper.CreateAuth();
                _authAuthenticator.Completed += AuthAuthenticator_Completed;
                _authAuthenticator.Error += AuthAuthenticator_Error;

                OAuthLoginPresenter presenter = new OAuthLoginPresenter();
                presenter.Login(_authAuthenticator);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "YouTube.BtnAskPermission_Clicked", true);
            }
        }

        private void AuthAuthenticator_Error(object sender, AuthenticatorErrorEventArgs e)
        {
            try
            {
                // The alert is generic, and the details in e reach the log only if showing the
                // alert throws.
                DisplayAlert(AppResources.YouTubeOps,
                             AppResources.YouTubeError, AppResources.AlertBtnOk);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"YouTube.CheckAccessToken:> {e}", true);
            }
        }
        /// <summary>
        /// Runs when the OAuth flow ends, and on success writes a new access entry for this child.
        /// </summary>
        async void AuthAuthenticator_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            try
            {
                if (e.IsAuthenticated)
                {
                    // Here you need to get your token and it's expiration date
                    // You will use this token to access the google API
                    YouTubeAccessModel youMod = new YouTubeAccessModel();
                    // Only the three listed property keys are copied; any other key in the account
                    // is ignored.
                    foreach (var dic in e.Account.Properties)
                    {
                        switch (dic.Key)
                        {
                            case "access_token":
                                youMod.AccessToken = dic.Value;
                                break;
                            case "expires_in":
                                youMod.ValidFor = dic.Value;
                                break;
                            case "renew_token":
                                youMod.RenewToken = dic.Value;
                                break;
                        }
                    }

                    // ExpiresAt is always set 55 minutes ahead, so ValidateToken sees about 55 at
                    // first, whatever expires_in held.
                    youMod.ExpiresAt = DateTime.Now.AddMinutes(55);

                    // Get the configured Youtube from Cache
                    GetYoutubeCache();

                    // GetYoutubeCache has just reloaded _youtubeListModel, so appending keeps
                    // other children's entries. An existing entry for this child is not replaced,
                    // and Find returns the first match.
                    if (SessionManager.Get<List<YouTubeModel>>(SessionKey.YoutubeListModel) == null)
                        _youtubeListModel = new List<YouTubeModel>
                        {
                            new YouTubeModel {ChildId = _childId, Access = youMod}
                        };
                    else
                        _youtubeListModel.Add(new YouTubeModel { ChildId = _childId, Access = youMod });

                    // The list keeps the token per child, and the token is also stored alone under
                    // YoutubeAccessModel.
                    SessionManager.Set(SessionKey.YoutubeListModel, _youtubeListModel);
                    SessionManager.Set(SessionKey.YoutubeAccessModel, youMod);

                    // Only on iOS are the setup panels hidden and the lists loaded here; the new
                    // entry has Access but no Channels or Videos, so both loads fetch from
                    // YouTube.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        StkPermission.IsVisible = StkThree.IsVisible = false;
                        await LoadSubs();
                        await LoadVideos();
                    }
                }
                else
                {
                    // A login that did not authenticate is cancelled and the authenticator
                    // dropped; the next AskPermission creates a new one.
                    _authAuthenticator.OnCancelled();
                    _authAuthenticator = null;
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "YouTube.AuthAuthenticator_Completed", true);
            }
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Opens the feedback page with the model passed to the constructor, which may be null.
            await Navigation.PushModalAsync(new FeatureFeedback(_tester));
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // The feedback page opens automatically only once, when leaving with a cached entry
            // for this child. The session flag set afterwards stops it from opening again.
            if (GetYoutubeCache() != null && !SessionManager.Get<bool>(SessionKey.CameraAskAgain))
            {
                await Navigation.PushModalAsync(new FeatureFeedback(_tester));
                SessionManager.Set(SessionKey.CameraAskAgain, true);
            }
        }
    }
}
