/*
 * Runs a step-by-step onboarding tutorial page in which each button reveals the next panel, grows
 * a progress bar with an animation and fades in that step's image, and the final button leaves the
 * tutorial. Every step change goes through ManageLayout, which first hides all eleven step panels
 * and then, matched by a step string, shows one, so the handlers and LoadPage only choose which
 * string to pass. The child identifier given to the constructor is the only state the exit depends
 * on: an empty value returns to the previous page, and any other value replaces the tutorial with
 * LimiteTempo for that child. Failures in loading, layout and back handling are passed to
 * SessionManager.CheckNetThenLog with a label naming where they happened.
 */
using System;
using System.Threading.Tasks;
using Guardian.PCL.Enums;
using Guardian.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LimiteOnboarding : ContentPage
    {
        /// <summary>
        /// Passed on to LimiteTempo when the tutorial finishes; an empty value, which is the
        /// constructor default, means there is no child to continue with, so the finish button pops
        /// back instead.
        /// </summary>
        private readonly string _childID;
        /// <summary>
        /// Never assigned in this class, so LoadPage reads its default, the OnboardTutorial value
        /// zero; which step that selects depends on the enum's numbering.
        /// </summary>
        private OnboardTutorial _step;

        public LimiteOnboarding(string childID = "")
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            _childID = childID;

            // Each button is wired to the handler that opens the following step, with
            // btnOnboardTen leading to the final panel and btnOnboardNext leaving the page.
            btnOnboardOne.Clicked += BtnOnboardOne_Clicked;
            btnOnboardTwo.Clicked += BtnOnboardTwo_Clicked;
            btnOnboardThree.Clicked += BtnOnboardThree_Clicked;
            btnOnboardFour.Clicked += BtnOnboardFour_Clicked;
            btnOnboardFive.Clicked += BtnOnboardFive_Clicked;
            btnOnboardSix.Clicked += BtnOnboardSix_Clicked;
            btnOnboardSeven.Clicked += BtnOnboardSeven_Clicked;
            btnOnboardEight.Clicked += BtnOnboardEight_Clicked;
            btnOnboardNine.Clicked += BtnOnboardNine_Clicked;
            btnOnboardTen.Clicked += BtnOnboardTen_Clicked;
            btnOnboardNext.Clicked += BtnOnboardNext_Clicked;

            // LoadPage is async void and is not awaited, so the constructor returns while the
            // first panel's animation and fade may still be running.
            LoadPage();
        }

        /// <summary>
        /// Each numbered button advances one step: button N asks ManageLayout for step N+1, which
        /// shows panel stepN, because panel names run one behind the step strings (for example,
        /// OnboardTwo shows stepOne).
        /// </summary>
        private async void BtnOnboardOne_Clicked(object sender, EventArgs e)
        {
            await ManageLayout("OnboardTwo");
        }

        private async void BtnOnboardTwo_Clicked(object sender, EventArgs e)
        {
            await ManageLayout("OnboardThree");
        }

        private async void BtnOnboardThree_Clicked(object sender, EventArgs e)
        {
            await ManageLayout("OnboardFour");
        }

        private async void BtnOnboardFour_Clicked(object sender, EventArgs e)
        {
            await ManageLayout("OnboardFive");
        }

        private async void BtnOnboardFive_Clicked(object sender, EventArgs e)
        {
            await ManageLayout("OnboardSix");
        }

        private async void BtnOnboardSix_Clicked(object sender, EventArgs e)
        {
            await ManageLayout("OnboardSeven");
        }

        private async void BtnOnboardSeven_Clicked(object sender, EventArgs e)
        {
            // The string is spelled OnboardEigth to match the case label in ManageLayout; a
            // differently spelled value would match no case and leave every panel hidden.
            await ManageLayout("OnboardEigth");
        }

        private async void BtnOnboardEight_Clicked(object sender, EventArgs e)
        {
            await ManageLayout("OnboardNine");
        }

        private async void BtnOnboardNine_Clicked(object sender, EventArgs e)
        {
            await ManageLayout("OnboardTen");
        }

        private async void BtnOnboardTen_Clicked(object sender, EventArgs e)
        {
            // Ten leads to OnboardNext, the last panel, whose button is handled by
            // BtnOnboardNext_Clicked rather than by another layout change.
            await ManageLayout("OnboardNext");
        }

        private async void BtnOnboardNext_Clicked(object sender, EventArgs e)
        {
            // Without a child there is nowhere to continue, so the tutorial simply pops back to
            // whatever page pushed it.
            if (string.IsNullOrEmpty(_childID))
            {
                await Navigation.PopAsync();
            }
            else
            {
                // LimiteTempo is pushed first and the tutorial is removed afterwards, so a page
                // stays on screen throughout, and pressing back from LimiteTempo returns to the
                // page beneath the tutorial.
                await Navigation.PushAsync(new LimiteTempo(_childID));

                Navigation.RemovePage(this);
            }
        }

        //LoadPage()
        private async void LoadPage()
        {
            // Any exception is logged rather than thrown, which matters because this async void
            // method is started from the constructor, where nothing awaits it.
            try
            {
                // Maps the enum to the matching step string; a value with no case never calls
                // ManageLayout, so the panels keep the visibility they were given in XAML.
                switch (_step)
                {
                    case OnboardTutorial.One:
                        await ManageLayout("OnboardOne");
                        break;
                    case OnboardTutorial.Two:
                        await ManageLayout("OnboardTwo");
                        break;
                    case OnboardTutorial.Three:
                        await ManageLayout("OnboardThree");
                        break;
                    case OnboardTutorial.Four:
                        await ManageLayout("OnboardFour");
                        break;
                    case OnboardTutorial.Five:
                        await ManageLayout("OnboardFive");
                        break;
                    case OnboardTutorial.Six:
                        await ManageLayout("OnboardSix");
                        break;
                    case OnboardTutorial.Seven:
                        await ManageLayout("OnboardSeven");
                        break;
                    case OnboardTutorial.Eigth:
                        await ManageLayout("OnboardEigth");
                        break;
                    case OnboardTutorial.Nine:
                        await ManageLayout("OnboardNine");
                        break;
                    case OnboardTutorial.Ten:
                        await ManageLayout("OnboardTen");
                        break;
                    case OnboardTutorial.Next:
                        await ManageLayout("OnboardNext");
                        break;
                }
            }
            catch (Exception exc)
            {
                // The label names InstallationProcess.LoadPage, so failures from this page are
                // logged under that name.
                SessionManager.CheckNetThenLog(exc, "InstallationProcess.LoadPage", true);
            }
        }

        //ManageLayout
        //Managing the layout
        private async Task ManageLayout(string step)
        {
            try
            {
                // The chained assignment hides all eleven panels first, so each case only has to
                // turn on its own panel; any step string not matched below leaves the page with no
                // panel visible.
                stepTen.IsVisible = stepNine.IsVisible = stepEigth.IsVisible = stepSeven.IsVisible = stepSix.IsVisible =
                    stepFive.IsVisible = stepFour.IsVisible = stepThree.IsVisible = stepTwo.IsVisible =
                        stepOne.IsVisible = stepZero.IsVisible = false;

                switch (step)
                {
                    case "OnboardOne":
                        stepOne.IsVisible = false;
                        stepZero.IsVisible = true;

                        // On both phone and tablet the bar starts at width 0; it grows to 30 on a
                        // phone or 60 on a tablet, with a frame every 16 ms over 800 ms, about 50
                        // frames.
                        new Animation(v => progress01.WidthRequest = v, Device.Idiom != TargetIdiom.Tablet ? 0 : 0,
                                Device.Idiom != TargetIdiom.Tablet ? 30 : 60).
                            Commit(this, "step01", 16, 800, Easing.CubicIn);
                        break;
                    case "OnboardTwo":
                        stepOne.IsVisible = true;
                        stepZero.IsVisible = false;

                        // Opacity is reset to 0 before FadeTo, so the image fades in from
                        // invisible even when this step is shown again.
                        imgsleep.Opacity = 0;

                        // On a phone each segment starts where the previous one stopped:
                        // progress02 grows from 30 to 60, progress03 from 60 to 90, progress04
                        // from 90 to 120, in steps of 30.
                        new Animation(v => progress02.WidthRequest = v, Device.Idiom != TargetIdiom.Tablet ? 30 : 90,
                                Device.Idiom != TargetIdiom.Tablet ? 60 : 120).
                            Commit(this, "step02", 16, 800, Easing.CubicIn);

                        // The bar animation is committed without awaiting, while the fade is
                        // awaited, so ManageLayout completes after the 300 ms fade even though
                        // this step's 800 ms bar animation is still running.
                        await imgsleep.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardThree":
                        stepOne.IsVisible = false;
                        stepTwo.IsVisible = true;

                        imgschool.Opacity = 0;

                        new Animation(v => progress03.WidthRequest = v, Device.Idiom != TargetIdiom.Tablet ? 60 : 120,
                                Device.Idiom != TargetIdiom.Tablet ? 90 : 150).
                            Commit(this, "step03", 16, 800, Easing.CubicIn);

                        await imgschool.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardFour":
                        stepTwo.IsVisible = false;
                        stepThree.IsVisible = true;

                        imghomework.Opacity = 0;

                        // From this step on, bar animations last 300 ms, the same as the image
                        // fade, instead of 800 ms.
                        new Animation(v => progress04.WidthRequest = v, Device.Idiom != TargetIdiom.Tablet ? 90 : 150,
                                Device.Idiom != TargetIdiom.Tablet ? 120 : 180).
                            Commit(this, "step04", 16, 300, Easing.CubicIn);

                        await imghomework.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardFive":
                        stepThree.IsVisible = false;
                        stepFour.IsVisible = true;

                        imgdivertscreens.Opacity = 0;

                        new Animation(v => progress05.WidthRequest = v, Device.Idiom != TargetIdiom.Tablet ? 120 : 180,
                                Device.Idiom != TargetIdiom.Tablet ? 150 : 210).
                            Commit(this, "step05", 16, 300, Easing.CubicIn);

                        await imgdivertscreens.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardSix":
                        stepFour.IsVisible = false;
                        stepFive.IsVisible = true;

                        imgactiveroutine.Opacity = 0;

                        new Animation(v => progress06.WidthRequest = v,
                                Device.Idiom != TargetIdiom.Tablet ? 150 : 210,
                                Device.Idiom != TargetIdiom.Tablet ? 180 : 240).
                            Commit(this, "step06", 16, 300, Easing.CubicIn);

                        await imgactiveroutine.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardSeven":
                        stepFive.IsVisible = false;
                        stepSix.IsVisible = true;

                        imgeditroutine.Opacity = 0;

                        new Animation(v => progress07.WidthRequest = v,
                                Device.Idiom != TargetIdiom.Tablet ? 200 : 280,
                                Device.Idiom != TargetIdiom.Tablet ? 230 : 310).
                            Commit(this, "step07", 16, 300, Easing.CubicIn);

                        await imgeditroutine.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardEigth":
                        stepSix.IsVisible = false;
                        stepSeven.IsVisible = true;

                        imghoursroutine.Opacity = 0;

                        new Animation(v => progress08.WidthRequest = v,
                                Device.Idiom != TargetIdiom.Tablet ? 230 : 300,
                                Device.Idiom != TargetIdiom.Tablet ? 260 : 330).
                            Commit(this, "step08", 16, 300, Easing.CubicIn);

                        await imghoursroutine.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardNine":
                        stepSeven.IsVisible = false;
                        stepEigth.IsVisible = true;

                        imgdaysroutine.Opacity = 0;

                        new Animation(v => progress09.WidthRequest = v,
                                Device.Idiom != TargetIdiom.Tablet ? 260 : 330,
                                Device.Idiom != TargetIdiom.Tablet ? 300 : 360).
                            Commit(this, "step09", 16, 300, Easing.CubicIn);

                        await imgdaysroutine.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardTen":
                        stepEigth.IsVisible = false;
                        stepNine.IsVisible = true;

                        imgdeleteroutine.Opacity = 0;

                        new Animation(v => progress10.WidthRequest = v,
                                Device.Idiom != TargetIdiom.Tablet ? 300 : 380,
                                Device.Idiom != TargetIdiom.Tablet ? 350 : 440).
                            Commit(this, "step10", 16, 300, Easing.CubicIn);

                        await imgdeleteroutine.FadeTo(1, 300, Easing.CubicIn);
                        break;
                    case "OnboardNext":
                        stepNine.IsVisible = false;
                        stepTen.IsVisible = true;

                        imgcreateroutine.Opacity = 0;

                        // The final panel reuses progress10 under a new handle name, step11, and
                        // extends it from where the previous step left it: 350 to 380 on a phone,
                        // 440 to 480 on a tablet.
                        new Animation(v => progress10.WidthRequest = v,
                                Device.Idiom != TargetIdiom.Tablet ? 350 : 440,
                                Device.Idiom != TargetIdiom.Tablet ? 380 : 480).
                            Commit(this, "step11", 16, 300, Easing.CubicIn);

                        await imgcreateroutine.FadeTo(1, 300, Easing.CubicIn);
                        break;
                }
            }
            catch (Exception exc)
            {
                // The step string is appended to the label, for example
                // ManageLayout-Step:OnboardFive, so a logged failure shows which step was being
                // displayed.
                SessionManager.CheckNetThenLog(exc, "ManageLayout-Step:" + step, true);
            }
        }

        //OnBackButtonPressed
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Keeps the default back behaviour and intercepts only failures.
                return base.OnBackButtonPressed();
            }
            catch (Exception exc)
            {
                SessionManager.CheckNetThenLog(exc, nameof(LimiteOnboarding) + "." + nameof(OnBackButtonPressed),
                    true);
                // Returning false after logging tells Xamarin.Forms the back press was not
                // handled, so the platform's default back action still proceeds.
                return false;
            }
        }
    }
}
