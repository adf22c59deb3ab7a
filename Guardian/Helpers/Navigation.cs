/*
 * Picks and installs the application's root page from the parent record held in the session. The
 * two shortcut methods call RedirectToStartPage with preset flags. That method saves a supplied
 * parent to the session, reloads one from the database when renew is set, or otherwise reads the
 * session. It then runs an ordered chain of checks in which the first match sets
 * Application.Current.MainPage. Exceptions are logged, and the current page is kept.
 */
using Guardian.PCL.Models;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian.Helpers
{
    public class Navigation
    {
        /// <summary>
        /// Reloads the parent from the database, keeps the permission check and passes the YouTube
        /// flag on to AppPayment.
        /// </summary>
        public void RedirectToStartPageUpdatingSession(bool goGoToYouTube = false)
        {
            RedirectToStartPage(null, true, true, goGoToYouTube);
        }

        /// <summary>
        /// Reloads from the database but skips the permission check, so FirstInstall cannot be
        /// chosen.
        /// </summary>
        public void RedirectToStartPageNoCheckPermissions()
        {
            RedirectToStartPage(null, true, false);
        }

        public void RedirectToStartPage(ParentModel parentModel = null, bool renew = false, bool checkPermissions = true, bool goGoToYouTube = false, bool forceReset = false)
        {
            try
            {
                if (parentModel != null)
                    SessionManager.UpdateParentInSession(parentModel, true);
                else if (renew)
                    parentModel = SessionManager.GetParentFromDbUpdateAndLogSession();
                else
                    parentModel = SessionManager.GetParentFromSession();

                // ScreenParent appears only while GoneToParentApp is unset. After that, a null
                // parent falls through and parentModel?.Email is null, so it lands on Login.
                if (parentModel == null || parentModel?.Childs?.Count < 1)
                {
                    if (!SessionManager.Get<bool>(SessionKey.GoneToParentApp))
                    {
                        Application.Current.MainPage = new NavigationPage(new ScreenParent());
                        // The flag is set after the page is assigned, so the ScreenParent redirect
                        // happens at most once per session value.
                        SessionManager.Set(SessionKey.GoneToParentApp, true);
                        return;
                    }
                }

                // Order matters because each branch below is reached only when every earlier test
                // failed. The null-conditional short-circuit here protects the later dereferences.
                if (string.IsNullOrWhiteSpace(parentModel?.Email) || parentModel.RedirectToLogin)
                {
                    Application.Current.MainPage = new NavigationPage(new Login())
                    {
                        BarTextColor = Color.White
                    };
                }
                else if (parentModel.RedirectToAccount)
                {
                    Application.Current.MainPage = new NavigationPage(new NovaConta(parentModel))
                    {
                        BarTextColor = Color.White
                    };
                }
                else if (checkPermissions && !SessionManager.CheckPermissions())
                {
                    Application.Current.MainPage = new NavigationPage(new FirstInstall())
                    {
                        BarTextColor = Color.White
                    };
                }
                else if (parentModel.Platform == PCL.Enums.Platform.Site)
                {
                    // A parent whose platform is Site gets the same NovaConta page as
                    // RedirectToAccount.
                    Application.Current.MainPage = new NavigationPage(new NovaConta(parentModel))
                    {
                        BarTextColor = Color.White
                    };
                }
                else if (parentModel.IsPremium || Device.RuntimePlatform != "iOS")
                {
                    // Premium parents and all non-iOS devices reach this branch. MustChangePwd
                    // swaps the home page for NovaSenha.
                    Application.Current.MainPage = new NavigationPage((!parentModel.MustChangePwd) ? new NewHome() : new NovaSenha())
                    {
                        BarTextColor = Color.White
                    };
                }
                else
                {
                    // Only non-premium parents on iOS reach the payment page.
                    Application.Current.MainPage = new NavigationPage(new AppPayment()
                    {
                        GoToYouTube = goGoToYouTube
                    })
                    {
                        BarTextColor = Color.White
                    };
                }
            }
            catch (System.Exception ex)
            {
                // The third argument true is passed only on this path in the shown code.
                SessionManager.CheckNetThenLog(ex, $"SessionManager.RedirectToStartPage", true);
            }
        }
    }
}
