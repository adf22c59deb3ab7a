/*
 * Shows one tutorial section at a time: each button's CommandParameter picks which stack is
 * visible, and any value other than 1 to 3 brings back the main stack.
 */
using System;
using System.Collections.Generic;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian.Tutorials
{
    public partial class ScreenTimeTutorial : ContentPage
    {
        public ScreenTimeTutorial ()
		{
            // If the XAML fails to load, the page is still built and the error text is shown in an
            // alert.
            try
            {
                InitializeComponent ();
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro", ex.Message + " Stack trace: " + ex.StackTrace, "OK");
            }
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            Button bt = (Button)sender;
            // A null CommandParameter converts to 0, which shows the main stack. A non-numeric
            // string throws instead.
            ManageLayout(Convert.ToInt32(bt.CommandParameter));
        }

        private void ManageLayout(int stk){
            // All four stacks are hidden first, so exactly one is visible after the switch.
            StkMain.IsVisible = StkHowWorks.IsVisible = StkHowToSet.IsVisible = StkHowToUnset.IsVisible = false;
            switch(stk){
                case 1:
                    StkHowWorks.IsVisible = true;
                    break;
                case 2:
                    StkHowToSet.IsVisible = true;
                    break;
                case 3:
                    StkHowToUnset.IsVisible = true;
                    break;
                default:
                   StkMain.IsVisible = true;
                    break;
            }
        }
        }
    }
