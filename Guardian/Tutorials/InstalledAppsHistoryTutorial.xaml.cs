using Xamarin.Forms;

namespace Guardian.Tutorials
{
    // How the installed-apps history works (InstalledAppsHistory's tutorial)
    public partial class InstalledAppsHistoryTutorial : ContentPage
    {
        public InstalledAppsHistoryTutorial()
        {
            InitializeComponent();
        }
    }
}
