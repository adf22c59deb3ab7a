using Xamarin.Forms;

namespace Guardian.Tutorials
{
    public partial class LimiteTempoTutorial : ContentPage
    {
        public LimiteTempoTutorial()
        {
            InitializeComponent();
        }
    }
}
