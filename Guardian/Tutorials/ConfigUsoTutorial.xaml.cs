using Xamarin.Forms;

namespace Guardian.Tutorials
{
    public partial class ConfigUsoTutorial : ContentPage
    {
        public ConfigUsoTutorial()
        {
            InitializeComponent();
        }
    }
}
