using Guardian.Shared.Interfaces;

namespace Guardian.Droid
{
    public class PlatformMethods:IGetPhoneNumber
	{
		private readonly MainActivity _activity = (MainActivity)Xamarin.Forms.Forms.Context;
		public string GetPhoneNumber()
		{
			return _activity.GetPhoneNumber();
		}
    }
}
