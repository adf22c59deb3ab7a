using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using MonkeyCache.FileStore;
using Xamarin.Forms;

namespace Guardian.Shared
{
    // The parent's session on the phone, kept in the MonkeyCache barrel
    public class SessionManager
    {
        public static string URL => "https://www.subscriptions-portal.example/";

        static readonly TimeSpan SessionLife = TimeSpan.FromDays(365);

        public static T Get<T>(SessionKey key) => Barrel.Current.Get<T>("Session-" + key);

        public static void Set(SessionKey key, object value)
        {
            if (value == null)
                Barrel.Current.Empty("Session-" + key);
            else
                Barrel.Current.Add("Session-" + key, value, SessionLife);
        }

        public static void Set(SessionKey key, string value) => Set(key, (object)value);

        public static ParentModel GetParentFromSession() => Get<ParentModel>(SessionKey.Parent);

        public static void UpdateParentInSession(ParentModel parent, bool newSession = false)
        {
            Set(SessionKey.Parent, parent);
            if (newSession)
                Set(SessionKey.LastCheckApp, DateTime.Now);
        }

        // The parent kept on the phone, without asking the API
        public static Task<ParentModel> GetLocalParentModel() => Task.FromResult(GetParentFromSession());

        public static void CleanSession() => Set(SessionKey.Parent, null);

        // The child as the API has it now, else as the session last saw it
        public static async Task<ChildModel> GetChildFromSession(string childId)
        {
            var child = await ChildBusiness.GetById(childId);
            if (child == null)
                return GetParentFromSession()?.Childs.FirstOrDefault(c => c._id == childId);

            UpdateChildInSession(child);
            return child;
        }

        public static void UpdateChildInSession(ChildModel child)
        {
            var parent = GetParentFromSession();
            if (parent == null || child == null)
                return;

            var index = parent.Childs.FindIndex(c => c._id == child._id);
            if (index < 0)
                parent.Childs.Add(child);
            else
                parent.Childs[index] = child;
            UpdateParentInSession(parent);
        }

        // Reloads the parent from the API, sending this phone's details, and logs the session
        public static ParentModel GetParentFromDbUpdateAndLogSession()
        {
            var parent = GetParentFromSession();
            if (string.IsNullOrWhiteSpace(parent?._id))
                return parent;

            var updated = AsyncHelpers.RunSync(() => ParentBusiness.UpdateAndGetParentById(new ParentFilterModel
            {
                _id = parent._id,
                NotificationToken = Get<string>(SessionKey.FirebaseDeviceId),
                Platform = Device.RuntimePlatform,
                AppVersion = GetAppVersion(),
                DeviceDetail = GetDeviceDetail().EncryptString(),
                Language = "pt-BR"
            }));
            if (string.IsNullOrWhiteSpace(updated?.Email))
                return parent;

            AsyncHelpers.RunSync(async () =>
            {
                await SessionLogBusiness.Save(new SessionLogModel { ParentId = updated._id, Event = "Session", Platform = Device.RuntimePlatform, InsertDate = DateTime.Now });
                return true;
            });
            UpdateParentInSession(updated, true);
            return updated;
        }

        // Finds the parent of a Facebook, Google or Apple account by e-mail, or signs it up, and logs the access
        public static async Task<ParentModel> ValidateSocialLoginAndLogAccess(ParentModel social)
        {
            var parent = await ParentBusiness.GetByEmail(social.Email);
            if (string.IsNullOrWhiteSpace(parent?._id))
            {
                parent = social;
                parent.Platform = Device.RuntimePlatform;
                parent.Origin = Origin.AlvaRo;
                parent.InsertDate = DateTime.Now;
            }
            else if (parent.FacebookId == social.FacebookId)
                return await ParentBusiness.GetByIdNoCache(parent._id, Device.RuntimePlatform, true);

            parent.FacebookId = social.FacebookId;
            var id = await ParentBusiness.Save(parent);
            return string.IsNullOrWhiteSpace(id) ? null : await ParentBusiness.GetByIdNoCache(id, Device.RuntimePlatform, true);
        }

        // A plan control (PlanControlType) kept in the session: true, and the event recorded, while fewer than
        // limitPerDay of its events happened today; so a warning limited to once a day shows on the first call only
        public static bool SaveAndGetControl(string controlType, int limitPerDay)
        {
            var controls = Get<List<PlanControl>>(SessionKey.PlanControls) ?? new List<PlanControl>();
            controls.RemoveAll(c => c.ControlDate.Date != DateTime.Today);
            if (controls.Count(c => c.Type == controlType) >= limitPerDay)
                return false;

            controls.Add(new PlanControl { Type = controlType, ControlDate = DateTime.Now });
            Set(SessionKey.PlanControls, controls);
            return true;
        }

        public static bool CheckPermissions()
        {
            var permissions = DependencyService.Get<ICheckPermissions>();
            return new[] { PermissionType.Location, PermissionType.Camera, PermissionType.Storage }.All(permissions.PermissionGranted);
        }

        // False, with a toast, when the API can't be reached; then the NoNetConnection page if asked
        public static async Task<bool> CheckNetThenShowToast(bool showNoNetPage = false)
        {
            if (await DeviceLogBusiness.CheckNet())
                return true;

            DependencyService.Get<IToastMessage>().longAlert(AppResources.ToastNoNetConnection);
            if (showNoNetPage)
                Application.Current.MainPage = new NoNetConnection();
            return false;
        }

        // Sends the error to the device log of the API when it can be reached; else the NoNetConnection page if asked
        public static async void CheckNetThenLog(Exception ex, string where, bool showNoNetPage = false)
        {
            if (await CheckNetThenShowToast(showNoNetPage))
                await DeviceLogBusiness.Save(new DeviceLogModel
                {
                    Error = ex.Message,
                    ErrorType = ex.GetType().Name,
                    Key = DeviceLogType.Parent,
                    AppVersion = GetAppVersion(),
                    Diagnostic = where + "\n" + ex,
                    InsertDate = DateTime.Now
                });
        }

        public static string GetAppVersion() => DependencyService.Get<IAppVersion>().GetVersion();

        public static string GetDeviceDetail() => $"{Device.RuntimePlatform} {Device.Idiom}";

        public static string GetPlatformPaymentType() => Device.RuntimePlatform == Device.iOS ? PaymentType.Apple : PaymentType.Google;

        public static string GetPlatformPaymentOrigin() => Device.RuntimePlatform.ToLower();
    }

    public static class ExceptionExtensions
    {
        public static void CheckNetThenLog(this Exception ex, string where, bool showNoNetPage = false) =>
            SessionManager.CheckNetThenLog(ex, where, showNoNetPage);
    }
}
