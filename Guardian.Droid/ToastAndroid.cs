using Android.App;
using Android.Widget;

using Guardian.Shared;

namespace Guardian.Droid
{
    public class ToastAndroid : IToastMessage
    {
        public void longAlert(string message)
        {
            var styledToast = Toast.MakeText(Application.Context, message, ToastLength.Long);
            styledToast.SetGravity(Android.Views.GravityFlags.Center, 10, 10);
            styledToast.Show();
        }

        public void shortAlert(string message)
        {
            var styledToast = Toast.MakeText(Application.Context, message, ToastLength.Short);
            styledToast.SetGravity(Android.Views.GravityFlags.Center, 10, 10);
            styledToast.Show();
        }
    }
}
