/*
 * Shows an emergency unlock code with a progress bar that drains over 300 one-second ticks. The
 * constructor sets the first code and starts a timer. Each tick posts PerformServiceLoop to the
 * main thread, which lowers the shared countdown and, once it has reached zero, fetches a new code
 * and refills the countdown. OnDisappearing stops the timer through _continueServiceLoop, and
 * OnAppearing starts a fresh one.
 */
using System;
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.Resources;
using Guardian.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian
{
    public partial class EmergencyUnlock : ContentPage
    {
        private readonly Helper _helper = new Helper();

        private bool _continueServiceLoop = true;
        /// <summary>
        /// Generation counter. Each StartServiceLoop takes the next value, and a timer whose
        /// captured value no longer matches stops itself, so a quick disappear and reappear within
        /// one tick never leaves two timers counting down.
        /// </summary>
        private int _serviceLoop;
        private static double _maxSeconds = 0;
        private static double _currentSeconds = 0;

        public EmergencyUnlock()
        {
            InitializeComponent();

            _maxSeconds = 300;
            _currentSeconds = _maxSeconds;

            lProgress.Progress = 100;
            LblPwd.Text = _helper.GenerateEmergencyKeyFiveMinutes();

            lblUnlockTokenTime.Text = $"{AppResources.EmergencyUnlockValidFor} {5} {AppResources.AppUsageMinutes}.";

            StartServiceLoop();
        }
        
        private void StartServiceLoop()
        {
            _continueServiceLoop = true;
            var serviceLoop = ++_serviceLoop;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (serviceLoop != _serviceLoop)
                    return false; // a newer loop counts down
                Device.BeginInvokeOnMainThread(PerformServiceLoop);
                return _continueServiceLoop; // True = Repeat again, False = Stop the timer
            });
        }

        private void PerformServiceLoop()
        {
            try
            {
                if (!_continueServiceLoop)
                    return ;

                // Zero is handled one tick after the bar shows 0. With 300 seconds, 300 ticks take
                // the count from 300 to 0, and the next tick fetches a new code, resets to 300 and
                // decrements to 299, so the bar reads about 99.67.
                if (_currentSeconds == 0)
                {
                    lProgress.Progress = 100;
                    LblPwd.Text = _helper.GenerateEmergencyKey();

                    _currentSeconds = _maxSeconds;
                 }
                 
                _currentSeconds = _currentSeconds - 1;

                lProgress.Progress = (_currentSeconds / _maxSeconds) * 100;
             }
            catch (Exception )
            {
                // ignored
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The constructor already started a loop, so only a return after OnDisappearing, when
            // the flag is false, starts another.
            if (!_continueServiceLoop)
                StartServiceLoop();
        }

        protected override void OnDisappearing()
        {
            _continueServiceLoop = false;
            base.OnDisappearing();
        }

        private async void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        private async void ToolbarItemEmergencyUnlockTutorial_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Tutorials.EmergencyUnlokTutorial());
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception exception)
            {
                SessionManager.CheckNetThenLog(exception, $"{nameof(EmergencyUnlock)}.{nameof(OnBackButtonPressed)}", true);
                return false;
            }
        }
    }
}
