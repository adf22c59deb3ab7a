using Xamarin.Forms;

namespace Guardian.Tutorials
{
    // How the alerts work (AlertHub's toolbar "Tutorial")
    public partial class AlertHubTutorial : ContentPage
    {
        public AlertHubTutorial()
        {
            InitializeComponent();
        }
    }
}
