using Guardian.Shared;

using Android.App;

using Firebase.Iid;

namespace Guardian.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class AppFirebaseIdService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            SessionManager.Set(SessionKey.FirebaseDeviceId, FirebaseInstanceId.Instance.Token);
        }
    }
}
