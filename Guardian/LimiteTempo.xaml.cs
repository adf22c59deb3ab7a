/*
 * Shows and edits a child's time-limit schedules. On load it fetches the child, the parent and the
 * child's limits, seeds four inactive weekday defaults once while a session flag is unset, and
 * then binds a filtered list. The plus/minus arrow switches between that list and a form.
 * NewAndEdit fills the form blank or from the limit held in _timeLimit, and the day buttons, time
 * pickers and app-lock panel all write into that same object before btnSalvar_Clicked checks and
 * saves it. The lock panel splits the child's apps into five category lists, each with a main
 * switch, and row and main switches drive each other through per-category flags. Free-plan parents
 * are limited to two limits and one day, and are offered the payment page otherwise.
 */
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Guardian.Tutorials;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian {
[XamlFilePath("LimiteTempo.xaml")]
public partial class LimiteTempo : ContentPage {
  private List<AppModel> _listappmodel;
  /// <summary>
  /// Every app of the child across devices, as returned by DeviceBusiness. Each IsLocked mark here
  /// is the working selection that btnSalvar_Clicked turns into LockedPackages. It is set to null
  /// for a new limit, so saving before the lock panel is opened gives an empty package list.
  /// </summary>
  private List<AppModel> _apps;
  /// <summary>
  /// Per-category slices of _apps, built by SetBlockedApps and bound to the five lists of the lock
  /// panel.
  /// </summary>
  private List<AppModel> _instaledApps;
  private List<AppModel> _favoriteApps;
  private List<AppModel> _securityInformationApps;
  private List<AppModel> _uninstalationLockApps;
  private List<AppModel> _browserApps;
  /// <summary>
  /// Each flag is set by a row-switch handler just before it changes the matching main switch. The
  /// main switch's next Toggled event then only clears the flag and does not apply the new state to
  /// every app in the category.
  /// </summary>
  private bool _favoriteIsToggling;
  private bool _installedIsToggling;
  private bool _securityIsToggling;
  private bool _uninstallIsToggling;
  private bool _browserIsToggling;
  /// <summary>
  /// Gates the "blocked/unlocked, tap to save" toasts of the main switches. SetBlockIsLoaded sets
  /// it after a one-second delay.
  /// </summary>
  private bool _pageIsLoaded;
  /// <summary>
  /// True when the limit locks every app rather than chosen packages. btnSalvar_Clicked then skips
  /// the check for at least one locked package.
  /// </summary>
  private bool _isAllLocked;
  /// <summary>
  /// The limit being created or edited. When editing, it is the object passed by the tapped row's
  /// button, so day toggles change it before any save.
  /// </summary>
  private TimeLimitModel _timeLimit = new TimeLimitModel();
  /// <summary>
  /// Every limit loaded for the child, plus the ones saved on this page; the visible list is a
  /// filtered view of it.
  /// </summary>
  private List<TimeLimitModel> _timeLimitList;
  private readonly string _childId;
  private bool _isNew;
  private ChildModel _childModel;
  private ParentModel _parentModel;
  private readonly IToastMessage _toast =
      DependencyService.Get<IToastMessage>();
  /// <summary>
  /// _timeLimitQuantity is the number of active rows at the last ShowUpdatedList, and
  /// _timeLimitCount is the number of row Toggled events absorbed since then. Switch_Toggled saves
  /// only once the two are equal.
  /// </summary>
  private int _timeLimitQuantity;
  private int _timeLimitCount;
  private SfPopupLayout popupavaliate;
  /// <summary>
  /// Only stores the id and queues LoadPage on the main thread. The page therefore appears before
  /// any data arrives, and the tab buttons stay unwired until LoadPage succeeds.
  /// </summary>
  public LimiteTempo(string childId) {
    InitializeComponent();
    _childId = childId;
    Device.BeginInvokeOnMainThread(LoadPage);
    AnalyticsService.TrackPage(PageCategory.TimeLimit);
  }
  /// <summary>
  /// Does nothing when the network check fails; in that case the tab buttons and the tap handler
  /// are never attached. Because this is async void, every exception is logged through
  /// CheckNetThenLog rather than thrown.
  /// </summary>
  private async void LoadPage() {
    try {
      if (await SessionManager.CheckNetThenShowToast()) {
        _childModel = await SessionManager.GetChildFromSession(_childId);
        _parentModel = SessionManager.GetParentFromSession();
        childName.Text = _childModel?.Name.DecryptString();
        childPicture.Source = _childModel?.ProfilePictureUrl;
        // May come back null or empty; both cases lead to the default seeding below.
        _timeLimitList = await TimeLimitBusiness.GetByChildId(_childId);
        // Defaults are created only when the child has no limits and the session flag is unset.
        // The flag is set after seeding, so deleting every limit later does not recreate them
        // while the flag holds.
        if ((_timeLimitList == null || _timeLimitList.Count == 0) &&
            !SessionManager.Get<bool>(SessionKey.IsAlreadyCreatedDefaultTimeLimits)) {
          // Four inactive Monday-to-Friday routines. Each has UsageLimit 0, which ShowUpdatedList
          // requires in order to display them, and only the first is marked IsAllLocked.
          var defaultTimeLimits = new List<TimeLimitModel> {
                new TimeLimitModel {
                                       ChildId = _childId,
                                       Title = AppResources.TimeSleep,
                                       StartTime = "21:00",
                                       EndTime = "06:30",
                                       IsActive = false,
                                       UsageLimit = 0,
                                       IsAllLocked = true,
                                       DaysOfWeek = new List<string> {
                                           "Monday",
                                           "Tuesday",
                                           "Wednesday",
                                           "Thursday",
                                           "Friday",
                                       }
                                   },
                new TimeLimitModel {
                                       ChildId = _childId,
                                       Title = AppResources.SchoolTime,
                                       StartTime = "07:30",
                                       EndTime = "12:30",
                                       IsActive = false,
                                       UsageLimit = 0,
                                       DaysOfWeek = new List<string> {
                                           "Monday",
                                           "Tuesday",
                                           "Wednesday",
                                           "Thursday",
                                           "Friday",
                                       }
                                   },
                new TimeLimitModel {
                                       ChildId = _childId,
                                       Title = AppResources.HomeWork,
                                       StartTime = "15:00",
                                       EndTime = "17:00",
                                       IsActive = false,
                                       UsageLimit = 0,
                                       DaysOfWeek = new List<string> {
                                           "Monday",
                                           "Tuesday",
                                           "Wednesday",
                                           "Thursday",
                                           "Friday",
                                       }
                                   },
                new TimeLimitModel {

                                       ChildId = _childId,
                                       Title = AppResources.FunScreens,
                                       StartTime = "18:00",
                                       EndTime = "20:00",
                                       IsActive = false,
                                       UsageLimit = 0,
                                       DaysOfWeek = new List<string> {
                                           "Monday",
                                           "Tuesday",
                                           "Wednesday",
                                           "Thursday",
                                           "Friday",
                                       }
                                   }
            };
          // Each default gets its own package list before saving. The switch compares Title with
          // fixed Portuguese texts, so a list is attached only when the localized resource value
          // equals one of them. No case is written for the sleep entry, which relies on
          // IsAllLocked instead.
          foreach (TimeLimitModel t in defaultTimeLimits) {
            // Anonymous holder of three separate lists, so each case fills a fresh list of its
            // own.
            var helperapps = new {
              listapps = new List<string>(),
              listHouse = new List<string>(),
              listScreen = new List<string>(),
            };
            switch (t.Title) {
              // School case: locks every app on all devices except one browser package. The
              // comparison uses the decrypted name, but the raw PackageName is stored, which is
              // the form SetBlockedApps matches against.
              case "Hora da Escola":
                // Apps are fetched again in each case and kept in _apps.
                _apps = await DeviceBusiness
                    .GetAppsFromAllDevices(_childModel, false);
                _apps.FindAll(f =>
                                  f.PackageName.DecryptString() !=
                                  "br.com.alvaro.browser")
                    .ForEach(f => helperapps.listapps.Add(f.PackageName));
                t.LockedPackages = helperapps.listapps;
                break;
              // Homework case: like the school case, but the YouTube package is also left
              // unlocked.
              case "Liçao de Casa":
                _apps = await DeviceBusiness
                    .GetAppsFromAllDevices(_childModel, false);
                _apps.FindAll(f =>
                                  f.PackageName.DecryptString() !=
                                      "com.google.android.youtube" &&
                                  f.PackageName.DecryptString() !=
                                      "br.com.alvaro.browser")
                    .ForEach(f => helperapps.listHouse.Add(f.PackageName));
                t.LockedPackages = helperapps.listHouse;
                break;
              // Fun-screens case: locks only apps in the Browser and UninstallLock categories
              // instead of excluding named packages.
              case "Hora de se divertir nas telas!":
                _apps = await DeviceBusiness
                    .GetAppsFromAllDevices(_childModel, false);
                _apps.FindAll(f => f.Category == AppCategory.Browser ||
                                   f.Category == AppCategory.UninstallLock)
                    .ForEach(f => helperapps.listScreen.Add(f.PackageName));
                t.LockedPackages = helperapps.listScreen;
                break;
            }
            await TimeLimitBusiness.Save(t);
          }
          // The local list becomes the in-memory defaults rather than a fresh reload from the
          // server.
          _timeLimitList = defaultTimeLimits;
          SessionManager.Set(SessionKey.IsAlreadyCreatedDefaultTimeLimits, true);
        }
        // These handlers are attached only after a successful load, and LoadPage is queued only
        // from the constructor, so each is attached once.
        btn_Favorite.Clicked += btn_Favorite_Clicked;
        btn_AppsInstalados.Clicked += btn_AppsInstalados_Clicked;
        btn_Seguranca.Clicked += btn_Seguranca_Clicked;
        btn_Block.Clicked += btn_Block_Clicked;
        btn_Browsers.Clicked += btn_Browsers_Clicked;
        listLimiteTempo.ItemTapped += ListLimiteTempo_ItemTapped;
        ShowUpdatedList();
      }
    } catch (Exception e) {
      SessionManager.CheckNetThenLog(e, "LimiteTempo.LoadPage");
    }
  }
  /// <summary>
  /// Clears the selection right after a tap so rows do not stay highlighted; edit and delete go
  /// through the row buttons instead.
  /// </summary>
  private void ListLimiteTempo_ItemTapped(object sender, ItemTappedEventArgs e) {
    if (e.Item == null) return;
    var listview = sender as ListView;
    if (listview != null) listview.SelectedItem = null;
  }
  /// <summary>
  /// Waits one second before setting _pageIsLoaded. Main-switch Toggled events raised in that
  /// window, such as those from the unawaited SetBlockedApps setting the main switches, show no
  /// toast. Calling it with false turns the toasts off.
  /// </summary>
  private async Task SetBlockIsLoaded(bool isLoaded = true) {
    await Task.Delay(1000);
    _pageIsLoaded = isLoaded;
  }
  /// <summary>
  /// Handler for each row's active switch. Binding the list can raise Toggled for rows whose switch
  /// starts on, so the first _timeLimitQuantity events only count up. After that, every toggle
  /// sends the whole _timeLimitList to UpdateTimeLimits. Example: with 3 active rows, events 1 to 3
  /// raise the count from 0 to 3, and event 4 saves. With 0 active rows, the first event saves.
  /// </summary>
  private async void Switch_Toggled(object sender, ToggledEventArgs e) {
    if (_timeLimitCount == _timeLimitQuantity) {
      if (await TimeLimitBusiness.UpdateTimeLimits(_timeLimitList))
        _toast.shortAlert(
            (e.Value ? AppResources.ToastActived : AppResources.ToastInactive) ?? "");
      else _toast.shortAlert(AppResources.ToastOopsErrorOcurred);
    } else {
      _timeLimitCount++;
    }
  }
  /// <summary>
  /// The arrow image's file name holds the page mode. The add icon means the list is shown and a
  /// tap opens a blank form; the remove icon means the form is open and a tap returns to the list
  /// without saving.
  /// </summary>
  private async void NewLimite(object sender, EventArgs e) {
    try {
      btnConfigBlocks.Text = AppResources.TimeLimitConfigureLocks;
      switch (arrow.Source.GetValue(FileImageSource.FileProperty) as string) {
        case ("ic_add_white_18dp.png"): {
          // Free-plan parents may keep at most two limits; at two or more they are offered payment
          // instead of the form. Android opens ChoosePayment modally, and other platforms push
          // AppPayment.
          if (!_parentModel.IsPremiumOrFreemium &&
              _timeLimitList.Count >= 2) {
            var confirm = await DisplayAlert(
                AppResources.AlertTitleFreeVersion,
                $"{AppResources.TimeLimitAlertRestrictionIncludeOnly} {2} " +
                    $"{AppResources.TimeLimitAlertRestrictionIncludeOnlyBePremium}",
                AppResources.AlertBtnYes, AppResources.AlertBtnNo);
            if (confirm) {
              if (Device.RuntimePlatform == Device.Android)
                await Navigation.PushModalAsync(
                    new ChoosePayment());
              else
                await Navigation.PushAsync(new AppPayment());
            }
          } else {
            // The icon switches before NewAndEdit runs, so the next tap closes the form.
            arrow.Source = "ic_remove_white_18dp.png";
            NewAndEdit(true);
          }
          break;
        }
        case ("ic_remove_white_18dp.png"): {
          arrow.Source = "ic_add_white_18dp.png";
          ShowUpdatedList();
          break;
        }
      }
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.NewLimite");
    }
  }
  private void ShowUpdatedList() {
    try {
      // Assigning a dummy source first forces the ListView to rebind even when the same list
      // object is assigned again below.
      listLimiteTempo.ItemsSource = string.Empty;
      var updatedList = new List<TimeLimitModel>();
      if (_timeLimitList?.Count > 0) {
        // Only limits with UsageLimit 0 and a StartTime other than the empty string are shown; a
        // null StartTime still passes this filter.
        updatedList = _timeLimitList.FindAll(x =>
                                                 x.UsageLimit == 0 &&
                                                 !(x.StartTime == string.Empty));
        listLimiteTempo.IsVisible = true;
        stackEmptyList.IsVisible = false;
      } else {
        stackEmptyList.IsVisible = true;
      }
      foreach (TimeLimitModel t in updatedList) {
        // A limit with no IsActive value counts as active. This runs before the count below, so
        // the cast there never meets null.
        if (t.IsActive == null) {
          t.IsActive = true;
        }
      }
      // Rebinding can raise row Toggled events again, so the active-row count and the
      // absorbed-event counter are reset together here.
      _timeLimitQuantity =
          updatedList.FindAll(x => (bool)x.IsActive == true).Count;
      _timeLimitCount = 0;
      listLimiteTempo.ItemsSource = updatedList;
      // Hides the form and the lock panel; the callers that return to the list rely on this.
      stackNewLimite.IsVisible =
          stackBloqueios.IsVisible = false;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.ShowUpdatedList");
    }
  }
  /// <summary>
  /// Shows the form in place of the list and resets all seven day buttons to grey. isNew picks
  /// between a blank model and filling the fields from _timeLimit, which btnEdit_Clicked sets
  /// beforehand.
  /// </summary>
  private void NewAndEdit(bool isNew) {
    try {
      _isNew = isNew;
      btnConfigBlocks.IsVisible =
          stackNewLimite.IsVisible =
          stk_NLimite.IsVisible = true;
      listLimiteTempo.IsVisible =
          stackEmptyList.IsVisible = false;
      Sunday.BackgroundColor =
          Color.FromHex("#ABADAF");
      Monday.BackgroundColor =
          Color.FromHex("#ABADAF");
      Tuesday.BackgroundColor =
          Color.FromHex("#ABADAF");
      Wednesday.BackgroundColor =
          Color.FromHex("#ABADAF");
      Thursday.BackgroundColor =
          Color.FromHex("#ABADAF");
      Friday.BackgroundColor =
          Color.FromHex("#ABADAF");
      Saturday.BackgroundColor =
          Color.FromHex("#ABADAF");
      // A new limit starts with midnight for both times, which btnSalvar_Clicked rejects as equal
      // until one changes. Clearing _apps keeps an earlier app selection out of the new limit.
      if (_isNew) {
        txtTitulo.Text =string.Empty;
        startTime.Time =TimeSpan.Zero;
        endTime.Time =TimeSpan.Zero;
        stackBloqueios.IsVisible =false;
        _isAllLocked = false;
        _timeLimit = new TimeLimitModel();
        _apps =null;
      } else {
        txtTitulo.Text = _timeLimit.Title;
        _isAllLocked = _timeLimit.IsAllLocked;
        // Times are stored as hh:mm text; for example, "21:00" parses to 21 hours. Text that
        // TimeSpan.Parse cannot read throws, is logged, and leaves the form partly filled.
        startTime.Time = TimeSpan.Parse(_timeLimit.StartTime);
        endTime.Time = TimeSpan.Parse(_timeLimit.EndTime);
        // Day strings must match the x:Name of the day buttons; for example, "Monday" finds the
        // Monday button. The pink colour is also what btn_dayOfWeek_Clicked reads as selected.
        foreach (string day in _timeLimit.DaysOfWeek) {
          this.FindByName<Button>(day).BackgroundColor =
              Color.FromHex("#CC236D");
        }
        // Not awaited, so the form shows before the lock panel's apps are loaded.
        SetBlockedApps();
      }
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.NewAndEdit");
    }
  }
  /// <summary>
  /// Reloads every app of the child, clears all IsLocked marks, then marks the packages of
  /// _timeLimit as locked. When that limit has none, it uses those in the child's AppLock instead.
  /// The apps are then split into five category lists, their names decrypted and bound, and each
  /// main switch is set from its list.
  /// </summary>
  private async void SetBlockedApps() {
    try {
      if (_childModel.Devices.Count > 0) {
        _apps = await DeviceBusiness
            .GetAppsFromAllDevices(_childModel, false);
        _apps.ForEach(f => { f.IsLocked = false; });
        // Matching is by exact PackageName, so stored values must be in the same form
        // DeviceBusiness returns.
        if (_timeLimit.LockedPackages?.Count > 0) {
            _timeLimit.LockedPackages.ForEach(
                lockPack => _apps
                    .FindAll(w => w.PackageName == lockPack)
                    .ForEach(f => { f.IsLocked = true; }));
        } else {
            // Fallback for new limits and limits saved without packages: the child's general lock
            // list seeds the selection. With a null AppLock nothing is marked.
            _childModel.AppLock?.LockedPackages.ForEach(
            lockpack => _apps
                .FindAll(w => w.PackageName == lockpack)
                .ForEach(f => { f.IsLocked = true; }));
        }
        _favoriteApps = _apps
            .FindAll(f => f.Category == AppCategory.Favorite);
        // Names are decrypted in place on the objects just fetched; the Count check only skips an
        // empty loop.
        if (_favoriteApps.Count > 0) {
          foreach (AppModel t in _favoriteApps) {
            t.Name = t.Name.DecryptString();
          }
        }
        listFavorite.ItemsSource = _favoriteApps;
        _instaledApps = _apps
            .FindAll(f => f.Category == AppCategory.Installed);
        if (_instaledApps.Count > 0) {
          foreach (AppModel t in _instaledApps) {
            t.Name = t.Name.DecryptString();
          }
        }
        listInstalled.ItemsSource = _instaledApps;
        _securityInformationApps = _apps
            .FindAll(f => f.Category == AppCategory.SecurityInformation);
        if (_securityInformationApps.Count > 0) {
          foreach (AppModel t in _securityInformationApps) {
            t.Name = t.Name.DecryptString();
          }
        }
        listSecurityInformation.ItemsSource = _securityInformationApps;
        _uninstalationLockApps = _apps
            .FindAll(f => f.Category == AppCategory.UninstallLock);
        if (_uninstalationLockApps.Count > 0) {
          foreach (AppModel t in _uninstalationLockApps) {
            t.Name = t.Name.DecryptString();
          }
        }
        listUninstallLock.ItemsSource = _uninstalationLockApps;
        _browserApps = _apps.FindAll(f =>
                                         f.Category == AppCategory.Browser);
        if (_browserApps.Count > 0) {
          foreach (AppModel t in _browserApps) {
            t.Name = t.Name.DecryptString();
          }
        }
        listBrowsers.ItemsSource = _browserApps;
        // Each main switch starts from Helper.GetIsToogledByMostApps over its category list.
        // Setting it may raise the main handlers, whose toasts depend on _pageIsLoaded.
        switchMainInstaledApp.IsToggled = Helper.GetIsToogledByMostApps(_instaledApps);
        switchMainFavorite.IsToggled =
            Helper.GetIsToogledByMostApps(_favoriteApps);
        switchMainSecurityInformation.IsToggled =
            Helper.GetIsToogledByMostApps(_securityInformationApps);
        switchMainUninstallLock.IsToggled =
            Helper.GetIsToogledByMostApps(_uninstalationLockApps);
        switchMainBrowsers.IsToggled =
            Helper.GetIsToogledByMostApps(_browserApps);
      } else {
        // Without a device there are no apps, so every category shows the same no-device text with
        // the child's decrypted name.
        lblThereIsNoFavorite.IsVisible =
            lblThereIsNoInstalleds.IsVisible =
                lblThereIsNoSecurity.IsVisible =
                    lblThereIsNoBlock.IsVisible =
                        lblThereIsNoBrowser.IsVisible = true;
        lblThereIsNoBrowser.Text =
        lblThereIsNoInstalleds.Text =
        lblThereIsNoFavorite.Text =
        lblThereIsNoSecurity.Text =
        lblThereIsNoBlock.Text = AppResources.TimeLimitNoDevice +" "+ _childModel.Name.DecryptString() + ".";
      }
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.SetBlockedApps");
    }
  }
  /// <summary>
  /// The button colour is the selection state, and CommandParameter carries the day name stored in
  /// DaysOfWeek. Deselecting is always allowed. Selecting is refused for free-plan parents once one
  /// day is chosen: with Monday already set, tapping Tuesday opens the upgrade alert instead.
  /// </summary>
  private async void btn_dayOfWeek_Clicked(object sender, EventArgs e) {
    try {
      var button = (Button)sender;
      var btnText = button.CommandParameter.ToString();
      if (button.BackgroundColor == Color.FromHex("#CC236D")) {
        button.BackgroundColor = Color.FromHex("#ABADAF");
        _timeLimit.DaysOfWeek.Remove(btnText);
        return;
      }
      if (!_parentModel.IsPremiumOrFreemium &&
          _timeLimit.DaysOfWeek.Count > 0) {
        var confirm = await DisplayAlert(
            AppResources.AlertTitleFreeVersion,
            $"{AppResources.TimeLimitAlertRestrictionIncludeOnlyOneDay} " +
                $"{AppResources.PlanRestrictionTextWouldBePremium}",
            AppResources.AlertBtnYes, AppResources.AlertBtnNo);
        if (confirm) {
          if (Device.RuntimePlatform == Device.Android)
            await Navigation.PushModalAsync(
                new ChoosePayment());
          else
            await Navigation.PushAsync(new AppPayment());
        }
      } else {
        _timeLimit.DaysOfWeek.Add(btnText);
        button.BackgroundColor = Color.FromHex("#CC236D");
      }
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btn_dayOfWeek_Clicked");
    }
  }
  /// <summary>
  /// The alert's accept button means lock everything, and cancel means choose apps. Choosing apps
  /// reloads the lock panel from _timeLimit and swaps between panel and form. Locking all only sets
  /// _isAllLocked and leaves the form in place. Each press resets _isAllLocked to the new choice.
  /// </summary>
  private async void btnConfigBlocks_Clicked(object sender, EventArgs e) {
    try {
      if (!await SessionManager.CheckNetThenShowToast()) return;
      var isLockAll = await DisplayAlert(AppResources.AlertTitleLockApps,
                                         AppResources.TimeLimitAlertLockAppsMessage,
                                         AppResources.TimeLimitAlertBtnLockAll,
                                         AppResources.TimeLimitAlertBtnLockSomeApps);
      if (!isLockAll) {
        _isAllLocked = false;
        SetBlockedApps();
        if (stackBloqueios.IsVisible) {
          btnConfigBlocks.Text = AppResources.TimeLimitConfigureLocks;
          stackBloqueios.IsVisible = false;
          stk_NLimite.IsVisible =
              stk_btnNLimite.IsVisible = true;
        } else {
          stackBloqueios.IsVisible = true;
          btnConfigBlocks.IsVisible =
              stk_NLimite.IsVisible =
                  stk_btnNLimite.IsVisible = false;
        }
        // Main-switch toasts are enabled only while the panel is shown, and only after the
        // one-second delay.
        await SetBlockIsLoaded(stackBloqueios.IsVisible);
      } else {
        _isAllLocked = true;
        _toast.longAlert(AppResources.TimeLimitToastDoneSelectingApps);
      }
      AnalyticsService.TrackEvent(PageCategory.TimeLimit,
                                  $"Configurar bloqueios {EventCategory.Clicked}");
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btnConfigBlocks_Clicked");
    }
  }
  /// <summary>
  /// Copies the form into _timeLimit, builds LockedPackages from every app currently marked
  /// IsLocked, checks the input, then saves. Loading is shown first and hidden in finally, which
  /// also runs on the early return after a failed network check.
  /// </summary>
  private async void btnSalvar_Clicked(object sender, EventArgs e) {
    try {
      Loading.IsVisible = true;
      if (!await SessionManager.CheckNetThenShowToast()) return;
      _timeLimit.ChildId = _childId;
      _timeLimit.Title = txtTitulo.Text;
      // hh\:mm gives two-digit hours and minutes, so 7 h 5 min becomes "07:05", the form
      // NewAndEdit parses back.
      _timeLimit.StartTime = startTime.Time.ToString(@"hh\:mm");
      _timeLimit.EndTime = endTime.Time.ToString(@"hh\:mm");
      _timeLimit.UsageLimit = 0;
      var listPacksToLock = new List<string>();
      // When _apps is null, as for a new limit whose lock panel was never opened, the list stays
      // empty.
      _apps?.FindAll(f => f.IsLocked)
             .ForEach(f => listPacksToLock.Add(f.PackageName));
      _timeLimit.IsAllLocked = _isAllLocked;
      _timeLimit.LockedPackages = listPacksToLock;
      // Every failed check is gathered, one line each, so a single alert lists all problems.
      var errorMessage = new StringBuilder();
      if (string.IsNullOrWhiteSpace(_timeLimit.Title))
        errorMessage.AppendLine(AppResources.TimeLimitAlertFillTitle);
      if (string.IsNullOrWhiteSpace(_timeLimit.StartTime))
        errorMessage.AppendLine(AppResources.TimeLimitAlertFillInitialTime);
      if (string.IsNullOrWhiteSpace(_timeLimit.EndTime))
        errorMessage.AppendLine(AppResources.TimeLimitAlertFillEndTime);
      // When DaysOfWeek is null the lifted comparison is false, so this check adds no line.
      if (_timeLimit.DaysOfWeek?.Count < 1)
        errorMessage.AppendLine(AppResources.TimeLimitAlertFillWeekDays);
      // Compared as TimeSpan: 00:00 to 00:00 fails, while a range crossing midnight such as 21:00
      // to 06:30 passes.
      if (startTime.Time == endTime.Time)
        errorMessage.AppendLine(AppResources.TimeLimitAlertFillInitialAndEndTimeNotBeEqual);
      // Lock-all limits need no packages; otherwise at least one app must be marked.
      if (!_isAllLocked) {
        if (_timeLimit.LockedPackages == null || _timeLimit.LockedPackages.Count < 1) {
          errorMessage.AppendLine(AppResources.TimeLimitAlertSelectaAppsToLock);
        }
      }
      var result = errorMessage.ToString();
      if (!string.IsNullOrWhiteSpace(result)) {
        await DisplayAlert(AppResources.AlertTitleErrorOops,
                           result,
                           AppResources.AlertBtnOk);
        // On invalid input the form and its buttons return and the lock panels close, so the user
        // can correct the fields.
        btnConfigBlocks.IsVisible =
            stk_NLimite.IsVisible =
                stk_btnNLimite.IsVisible = true;
        stk_Block.IsVisible =
            stackBloqueios.IsVisible = false;
        return;
      }
      // Save returns the stored id; a null or blank result means failure.
      var savedId =
          await TimeLimitBusiness.Save(_timeLimit);
      if (!string.IsNullOrWhiteSpace(savedId)) {
        // Only a new limit gets the id and is appended, creating the list if needed.
        // ShowUpdatedList then rebuilds the visible list from _timeLimitList.
        if (_isNew) {
          _timeLimit._id = savedId;
          (_timeLimitList ??= new List<TimeLimitModel>()).Add(_timeLimit);
        }
        ShowUpdatedList();
        // Back to list mode, matching the arrow state NewLimite reads.
        arrow.Source = "ic_add_white_18dp.png";
        stk_btnNLimite.IsVisible = true;
        // The success toast is skipped on iOS.
        if (Device.RuntimePlatform != Device.iOS)
          DependencyService.Get<IToastMessage>()
              .longAlert(AppResources.TimeLimitAlertTimeLimitCreated);
        // Offers the rating popup for this feature after every successful save.
        new FeatureRatingPopup()
            .CreateAndShow("TimeRoutine", _parentModel, Navigation);
        AnalyticsService.TrackEvent(PageCategory.TimeLimit,
                                    $"{EventCategory.AddedTimeLimit}" +
                                        $"/{EventCategory.Updated}");
      } else {
        await DisplayAlert(AppResources.AlertTitleErrorOops,
                           AppResources.TimeLimitAlertTimelimitCreatedError,
                           AppResources.AlertBtnOk);
      }
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btnSalvar_Clicked");
    } finally {
      Loading.IsVisible = false;
    }
  }
  /// <summary>
  /// CommandParameter carries the row's TimeLimitModel. It becomes _timeLimit itself, not a copy,
  /// before the form is filled.
  /// </summary>
  private void btnEdit_Clicked(object sender, EventArgs e) {
    try {
      var btn = (Button)sender;
      var timelimit = (TimeLimitModel)btn.CommandParameter;
      _timeLimit = timelimit;
      NewAndEdit(false);
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btnEdit_Clicked");
    }
  }
  /// <summary>
  /// Asks first, then deletes on the server by _id. Only on success is the same object removed from
  /// _timeLimitList and the list rebuilt.
  /// </summary>
  private async void btnDelete_Clicked(object sender, EventArgs e) {
    try {
      var confirm = await DisplayAlert(
                         AppResources.AlertTitleDelete,
                         AppResources.TimeLimitAlertDeleteQuestion,
                         AppResources.AlertBtnYes, AppResources.AlertBtnNo);
      if (!confirm) return;
      var btn = (Button)sender;
      var timelimit = (TimeLimitModel)btn.CommandParameter;
      if (await TimeLimitBusiness.DeleteById(timelimit._id)) {
        _timeLimitList.Remove(timelimit);
        ShowUpdatedList();
        await DisplayAlert(AppResources.AlertTitleGreat,
                           AppResources.TimeLimitAlertDelete,
                           AppResources.AlertBtnOk);
        AnalyticsService.TrackEvent(PageCategory.TimeLimit,
                                    $"{EventCategory.ExcludedTimeLimit}");
      } else
        await DisplayAlert(AppResources.AlertTitleErrorOops,
                           AppResources.TimeLimitAlertDeleteError,
                           AppResources.AlertBtnOk);
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btnDelete_Clicked");
    }
  }
  /// <summary>
  /// The five tab handlers share one pattern: show their own stack, hide the other four, paint the
  /// other buttons dark and their own purple.
  /// </summary>
  private void btn_Favorite_Clicked(object sender, EventArgs e) {
    try {
      stk_Favorite.IsVisible = true;
      stk_Block.IsVisible =
          stk_Seguranca.IsVisible =
              stk_AppsInstalados.IsVisible =
                  stk_Browsers.IsVisible = false;
      btn_AppsInstalados.BackgroundColor =
          btn_Seguranca.BackgroundColor =
              btn_Block.BackgroundColor =
                  btn_Browsers.BackgroundColor = Color.FromHex("#383737");
      btn_Favorite.BackgroundColor = Color.FromHex("#ab2bb5");
      AnalyticsService.TrackEvent(PageCategory.TimeLimit, $"{EventCategory.FavoritesAppsClicked}");
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btn_Favorite_Clicked");
    }
  }
  private void btn_AppsInstalados_Clicked(object sender, EventArgs e) {
    try {
      stk_AppsInstalados.IsVisible = true;
      stk_Favorite.IsVisible =
          stk_Block.IsVisible =
              stk_Seguranca.IsVisible =
                  stk_Browsers.IsVisible = false;
      btn_Favorite.BackgroundColor =
          btn_Seguranca.BackgroundColor =
              btn_Block.BackgroundColor =
                  btn_Browsers.BackgroundColor = Color.FromHex("#383737");
      btn_AppsInstalados.BackgroundColor = Color.FromHex("#ab2bb5");
      AnalyticsService.TrackEvent(PageCategory.TimeLimit, $"{EventCategory.InstalledAppsClicked}");
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btn_AppsInstalados_Clicked");
    }
  }
  private void btn_Seguranca_Clicked(object sender, EventArgs e) {
    try {
      stk_Seguranca.IsVisible = true;
      stk_Favorite.IsVisible =
          stk_Block.IsVisible =
              stk_AppsInstalados.IsVisible =
                  stk_Browsers.IsVisible = false;
      btn_Favorite.BackgroundColor =
          btn_AppsInstalados.BackgroundColor =
              btn_Block.BackgroundColor =
                  btn_Browsers.BackgroundColor = Color.FromHex("#383737");
      btn_Seguranca.BackgroundColor = Color.FromHex("#ab2bb5");
      AnalyticsService.TrackEvent(PageCategory.TimeLimit, $"{EventCategory.SecurityAppsClicked}");
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btn_Seguranca_Clicked");
    }
  }
  private void btn_Block_Clicked(object sender, EventArgs e) {
    try {
      stk_Block.IsVisible = true;
      stk_Favorite.IsVisible =
          stk_Seguranca.IsVisible =
              stk_AppsInstalados.IsVisible =
                  stk_Browsers.IsVisible = false;
      btn_Favorite.BackgroundColor =
          btn_AppsInstalados.BackgroundColor =
              btn_Seguranca.BackgroundColor =
                  btn_Browsers.BackgroundColor = Color.FromHex("#383737");
      btn_Block.BackgroundColor = Color.FromHex("#ab2bb5");
      AnalyticsService.TrackEvent(PageCategory.TimeLimit, $"{EventCategory.BlockAppsClicked}");
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.btn_Block_Clicked");
    }
  }
  /// <summary>
  /// Unlike the other tabs, this one also rebuilds _browserApps from _apps before showing it; with
  /// _apps null it becomes null.
  /// </summary>
  private void btn_Browsers_Clicked(object sender, EventArgs e) {
    _browserApps = _apps?.FindAll(f =>
                                     f.Category == AppCategory.Browser);
    if (_browserApps?.Count > 0) {
      foreach (AppModel t in _browserApps) {
        t.Name = t.Name.DecryptString();
      }
    }
    stk_Browsers.IsVisible = true;
    stk_Favorite.IsVisible =
        stk_Block.IsVisible =
            stk_Seguranca.IsVisible =
                stk_AppsInstalados.IsVisible = false;
    btn_Favorite.BackgroundColor =
        btn_AppsInstalados.BackgroundColor =
            btn_Seguranca.BackgroundColor =
                btn_Block.BackgroundColor = Color.FromHex("#383737");
    btn_Browsers.BackgroundColor = Color.FromHex("#ab2bb5");
    AnalyticsService.TrackEvent(PageCategory.TimeLimit, $"Navegadores {EventCategory.Clicked}");
  }
  /// <summary>
  /// Returns to the root page, dropping this page and everything above it.
  /// </summary>
  private async void ToolbarItemHome_Clicked(object sender, EventArgs e) {
    await Navigation.PopToRootAsync();
  }
  /// <summary>
  /// Opens the tutorial on top of this page; the page and its state remain below it.
  /// </summary>
  private async void ToolbarItemLimiteTempoTutorial_Clicked(object sender, EventArgs e) {
    await Navigation.PushAsync(new LimiteTempoTutorial());
  }
  /// <summary>
  /// Handler for a row switch in the favourites list. Helper.GetIsMainToogledByMostApps gives the
  /// state the main switch should have, or null for none. When that differs from the main switch,
  /// _favoriteIsToggling is set before the main switch changes, so its handler does not push that
  /// state back onto every favourite app.
  /// </summary>
  private void Switch_Toggled_ChildFavorite(object sender, ToggledEventArgs e) {
    try {
      var favoriteToggled =
          Helper.GetIsMainToogledByMostApps(_favoriteApps);
      if (favoriteToggled == null ||
          switchMainFavorite.IsToggled == favoriteToggled) return;
      var isTogged = favoriteToggled ?? false;
      if ((!switchMainFavorite.IsToggled || isTogged) &&
          (switchMainFavorite.IsToggled || !isTogged)) return;
      _favoriteIsToggling = true;
      switchMainFavorite.IsToggled = isTogged;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_ChildFavorite");
    }
  }
  /// <summary>
  /// Same pattern as the favourites row handler, for installed apps and switchMainInstaledApp.
  /// </summary>
  private void Switch_Toggled_ChildInstalled(object sender, ToggledEventArgs e) {
    try {
      var installedToggled =
          Helper.GetIsMainToogledByMostApps(_instaledApps);
      if (installedToggled == null ||
          switchMainInstaledApp.IsToggled == installedToggled) return;
      var isTogged = installedToggled ?? false;
      if ((!switchMainInstaledApp.IsToggled || isTogged) &&
          (switchMainInstaledApp.IsToggled || !isTogged)) return;
      _installedIsToggling = true;
      switchMainInstaledApp.IsToggled = isTogged;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_ChildInstalled");
    }
  }
  /// <summary>
  /// Same pattern as the favourites row handler, for security-information apps.
  /// </summary>
  private void Switch_Toggled_ChildSecurityInformation(object sender, ToggledEventArgs e) {
    try {
      var securityToggled =
          Helper.GetIsMainToogledByMostApps(_securityInformationApps);
      if (securityToggled == null ||
          switchMainSecurityInformation.IsToggled == securityToggled) return;
      var isTogged = securityToggled ?? false;
      if ((!switchMainSecurityInformation.IsToggled || isTogged) &&
          (switchMainSecurityInformation.IsToggled || !isTogged)) return;
      _securityIsToggling = true;
      switchMainSecurityInformation.IsToggled = isTogged;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex,
                                     "LimiteTempo.Switch_Toggled_ChildSecurityInformation");
    }
  }
  /// <summary>
  /// Same pattern as the favourites row handler, for uninstall-lock apps.
  /// </summary>
  private void Switch_Toggled_ChildUninstallLock(object sender, ToggledEventArgs e) {
    try {
      var uninstalledToggled =
          Helper.GetIsMainToogledByMostApps(_uninstalationLockApps);
      if (uninstalledToggled == null ||
          switchMainUninstallLock.IsToggled == uninstalledToggled) return;
      var isTogged = uninstalledToggled ?? false;
      if ((!switchMainUninstallLock.IsToggled || isTogged) &&
          (switchMainUninstallLock.IsToggled || !isTogged)) return;
      _uninstallIsToggling = true;
      switchMainUninstallLock.IsToggled = isTogged;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_ChildUninstallLock");
    }
  }
  /// <summary>
  /// Same pattern as the favourites row handler, for browser apps.
  /// </summary>
  private void Switch_Toggled_ChildBrowsers(object sender, ToggledEventArgs e) {
    try {
      var blockedBrowsers = Helper.GetIsMainToogledByMostApps(_browserApps);
      if (blockedBrowsers == null ||
          switchMainBrowsers.IsToggled == blockedBrowsers) return;
      var isTogged = blockedBrowsers ?? false;
      if ((!switchMainBrowsers.IsToggled || isTogged) &&
          (switchMainBrowsers.IsToggled || !isTogged)) return;
      _browserIsToggling = true;
      switchMainBrowsers.IsToggled = isTogged;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_ChildBrowsers");
    }
  }
  /// <summary>
  /// Main favourites switch. If a row handler set _favoriteIsToggling, the event only clears the
  /// flag. Otherwise every favourite app is locked or unlocked to match, a save reminder is shown
  /// once _pageIsLoaded is true, and the list is rebound through a dummy source so rows show the
  /// new states.
  /// </summary>
  private void Switch_Toggled_MainFavorite(object sender, ToggledEventArgs e) {
    try {
      if (e == null || switchMainFavorite == null ||
          _favoriteApps == null || listFavorite == null) return;
      if (_favoriteIsToggling) {
        _favoriteIsToggling = false;
        // Assigning the value the switch already holds raises no further Toggled event, so this
        // does not loop.
        switchMainFavorite.IsToggled = e.Value;
        return;
      }
      if (_pageIsLoaded)
        _toast?.shortAlert(
            (switchMainFavorite.IsToggled ? AppResources.ToastBlocked : AppResources.ToastUnlocked) +
            ". " + AppResources.ToastClickToSave);
      _favoriteApps?.ForEach(f => { f.IsLocked = e.Value; });
      listFavorite.ItemsSource = "";
      listFavorite.ItemsSource = _favoriteApps;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_MainFavorite");
    }
  }
  /// <summary>
  /// Same flow as the favourites main handler, for installed apps; it needs _instaledApps, which
  /// SetBlockedApps fills when the child has devices.
  /// </summary>
  private void Switch_Toggled_MainInstalled(object sender, ToggledEventArgs e) {
    try {
      if (_installedIsToggling) {
        _installedIsToggling = false;
        switchMainInstaledApp.IsToggled = e.Value;
        return;
      }
      if (_pageIsLoaded)
        _toast.shortAlert((switchMainInstaledApp.IsToggled ? AppResources.ToastBlocked : AppResources.ToastUnlocked) +
                          ". " + AppResources.ToastClickToSave);
      _instaledApps.ForEach(f => { f.IsLocked = e.Value; });
      listInstalled.ItemsSource = "";
      listInstalled.ItemsSource = _instaledApps;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_MainInstalled");
    }
  }
  /// <summary>
  /// Same flow as the favourites main handler, for security-information apps.
  /// </summary>
  private void Switch_Toggled_MainSecurityInformation(object sender, ToggledEventArgs e) {
    try {
      if (_securityIsToggling) {
        _securityIsToggling = false;
        switchMainSecurityInformation.IsToggled = e.Value;
        return;
      }
      if (_pageIsLoaded)
        _toast.shortAlert((switchMainSecurityInformation.IsToggled ? AppResources.ToastBlocked : AppResources.ToastUnlocked) +
                          ". " + AppResources.ToastClickToSave);
      _securityInformationApps.ForEach(f => { f.IsLocked = e.Value; });
      listSecurityInformation.ItemsSource = "";
      listSecurityInformation.ItemsSource = _securityInformationApps;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_MainSecurityInformation");
    }
  }
  /// <summary>
  /// Same flow as the favourites main handler, for uninstall-lock apps.
  /// </summary>
  private void Switch_Toggled_MainUninstallLock(object sender, ToggledEventArgs e) {
    try {
      if (_uninstallIsToggling) {
        _uninstallIsToggling = false;
        switchMainUninstallLock.IsToggled = e.Value;
        return;
      }
      if (_pageIsLoaded)
        _toast.shortAlert((switchMainUninstallLock.IsToggled ? AppResources.ToastBlocked : AppResources.ToastUnlocked) +
                          ". " + AppResources.ToastClickToSave);
      _uninstalationLockApps.ForEach(f => { f.IsLocked = e.Value; });
      listUninstallLock.ItemsSource = "";
      listUninstallLock.ItemsSource = _uninstalationLockApps;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_MainUninstallLock");
    }
  }
  /// <summary>
  /// Same flow as the favourites main handler, for browser apps; it uses whichever _browserApps
  /// list was built last, by SetBlockedApps or the browsers tab.
  /// </summary>
  private void Switch_Toggled_MainBrowsers(object sender, ToggledEventArgs e) {
    try {
      if (_browserIsToggling) {
        _browserIsToggling = false;
        switchMainBrowsers.IsToggled = e.Value;
        return;
      }
      if (_pageIsLoaded)
        _toast.shortAlert((switchMainBrowsers.IsToggled ? AppResources.ToastBlocked : AppResources.ToastUnlocked) +
                          ". " + AppResources.ToastClickToSave);
      _browserApps.ForEach(f => { f.IsLocked = e.Value; });
      listBrowsers.ItemsSource = "";
      listBrowsers.ItemsSource = _browserApps;
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.Switch_Toggled_MainBrowsers");
    }
  }
  /// <summary>
  /// Defers to the default back handling. If that throws, the error is logged and false is
  /// returned, which reports the press as not handled.
  /// </summary>
  protected override bool OnBackButtonPressed() {
    try {
      return base.OnBackButtonPressed();
    } catch (Exception ex) {
      SessionManager.CheckNetThenLog(ex, "LimiteTempo.OnBackButtonPressed");
      return false;
    }
  }
}
}
