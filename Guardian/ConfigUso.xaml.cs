/*
 * Lets a parent pick which of a child's apps are locked, grouped into five category tabs
 * (favorites, installed, security information, uninstall lock, browsers), and saves the chosen
 * package names to the child's record. The constructor queues LoadPage, which loads the child, the
 * apps from all of the child's devices and the parent from the session, then opens one tab.
 * Opening a tab for the first time fills its list from the shared _apps list and sets that tab's
 * main switch. Each main switch locks or unlocks its whole list, and each tab has an _xIsToggling
 * flag that tells the main switch's handler to ignore changes the code makes itself. Locks take
 * effect only when Save writes them through ChildBusiness.Save.
 */
using Guardian.PCL.Models;
using Guardian.Shared;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Business;
using Guardian.Resources;

namespace Guardian
{
    public partial class ConfigUso : ContentPage
	{
		/// <summary>
		/// Every app of the child, fetched across all devices; each category list below is filtered
		/// from it, and Save reads IsLocked from this list.
		/// </summary>
		List<AppModel> _apps;
		List<AppModel> _instaledApps;
        List<AppModel> _favoriteApps;
        List<AppModel> _securityInformationApps;
        List<AppModel> _uninstalationLockApps;
		List<AppModel> _browserApps;
		readonly IToastMessage _toast = DependencyService.Get<IToastMessage>();
		/// <summary>
		/// One flag per tab. It is set right before the code changes that tab's main switch to
		/// match the apps, so the main switch's Toggled handler knows the change came from code and
		/// does not push the value onto every app.
		/// </summary>
		bool _favoriteIsToggling = false;
        bool _installedIsToggling = false;
        bool _securityIsToggling = false;
        bool _uninstallIsToggling = false;
        bool _browserIsToggling = false;
        /// <summary>
        /// Set only when LoadPage opens the favorites tab; until then the main switch handlers
        /// change apps without showing the "click to save" toast.
        /// </summary>
        bool _pageIsLoaded = false;
		bool _loadBrowsers = false;
		ParentModel _parentModel = null;

		ChildModel _childModel;
		readonly string _childId;
		/// <summary>
		/// True when the page is opened as the last step of adding a child or device; LoadPage then
		/// takes the FinishChildInstallation path and Save replaces the main page afterwards.
		/// </summary>
		readonly bool _newChildOrDeviceAdded;

		public ConfigUso(string childId, bool newChildOrDeviceAdded = false, bool loadBrowsers = false)
		{
			InitializeComponent();
			_childId = childId;
			_newChildOrDeviceAdded = newChildOrDeviceAdded;
			_loadBrowsers = loadBrowsers;

			// Queued on the UI thread so LoadPage starts after the constructor returns and after
			// InitializeComponent has created the controls it touches.
			Device.BeginInvokeOnMainThread(LoadPage);
			AnalyticsService.TrackPage(PageCategory.LockApps);
		}

		/// <summary>
		/// async void, so nothing above can await or catch its errors; every failure is logged in
		/// the catch and the spinner is hidden in finally, including after the early return when
		/// there is no network.
		/// </summary>
		async void LoadPage()
		{
			try
			{
				Loading.IsVisible = true;
                // With no connection the method returns at once; _childModel and _apps stay null,
                // so later handlers that use them throw and log through their own catch blocks.
                var hasNetwork = await SessionManager.CheckNetThenShowToast(true);
                if (!hasNetwork)
                {
                    return;
                }
                _childModel = await SessionManager.GetChildFromSession(_childId);
				_apps = await DeviceBusiness.GetAppsFromAllDevices(_childModel, false);
				_parentModel = SessionManager.GetParentFromSession();

				childPicture.Source = _childModel?.ProfilePictureUrl;
				childName.Text = _childModel?.Name.DecryptString();

				// A new child or device skips the normal tab choice entirely and goes to the
				// uninstall-lock tab through FinishChildInstallation.
				if (_newChildOrDeviceAdded)
				{
					FinishChildInstallation();
					return;
				}

				// Branch order decides the first tab. A parent without premium or freemium sees
				// only the security tab, loadBrowsers opens the browsers tab, and otherwise the
				// favorites tab opens if the child was found. Example: a premium parent with
				// loadBrowsers false and a loaded child lands on favorites with _pageIsLoaded
				// true.
				if (!_parentModel.IsPremiumOrFreemium)
                {
                    LoadSecurityApps();
                }
                else if (_loadBrowsers)
                {
                    LoadBrowserApps();
                }
                else if (_childModel != null)
				{
					LoadFavoriteApps();
                    _pageIsLoaded = true;
                }
                else
				{
					// No child could be loaded: the error is shown and the page returns to the
					// root of the stack.
					await DisplayAlert(AppResources.AlertTitleErrorOops, $"{AppResources.AlertTextAnErrorOcurred} {AppResources.AlertTextPleaseDoItAgain}", AppResources.AlertBtnOk);
					await Navigation.PopToRootAsync(true);
					_pageIsLoaded = false;
					return;
				}
			}
			catch (Exception e)
			{
				SessionManager.CheckNetThenLog(e, $"{nameof(ConfigUso)}.{nameof(LoadPage)}", true);
			}
			finally
			{
				Loading.IsVisible = false;
			}
		}

