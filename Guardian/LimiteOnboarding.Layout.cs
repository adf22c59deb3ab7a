/*
 * Builds the onboarding page's layout in code: an intro step and ten further steps, stacked in one
 * vertical root. Each further step has a progress bar, a translated title, an image and a button.
 * Every control is registered by name in the page's name scope, so it can be found by name. Only
 * stepZero starts visible, because CreateStep hides each step it builds.
 */
using Guardian.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Guardian
{
	public partial class LimiteOnboarding : ContentPage
	{
		static readonly Color AccentColor = Color.FromHex("#EE0077");
		static readonly Color TextGrayColor = Color.FromHex("#808080");

		StackLayout stepZero, stepOne, stepTwo, stepThree, stepFour, stepFive, stepSix, stepSeven, stepEigth, stepNine, stepTen, stkDevicesChild;
		Button btnOnboardOne, btnOnboardTwo, btnOnboardThree, btnOnboardFour, btnOnboardFive, btnOnboardSix, btnOnboardSeven, btnOnboardEight, btnOnboardNine, btnOnboardTen, btnOnboardNext;
		BoxView progress01, progress02, progress03, progress04, progress05, progress06, progress07, progress08, progress09, progress10;
		Image imgsleep, imgschool, imghomework, imgdivertscreens, imgactiveroutine, imgeditroutine, imghoursroutine, imgdaysroutine, imgdeleteroutine, imgcreateroutine;

		/// <summary>
		/// Two intro labels bind their visibility to an IsInvisible property of the binding
		/// context. The last step gets a filled accent button instead of the transparent next
		/// button.
		/// </summary>
		private void InitializeComponent()
		{
			var root = new StackLayout();

			stkDevicesChild = CreateStepContent();
			stkDevicesChild.Children.Add(new Label
			{
				Text = Translate("WelcomeOnboard"),
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = AccentColor,
				FontSize = 20,
				FontAttributes = FontAttributes.Bold
			});
			stkDevicesChild.Children.Add(CreateHelpLabel("HelpRoutine"));
			stkDevicesChild.Children.Add(CreateHelpLabel("OneTimeSleep"));
			stkDevicesChild.Children.Add(CreateHelpLabel("TwoSchoolTime"));
			stkDevicesChild.Children.Add(CreateHelpLabel("ThreeHomeWork"));

			var funScreensLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				Text = Translate("ForFunScreens"),
				TextColor = TextGrayColor,
				FontSize = 17,
				Margin = new Thickness(12, 0)
			};
			funScreensLabel.SetBinding(VisualElement.IsVisibleProperty, "IsInvisible");
			stkDevicesChild.Children.Add(funScreensLabel);

			var routineScreensLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				Text = Translate("RoutineScreens"),
				FontAttributes = FontAttributes.Bold,
				TextColor = TextGrayColor,
				FontSize = 18
			};
			routineScreensLabel.SetBinding(VisualElement.IsVisibleProperty, "IsInvisible");
			stkDevicesChild.Children.Add(routineScreensLabel);

			btnOnboardOne = CreateNextButton();

			stepZero = CreateStepLayout();
			stepZero.Children.Add(stkDevicesChild);
			stepZero.Children.Add(btnOnboardOne);

			progress01 = CreateProgress();
			imgsleep = CreateImage("routine_sleep");
			btnOnboardTwo = CreateNextButton();
			stepOne = CreateStep(progress01, "TimeSleep", imgsleep, btnOnboardTwo);

			progress02 = CreateProgress();
			imgschool = CreateImage("routine_school");
			btnOnboardThree = CreateNextButton();
			stepTwo = CreateStep(progress02, "SchoolTime", imgschool, btnOnboardThree);

			progress03 = CreateProgress();
			imghomework = CreateImage("routine_homework");
			btnOnboardFour = CreateNextButton();
			stepThree = CreateStep(progress03, "HomeWork", imghomework, btnOnboardFour);

			progress04 = CreateProgress();
			imgdivertscreens = CreateImage("routine_divertscreens");
			btnOnboardFive = CreateNextButton();
			stepFour = CreateStep(progress04, "FunScreens", imgdivertscreens, btnOnboardFive);

			progress05 = CreateProgress();
			imgactiveroutine = CreateImage("active_routine");
			btnOnboardSix = CreateNextButton();
			stepFive = CreateStep(progress05, "ActiveRoutine", imgactiveroutine, btnOnboardSix);

			progress06 = CreateProgress();
			imgeditroutine = CreateImage("edit_routine");
			btnOnboardSeven = CreateNextButton();
			stepSix = CreateStep(progress06, "EditRoutine", imgeditroutine, btnOnboardSeven);

			progress07 = CreateProgress();
			imghoursroutine = CreateImage("hours_routine");
			btnOnboardEight = CreateNextButton();
			stepSeven = CreateStep(progress07, "HourRoutine", imghoursroutine, btnOnboardEight);

			progress08 = CreateProgress();
			imgdaysroutine = CreateImage("days_routine");
			btnOnboardNine = CreateNextButton();
			stepEigth = CreateStep(progress08, "DaysRoutine", imgdaysroutine, btnOnboardNine);

			progress09 = CreateProgress();
			imgdeleteroutine = CreateImage("delete_routine");
			btnOnboardTen = CreateNextButton();
			stepNine = CreateStep(progress09, "DeleteRoutine", imgdeleteroutine, btnOnboardTen);

			progress10 = CreateProgress();
			imgcreateroutine = CreateImage("create_routine");
			btnOnboardNext = new Button
			{
				Text = Translate("BtnOkUnderstood"),
				CornerRadius = 8,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = AccentColor
			};
			stepTen = CreateStep(progress10, "CreateRoutine", imgcreateroutine, btnOnboardNext);

			var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			Register(nameScope, "stepZero", stepZero);
			Register(nameScope, "stkDevicesChild", stkDevicesChild);
			Register(nameScope, "btnOnboardOne", btnOnboardOne);
			Register(nameScope, "stepOne", stepOne);
			Register(nameScope, "progress01", progress01);
			Register(nameScope, "imgsleep", imgsleep);
			Register(nameScope, "btnOnboardTwo", btnOnboardTwo);
			Register(nameScope, "stepTwo", stepTwo);
			Register(nameScope, "progress02", progress02);
			Register(nameScope, "imgschool", imgschool);
			Register(nameScope, "btnOnboardThree", btnOnboardThree);
			Register(nameScope, "stepThree", stepThree);
			Register(nameScope, "progress03", progress03);
			Register(nameScope, "imghomework", imghomework);
			Register(nameScope, "btnOnboardFour", btnOnboardFour);
			Register(nameScope, "stepFour", stepFour);
			Register(nameScope, "progress04", progress04);
			Register(nameScope, "imgdivertscreens", imgdivertscreens);
			Register(nameScope, "btnOnboardFive", btnOnboardFive);
			Register(nameScope, "stepFive", stepFive);
			Register(nameScope, "progress05", progress05);
			Register(nameScope, "imgactiveroutine", imgactiveroutine);
			Register(nameScope, "btnOnboardSix", btnOnboardSix);
			Register(nameScope, "stepSix", stepSix);
			Register(nameScope, "progress06", progress06);
			Register(nameScope, "imgeditroutine", imgeditroutine);
			Register(nameScope, "btnOnboardSeven", btnOnboardSeven);
			Register(nameScope, "stepSeven", stepSeven);
			Register(nameScope, "progress07", progress07);
			Register(nameScope, "imghoursroutine", imghoursroutine);
			Register(nameScope, "btnOnboardEight", btnOnboardEight);
			Register(nameScope, "stepEigth", stepEigth);
			Register(nameScope, "progress08", progress08);
			Register(nameScope, "imgdaysroutine", imgdaysroutine);
			Register(nameScope, "btnOnboardNine", btnOnboardNine);
			Register(nameScope, "stepNine", stepNine);
			Register(nameScope, "progress09", progress09);
			Register(nameScope, "imgdeleteroutine", imgdeleteroutine);
			Register(nameScope, "btnOnboardTen", btnOnboardTen);
			Register(nameScope, "stepTen", stepTen);
			Register(nameScope, "progress10", progress10);
			Register(nameScope, "imgcreateroutine", imgcreateroutine);
			Register(nameScope, "btnOnboardNext", btnOnboardNext);

			root.Children.Add(stepZero);
			root.Children.Add(stepOne);
			root.Children.Add(stepTwo);
			root.Children.Add(stepThree);
			root.Children.Add(stepFour);
			root.Children.Add(stepFive);
			root.Children.Add(stepSix);
			root.Children.Add(stepSeven);
			root.Children.Add(stepEigth);
			root.Children.Add(stepNine);
			root.Children.Add(stepTen);

			Content = root;
		}

		/// <summary>
		/// Registers the element under the name and copies the name into StyleId only when StyleId
		/// is still null, so an existing StyleId is kept.
		/// </summary>
		static void Register(INameScope nameScope, string name, Element element)
		{
			nameScope.RegisterName(name, element);
			if (element.StyleId == null)
				element.StyleId = name;
		}

		static string Translate(string key)
		{
			// Resolves the key through TranslateExtension with a null service provider and casts
			// the result to string.
			return (string)new TranslateExtension { Text = key }.ProvideValue(null);
		}

		static StackLayout CreateStepLayout()
		{
			return new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(8),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
		}

		static StackLayout CreateStepContent()
		{
			return new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(8)
			};
		}

		static Label CreateHelpLabel(string key)
		{
			return new Label
			{
				Text = Translate(key),
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = TextGrayColor,
				FontSize = 17,
				Margin = new Thickness(12, 8)
			};
		}

		/// <summary>
		/// The bar is 5 high with a corner radius of 2.5, which rounds both ends. Start alignment
		/// stops it from filling the row.
		/// </summary>
		static BoxView CreateProgress()
		{
			return new BoxView
			{
				BackgroundColor = AccentColor,
				CornerRadius = new CornerRadius(2.5),
				HeightRequest = 5,
				Margin = new Thickness(0, 10),
				HorizontalOptions = LayoutOptions.Start
			};
		}

		static Image CreateImage(string source)
		{
			return new Image
			{
				Source = ImageSource.FromFile(source),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
		}

		static Button CreateNextButton()
		{
			return new Button
			{
				Text = Translate("BtnNextEndOnboard"),
				CornerRadius = 8,
				TextColor = AccentColor,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent
			};
		}

		/// <summary>
		/// Stacks the progress bar, a centered bold title and the image, then puts the button below
		/// that content.
		/// </summary>
		static StackLayout CreateStep(BoxView progress, string titleKey, Image image, Button button)
		{
			var content = CreateStepContent();
			content.Children.Add(progress);
			content.Children.Add(new Label
			{
				Text = Translate(titleKey),
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = AccentColor,
				FontSize = 20,
				FontAttributes = FontAttributes.Bold
			});
			content.Children.Add(image);

			var step = CreateStepLayout();
			// Hidden at creation, so the page opens on stepZero alone.
			step.IsVisible = false;
			step.Children.Add(content);
			step.Children.Add(button);
			return step;
		}
	}
}
