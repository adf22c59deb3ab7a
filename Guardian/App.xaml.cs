using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Xamarin.Forms;

namespace Guardian
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            if (AsyncHelpers.RunSync(DeviceLogBusiness.CheckNet))
                new Navigation().RedirectToStartPageUpdatingSession();
            else
                MainPage = new NoNetConnection();
        }
    }
}