		/// <summary>
		/// Fills the favorites tab and first syncs every app's IsLocked with the saved lock list,
		/// so the switches show the stored state and not what came from the devices.
		/// </summary>
		void LoadFavoriteApps()
		{
			try
			{
				// Before the first save (IsSaved false) or for a non-premium parent nothing is
				// loaded, so the devices' IsLocked values stay as they are.
				if (_childModel.AppLock == null || !_childModel.AppLock.IsSaved || !_parentModel.IsPremiumOrFreemium)
					return;

				// First clears every lock, then locks each app whose PackageName is in
				// LockedPackages. Example: LockedPackages ["a"] with apps a and b both locked
				// beforehand leaves only a locked. Duplicate package names in the list just lock
				// the same app again.
				_apps.FindAll(w => w.IsLocked == true).ForEach(f => f.IsLocked = false);
				_childModel.AppLock?.LockedPackages.ForEach(lockPack =>
					_apps.FindAll(w => w.PackageName == lockPack).ForEach(f => f.IsLocked = true)
				);
				_favoriteApps = _apps.FindAll(f => f.Category == AppCategory.Favorite);
				// With no devices the list is not filled; the empty label shows a no-device
				// message with the child's decrypted name.
				if (_childModel.Devices.Count > 0)
				{
					if (_favoriteApps.Count > 0)
					{
						foreach (var _app in _favoriteApps)
						{
							_app.Name = _app.Name.DecryptString();
						}
						listFavorite.ItemsSource = _favoriteApps;
						lblThereIsNoFavorite.IsVisible = false;
						listFavorite.IsVisible = true;
					}
					else
					{
						lblThereIsNoFavorite.IsVisible = true;
						listFavorite.IsVisible = false;
					}
				}
				else
				{
					lblThereIsNoFavorite.Text = $"{AppResources.TimeLimitNoDevice} {_childModel.Name.DecryptString()}.";
					lblThereIsNoFavorite.IsVisible = true;
				}
				// The flag is set only when the next line really changes the switch, because
				// Toggled fires only on a change. If the switch is off and the helper returns
				// true, the flag becomes true and the one Toggled event that follows clears it. If
				// the switch already matches, no event fires and the flag stays false.
				_favoriteIsToggling = switchMainFavorite.IsToggled != Helpers.Helper.GetIsToogledByMostApps(_favoriteApps);
				switchMainFavorite.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_favoriteApps);

				// Both earlier returns require premium or freemium, so by this point the premium
				// frame is always hidden.
				frmPremiumFavorite.IsVisible = !_parentModel.IsPremiumOrFreemium;
			}
			catch (Exception e)
			{
				SessionManager.CheckNetThenLog(e, $"{nameof(ConfigUso)}.{nameof(LoadFavoriteApps)}", true);
			}
		}

