using Xamarin.Forms;

namespace Guardian.Tutorials
{
    public partial class EmergencyUnlokTutorial : ContentPage
    {
        public EmergencyUnlokTutorial()
        {
            InitializeComponent();
        }
    }
}