		/// <summary>
		/// Fills the security-information tab once and then makes it the visible tab; it is also
		/// the handler behind the security tab button.
		/// </summary>
		void LoadSecurityApps()
		{
			try
			{
				// A null ItemsSource means the tab has not been filled yet, so the filtering, name
				// decryption and switch sync run only on the first visit.
				if (listSecurityInformation.ItemsSource == null)
				{
					_securityInformationApps = _apps.FindAll(f => f.Category == AppCategory.SecurityInformation);
					if (_childModel.Devices.Count > 0)
					{
						if (_securityInformationApps.Count > 0)
						{
							foreach (var _app in _securityInformationApps)
							{
								_app.Name = _app.Name.DecryptString();
							}
							listSecurityInformation.ItemsSource = _securityInformationApps;
							lblThereIsNoSecurity.IsVisible = false;
							listSecurityInformation.IsVisible = true;
						}
						else
						{
							lblThereIsNoSecurity.IsVisible = true;
							listSecurityInformation.IsVisible = false;
						}
					}
					else
					{
						lblThereIsNoSecurity.Text = $"{AppResources.TimeLimitNoDevice} {_childModel.Name.DecryptString()}.";
						lblThereIsNoSecurity.IsVisible = true;
					}
					_securityIsToggling = switchMainSecurityInformation.IsToggled != Helpers.Helper.GetIsToogledByMostApps(_securityInformationApps);
					switchMainSecurityInformation.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_securityInformationApps);
				}

				// Tab switching in this file follows one pattern: hide all five stacks, show one,
				// set the other buttons to the first color and the chosen button to the second.
				stk_Favorite.IsVisible = stk_Block.IsVisible = stk_AppsInstalados.IsVisible = stk_Browsers.IsVisible = false;
				stk_Seguranca.IsVisible = true;
				btn_Favorite.BackgroundColor = btn_AppsInstalados.BackgroundColor = btn_Block.BackgroundColor = btn_Browsers.BackgroundColor = Color.FromHex("#383737");
				btn_Seguranca.BackgroundColor = Color.FromHex("#ab2bb5");

				AnalyticsService.TrackEvent(PageCategory.LockApps, EventCategory.SecurityAppsClicked);
			}
			catch (Exception e)
			{
				SessionManager.CheckNetThenLog(e, $"{nameof(ConfigUso)}.{nameof(LoadSecurityApps)}", true);
			}
		}

		/// <summary>
		/// Browsers tab: premium or freemium parents get the list the first time the tab opens;
		/// others get a disabled main switch and the premium frame. Either way the tab is then
		/// shown.
		/// </summary>
		void LoadBrowserApps()
		{
			try
			{
				if (_parentModel.IsPremiumOrFreemium)
				{
					if (listBrowsers.ItemsSource == null)
					{
						_browserApps = _apps.FindAll(f => f.Category == AppCategory.Browser);
						if (_childModel.Devices.Count > 0)
						{
							if (_browserApps.Count > 0)
							{
								foreach (var _app in _browserApps)
								{
									_app.Name = _app.Name.DecryptString();
								}
								listBrowsers.ItemsSource = _browserApps;
								// The flag is taken before the switch is assigned so the resulting
								// Toggled event is ignored and does not overwrite each browser's
								// own lock value.
								_browserIsToggling = switchMainBrowsers.IsToggled != Helpers.Helper.GetIsToogledByMostApps(_browserApps);
								switchMainBrowsers.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_browserApps);
								lblThereIsNoBrowser.IsVisible = false;
								listBrowsers.IsVisible = true;
							}
							else
							{
								lblThereIsNoBrowser.IsVisible = true;
								listBrowsers.IsVisible = false;
							}
						}
						else
						{
							lblThereIsNoBrowser.Text = $"{AppResources.TimeLimitNoDevice} {_childModel.Name.DecryptString()}.";
							lblThereIsNoBrowser.IsVisible = true;
						}
						switchMainBrowsers.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_browserApps);
					}
				}
				else
				{
					switchMainBrowsers.IsEnabled = false;
					frmPremiumBrowser.IsVisible = true;
				}

				stk_Favorite.IsVisible = stk_Block.IsVisible = stk_Seguranca.IsVisible = stk_AppsInstalados.IsVisible = false;
				stk_Browsers.IsVisible = true;
				btn_Favorite.BackgroundColor = btn_AppsInstalados.BackgroundColor = btn_Seguranca.BackgroundColor = btn_Block.BackgroundColor = Color.FromHex("#383737");
				btn_Browsers.BackgroundColor = Color.FromHex("#ab2bb5");

				AnalyticsService.TrackEvent(PageCategory.LockApps, $"Navegadores {EventCategory.Clicked}");
			}
			catch (Exception e)
			{
				SessionManager.CheckNetThenLog(e, $"{nameof(ConfigUso)}.{nameof(LoadBrowserApps)}", true);
			}
		}

        /// <summary>
        /// Last step of adding a child: syncs favorites, fills the uninstall-lock list without the
        /// empty and no-device checks used in btn_Block_Clicked, and shows the block tab once the
        /// user dismisses the alert.
        /// </summary>
        private async void FinishChildInstallation()
        {
            try
            {
                LoadFavoriteApps();
                // _apps is fetched again if LoadPage got nothing, so the uninstall-lock list is
                // built from a fresh device query.
                if (_apps == null || _apps.Count == 0)
                {
                    _apps = await DeviceBusiness.GetAppsFromAllDevices(_childModel, false);
                }
                _uninstalationLockApps = _apps.FindAll(f => f.Category == AppCategory.UninstallLock);
                _uninstalationLockApps.ForEach(f => f.Name = f.Name.DecryptString());
                listUninstallLock.ItemsSource = _uninstalationLockApps;
                _uninstallIsToggling = switchMainUninstallLock.IsToggled != Helpers.Helper.GetIsToogledByMostApps(_uninstalationLockApps);
                switchMainUninstallLock.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_uninstalationLockApps);

                // The tab switch below runs only after this alert is dismissed, because the call
                // is awaited.
                await DisplayAlert(AppResources.ConfiUsoAlertTitleLastStep, AppResources.ConfiUsoAlertMessageLastStep, AppResources.AlertBtnUnderstood);

                stk_Favorite.IsVisible = stk_Seguranca.IsVisible = stk_AppsInstalados.IsVisible = stk_Browsers.IsVisible = false;
                stk_Block.IsVisible = true;
                btn_Favorite.BackgroundColor = btn_AppsInstalados.BackgroundColor = btn_Seguranca.BackgroundColor = Color.FromHex("#383737");
                btn_Block.BackgroundColor = Color.FromHex("#ab2bb5");
            }
            catch (Exception e)
            {
                SessionManager.CheckNetThenLog(e, $"{nameof(ConfigUso)}.{nameof(FinishChildInstallation)}", true);
            }
        }

		/// <summary>
		/// Collects every locked package across all categories from _apps and saves it as the
		/// child's lock list. The first save shows the installation-finished alert and marks the
		/// lock list as saved, which later lets LoadFavoriteApps apply it.
		/// </summary>
		async void btn_Save_Clicked(object sender, EventArgs e)
        {
            try
            {
				Loading.IsVisible = true;
                var hasNetwork = await SessionManager.CheckNetThenShowToast(true);
                if (!hasNetwork)
                {
                    return;
                }
                // Only IsLocked decides what is saved, whatever tab changed it. Example: favorite
                // a locked and installed b locked gives ["a", "b"].
                var listPacksToLock = new List<string>();
				_apps
					.FindAll(f => f.IsLocked == true)
					.ForEach(f => listPacksToLock.Add(f.PackageName));

                if (_childModel.AppLock != null)
                {
                    _childModel.AppLock.LockedPackages = listPacksToLock;
                }
                else
                {
                    _childModel.AppLock = new AppLockModel { LockedPackages = listPacksToLock };
                }

                // IsSaved is checked before it is set on the next lines, so the congratulation
                // alert appears only on the first successful save path.
                if (!_childModel.AppLock.IsSaved)
                {
					await DisplayAlert(AppResources.AlertTitleCongratulations, AppResources.ConfiUsoAlertMessageInstallationFinished, AppResources.AlertBtnCool);
				}
				
				_childModel.AppLock.IsSaved = true;
                // A non-blank string means the save worked; blank or whitespace is treated as
                // failure and shows the error alert.
                var childChanged = await ChildBusiness.Save(_childModel);
				if (!string.IsNullOrWhiteSpace(childChanged))
				{
					SessionManager.UpdateChildInSession(_childModel);
					Loading.IsVisible = false;
					DependencyService.Get<IToastMessage>().longAlert(AppResources.AlertTextDataSaved);

					new Helpers.FeatureRatingPopup().CreateAndShow(nameof(PageCategory.AppLock), _parentModel, Navigation);

                    AnalyticsService.TrackEvent(PageCategory.LockApps, EventCategory.UpdatedLockedApps);
					// After adding a child the whole navigation stack is replaced with a new home
					// page. When opened for browsers, this page is removed and the browser history
					// page is pushed so Back does not return here.
					if (_newChildOrDeviceAdded)
						Application.Current.MainPage = new NavigationPage(new NewHome());
					if (_loadBrowsers)
					{
						Navigation.RemovePage(this);
						await Navigation.PushAsync(new BrowserHistory(_childModel._id));
					}
				}
				else
				{
					Loading.IsVisible = false;
					await DisplayAlert(AppResources.AlertTitleErrorOops, $"{AppResources.AlertTextAnErrorOcurredWhenSave}", AppResources.AlertBtnOk);
				}
			}
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(btn_Save_Clicked)}", true);
            }
            finally
            {
                Loading.IsVisible = false;
            }
        }

        /// <summary>
        /// Favorites tab button: fills the list on first visit for premium or freemium parents,
        /// always re-syncs the main switch with the apps, and for other parents disables the switch
        /// and shows the premium frame.
        /// </summary>
        void btn_Favorite_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (_parentModel.IsPremiumOrFreemium)
				{
					if (listFavorite.ItemsSource == null)
					{
						_favoriteApps = _apps.FindAll(f => f.Category == AppCategory.Favorite);
						_favoriteApps.ForEach(f => f.Name = f.Name.DecryptString());
						listFavorite.ItemsSource = _favoriteApps;
					}
					_favoriteIsToggling = switchMainFavorite.IsToggled != Helpers.Helper.GetIsToogledByMostApps(_favoriteApps);
					switchMainFavorite.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_favoriteApps);
					switchMainFavorite.IsEnabled = true;
					frmPremiumFavorite.IsVisible = false;
				}
				else
				{
					switchMainFavorite.IsEnabled = false;
					frmPremiumFavorite.IsVisible = true;
				}

                stk_Seguranca.IsVisible = stk_Block.IsVisible = stk_AppsInstalados.IsVisible = stk_Browsers.IsVisible = false;
                stk_Favorite.IsVisible = true;
                btn_AppsInstalados.BackgroundColor = btn_Seguranca.BackgroundColor = btn_Block.BackgroundColor = btn_Browsers.BackgroundColor = Color.FromHex("#383737");
                btn_Favorite.BackgroundColor = Color.FromHex("#ab2bb5");

                AnalyticsService.TrackEvent(PageCategory.LockApps, EventCategory.FavoritesAppsClicked);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(btn_Favorite_Clicked)}", true);
            }
        }

        /// <summary>
        /// Installed-apps tab button; it uses null-conditional access, so a missing app list or
        /// child falls into the empty or no-device label instead of throwing.
        /// </summary>
        void btn_AppsInstalados_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (_parentModel.IsPremiumOrFreemium)
				{
					if (listInstalled.ItemsSource == null)
					{
						_instaledApps = _apps?.FindAll(f => f.Category == AppCategory.Installed);
						if (_childModel?.Devices?.Count > 0)
						{
							if (_instaledApps?.Count > 0)
							{
								foreach (var _app in _instaledApps)
								{
									_app.Name = _app.Name.DecryptString();
								}
								listInstalled.ItemsSource = _instaledApps;
								lblThereIsNoInstalleds.IsVisible = false;
								listInstalled.IsVisible = true;
							}
							else
							{
								lblThereIsNoInstalleds.IsVisible = true;
								listInstalled.IsVisible = false;
							}
						}
						else
						{
							lblThereIsNoInstalleds.Text = $"{AppResources.TimeLimitNoDevice} {_childModel?.Name?.DecryptString()}.";
							lblThereIsNoInstalleds.IsVisible = true;
						}
						// With _instaledApps null (no apps loaded) the helper receives null; the
						// flag logic is the same as in the other tabs.
						_installedIsToggling = switchMainInstaledApp.IsToggled != Helpers.Helper.GetIsToogledByMostApps(_instaledApps);
						switchMainInstaledApp.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_instaledApps);
					}
					switchMainInstaledApp.IsEnabled = true;
					frmPremiumInstalled.IsVisible = false;
				}
				else
				{
					frmPremiumInstalled.IsVisible = true;
					switchMainInstaledApp.IsEnabled = false;
				}
				
                stk_Favorite.IsVisible = stk_Block.IsVisible = stk_Seguranca.IsVisible = stk_Browsers.IsVisible = false;
                stk_AppsInstalados.IsVisible = true;
				btn_Favorite.BackgroundColor = btn_Seguranca.BackgroundColor = btn_Block.BackgroundColor = btn_Browsers.BackgroundColor = Color.FromHex("#383737");
                btn_AppsInstalados.BackgroundColor = Color.FromHex("#ab2bb5");

                AnalyticsService.TrackEvent(PageCategory.LockApps, EventCategory.InstalledAppsClicked);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(btn_AppsInstalados_Clicked)}", true);
            }
        }

        void btn_Seguranca_Clicked(object sender, EventArgs e)
        {
			LoadSecurityApps();
        }

		/// <summary>
		/// Uninstall-lock tab button. When the page came from adding a child,
		/// FinishChildInstallation has already filled this list, so loading is skipped and only the
		/// tab is shown.
		/// </summary>
		void btn_Block_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!_newChildOrDeviceAdded && listUninstallLock.ItemsSource == null)
                {
					_uninstalationLockApps = _apps.FindAll(f => f.Category == AppCategory.UninstallLock);
					if (_childModel.Devices.Count > 0)
					{
						if (_uninstalationLockApps.Count > 0)
						{
							foreach (var _app in _uninstalationLockApps)
							{
								_app.Name = _app.Name.DecryptString();
							}
							listUninstallLock.ItemsSource = _uninstalationLockApps;
							_uninstallIsToggling = switchMainUninstallLock.IsToggled != Helpers.Helper.GetIsToogledByMostApps(_uninstalationLockApps);
							switchMainUninstallLock.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_uninstalationLockApps);
							lblThereIsNoBlock.IsVisible = false;
							listUninstallLock.IsVisible = true;
						}
						else
						{
							lblThereIsNoBlock.IsVisible = true;
							listUninstallLock.IsVisible = false;
						}
					}
					else
					{
						lblThereIsNoBlock.Text = $"{AppResources.TimeLimitNoDevice} {_childModel.Name.DecryptString()}.";
						lblThereIsNoBlock.IsVisible = true;
					}
					switchMainUninstallLock.IsToggled = Helpers.Helper.GetIsToogledByMostApps(_uninstalationLockApps);
				}

                stk_Favorite.IsVisible = stk_Seguranca.IsVisible = stk_AppsInstalados.IsVisible = stk_Browsers.IsVisible = false;
                stk_Block.IsVisible = true;
                btn_Favorite.BackgroundColor = btn_AppsInstalados.BackgroundColor = btn_Seguranca.BackgroundColor = btn_Browsers.BackgroundColor = Color.FromHex("#383737");
                btn_Block.BackgroundColor = Color.FromHex("#ab2bb5");

                AnalyticsService.TrackEvent(PageCategory.LockApps, EventCategory.BlockAppsClicked);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(btn_Block_Clicked)}", true);
            }
        }

		void btn_Browsers_Clicked(object sender, EventArgs e)
        {
			LoadBrowserApps();
        }

		/// <summary>
		/// Home toolbar item: pops back to the root page.
		/// </summary>
		async void ToolbarItemHome_Clicked(object sender, EventArgs e) => await Navigation.PopToRootAsync();

		async void ToolbarItemScreenTimeTutorial_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new Tutorials.ConfigUsoTutorial());

		/// <summary>
		/// Runs when one favorite app's own switch changes. It asks the helper for the state the
		/// main switch should have. When that state is known (non-null) and differs from the main
		/// switch, the flag is set and the main switch is moved to match, so the main switch
		/// follows the apps without relocking every app. The four handlers below do the same for
		/// their own tabs.
		/// </summary>
		void Switch_Toggled_ChildFavorite(object sender, ToggledEventArgs e)
        {
            try
            {
                var isMainToogledByMostApps = Helpers.Helper.GetIsMainToogledByMostApps(_favoriteApps);
                if (isMainToogledByMostApps != null && switchMainFavorite.IsToggled != isMainToogledByMostApps.Value)
                {
					bool mainIsToggled = switchMainFavorite.IsToggled;
					bool mostIsToggled = isMainToogledByMostApps == true;

					// Both clauses together mean the main switch and the helper's value differ,
					// the same test as the outer if, so whenever the outer check passes the switch
					// is updated.
					if ((mainIsToggled && !mostIsToggled) || (!mainIsToggled && mostIsToggled))
					{
						_favoriteIsToggling = true;
						switchMainFavorite.IsToggled = isMainToogledByMostApps.Value;
					}
                }
            }
            catch (Exception ex)
            {
				SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_ChildFavorite)}", true);
            }
        }

		void Switch_Toggled_ChildInstalled(object sender, ToggledEventArgs e)
        {
            try
            {
                var isMainToogledByMostApps = Helpers.Helper.GetIsMainToogledByMostApps(_instaledApps);
                if (isMainToogledByMostApps != null && switchMainInstaledApp.IsToggled != isMainToogledByMostApps.Value)
                {
					bool mainIsToggled = switchMainInstaledApp.IsToggled;
					bool mostIsToggled = isMainToogledByMostApps == true;

					if ((mainIsToggled && !mostIsToggled) || (!mainIsToggled && mostIsToggled))
					{
						_installedIsToggling = true;
						switchMainInstaledApp.IsToggled = isMainToogledByMostApps.Value;
					}					
                }
            }
            catch (Exception ex)
            {
				SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_ChildInstalled)}", true);
            }
        }

        void Switch_Toggled_ChildSecurityInformation(object sender, ToggledEventArgs e)
        {
            try
            {
                var isMainToogledByMostApps = Helpers.Helper.GetIsMainToogledByMostApps(_securityInformationApps);
                if (isMainToogledByMostApps != null && switchMainSecurityInformation.IsToggled != isMainToogledByMostApps.Value)
                {
					bool mainIsToggled = switchMainSecurityInformation.IsToggled;
					bool mostIsToggled = isMainToogledByMostApps == true;

					if ((mainIsToggled && !mostIsToggled) || (!mainIsToggled && mostIsToggled))
					{
						_securityIsToggling = true;
						switchMainSecurityInformation.IsToggled = isMainToogledByMostApps.Value;
					}
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_ChildSecurityInformation)}", true);
            }
        }

        void Switch_Toggled_ChildUninstallLock(object sender, ToggledEventArgs e)
        {
            try
            {
                var isMainToogledByMostApps = Helpers.Helper.GetIsMainToogledByMostApps(_uninstalationLockApps);
                if (isMainToogledByMostApps != null && switchMainUninstallLock.IsToggled != isMainToogledByMostApps.Value)
                {
					bool mainIsToggled = switchMainUninstallLock.IsToggled;
					bool mostIsToggled = isMainToogledByMostApps == true;

					if ((mainIsToggled && !mostIsToggled) || (!mainIsToggled && mostIsToggled))
					{
						_uninstallIsToggling = true;
						switchMainUninstallLock.IsToggled = isMainToogledByMostApps.Value;
					}
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_ChildUninstallLock)}", true);
            }
        }

		void Switch_Toggled_ChildBrowsers(object sender, ToggledEventArgs e)
        {
            try
            {
                var isMainToogledByMostApps = Helpers.Helper.GetIsMainToogledByMostApps(_browserApps);
                if (isMainToogledByMostApps != null && switchMainBrowsers.IsToggled != isMainToogledByMostApps.Value)
                {
					bool mainIsToggled = switchMainBrowsers.IsToggled;
					bool mostIsToggled = isMainToogledByMostApps == true;

					if ((mainIsToggled && !mostIsToggled) || (!mainIsToggled && mostIsToggled))
					{
						_browserIsToggling = true;
						switchMainBrowsers.IsToggled = isMainToogledByMostApps.Value;
					}
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_ChildBrowsers)}", true);
            }
        }

        /// <summary>
        /// The main favorites switch. A change made by code only clears the flag. A change by the
        /// user sets every favorite app's IsLocked to the new value, shows a toast once the page is
        /// loaded, and rebinds the list. Nothing is stored until Save.
        /// </summary>
        void Switch_Toggled_MainFavorite(object sender, ToggledEventArgs e)
		{
			try
			{
				// Returns quietly until the favorites list exists, since the switch can fire while
				// the page is still being built.
				if (e == null || switchMainFavorite == null || _favoriteApps == null || listFavorite == null)
					return;

				if (_favoriteIsToggling)
				{
					_favoriteIsToggling = false;
					// e.Value is already the switch's state, so this assignment raises no further
					// Toggled event.
					switchMainFavorite.IsToggled = e.Value;
					return;
				}

				if (_pageIsLoaded)
					_toast?.shortAlert($"{(switchMainFavorite.IsToggled ? $"{AppResources.ToastBlocked}" : $"{AppResources.ToastUnlocked}")}. {AppResources.ToastClickToSave}");
				_favoriteApps?.ForEach(f => f.IsLocked = e.Value);
				// Swapping to a different source and back makes the list rebind, so rows show the
				// new IsLocked values of the same objects.
				listFavorite.ItemsSource = "";
				listFavorite.ItemsSource = _favoriteApps;
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_MainFavorite)}", true);
			}
		}

		/// <summary>
		/// Same as the favorites version but with no null checks; a toggle before the installed
		/// list exists throws and is logged by the catch.
		/// </summary>
		void Switch_Toggled_MainInstalled(object sender, ToggledEventArgs e)
		{
			try
			{
				if (_installedIsToggling)
				{
					_installedIsToggling = false;
					switchMainInstaledApp.IsToggled = e.Value;
					return;
				}

				if (_pageIsLoaded)
					_toast.shortAlert($"{(switchMainInstaledApp.IsToggled ? $"{AppResources.ToastBlocked}" : $"{AppResources.ToastUnlocked}")}. {AppResources.ToastClickToSave}");
				// Every installed app takes the switch's value. Example: switching on with three
				// installed apps locks all three; Save then includes their package names.
				_instaledApps.ForEach(f => f.IsLocked = e.Value);
				listInstalled.ItemsSource = "";
				listInstalled.ItemsSource = _instaledApps;
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_MainInstalled)}", true);
			}
		}

        /// <summary>
        /// Main switch for the security tab: a code-driven change is skipped through its flag, a
        /// user change locks or unlocks every app in the tab and rebinds the list.
        /// </summary>
        void Switch_Toggled_MainSecurityInformation(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_securityIsToggling)
                {
                    _securityIsToggling = false;
                    switchMainSecurityInformation.IsToggled = e.Value;
                    return;
                }

                if (_pageIsLoaded) 
                    _toast.shortAlert($"{(switchMainSecurityInformation.IsToggled ? $"{AppResources.ToastBlocked}" : $"{AppResources.ToastUnlocked}")}. {AppResources.ToastClickToSave}");
                _securityInformationApps.ForEach(f => f.IsLocked = e.Value);
                listSecurityInformation.ItemsSource = "";
                listSecurityInformation.ItemsSource = _securityInformationApps;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_MainSecurityInformation)}", true);
            }
        }

        /// <summary>
        /// Main switch for the uninstall-lock tab, following the same flag, toast, apply and rebind
        /// order as the other main switches.
        /// </summary>
        void Switch_Toggled_MainUninstallLock(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_uninstallIsToggling)
                {
                    _uninstallIsToggling = false;
                    switchMainUninstallLock.IsToggled = e.Value;
                    return;
                }

                if (_pageIsLoaded) 
                    _toast.shortAlert($"{(switchMainUninstallLock.IsToggled ? $"{AppResources.ToastBlocked}" : $"{AppResources.ToastUnlocked}")}. {AppResources.ToastClickToSave}");
                _uninstalationLockApps.ForEach(f => f.IsLocked = e.Value);
                listUninstallLock.ItemsSource = "";
                listUninstallLock.ItemsSource = _uninstalationLockApps;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_MainUninstallLock)}", true);
            }
        }

		/// <summary>
		/// Main switch for the browsers tab; a user change applies the value to every browser app
		/// in the list, which also changes what Save collects from _apps.
		/// </summary>
		void Switch_Toggled_MainBrowsers(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_browserIsToggling)
                {
                    _browserIsToggling = false;
                    switchMainBrowsers.IsToggled = e.Value;
                    return;
                }

                if (_pageIsLoaded) 
                    _toast.shortAlert($"{(switchMainBrowsers.IsToggled ? $"{AppResources.ToastBlocked}" : $"{AppResources.ToastUnlocked}")}. {AppResources.ToastClickToSave}");
                _browserApps.ForEach(f => f.IsLocked = e.Value);
                listBrowsers.ItemsSource = "";
                listBrowsers.ItemsSource = _browserApps;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.{nameof(Switch_Toggled_MainBrowsers)}", true);
            }
        }

        /// <summary>
        /// Upgrade frame tap: Android opens the payment chooser as a modal page, other platforms
        /// push the payment page onto the stack.
        /// </summary>
        async void frmNotPremium_OnTapped(System.Object sender, System.EventArgs e) => 
			await (Device.RuntimePlatform == "Android" ? Navigation.PushModalAsync(new ChoosePayment()) : Navigation.PushAsync(new AppPayment()));

        /// <summary>
        /// Keeps the default back behavior; if it throws, the error is logged and false is
        /// returned, which leaves back handling to the framework's default.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigUso)}.OnBackButtonPressed", true);
                return false;
            }
        }
    }
}
