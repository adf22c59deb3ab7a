/*
 * Builds the page that registers a device either under a new child profile or under an existing
 * child chosen by id. The constructors store the device and post LoadPage to the main thread.
 * LoadPage fills the pickers and calls ConfigureScreen, which wires the save button to
 * RegisterChild when no child id is given, or to AddChildDevice otherwise. Both save handlers
 * share the static _canExecute flag to ignore repeat taps, run ValidateForm and the plan check,
 * then save the child and update the device and the session parent. ChangePicture uploads an image
 * and records its name in _childModel, and RegisterChild copies that name onto the new child.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Shared;
using Guardian.Shared.Helpers;
using Guardian.Shared.Interfaces;
using Guardian.PCL.Enums;
using Guardian.Resources;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian
{
	public partial class NovoPerfil : ContentPage
	{
		/// <summary>
		/// Device being attached; when it is null, LoadPage returns at once, so the pickers stay
		/// empty and the save button gets no handler.
		/// </summary>
		private readonly DeviceModel _deviceModel;
		/// <summary>
		/// Holds only what is gathered before saving (picture name, Android birthday);
		/// RegisterChild builds a separate ChildModel to save.
		/// </summary>
		private readonly ChildModel _childModel = new ChildModel();
		/// <summary>
		/// Static, so it is shared by every instance of this page; a save handler sets it false
		/// once it starts, and paths that let the user retry set it back to true.
		/// </summary>
		private static bool _canExecute = true;
		/// <summary>
		/// Taken from the session in LoadPage and replaced by a lookup by email when it has no id.
		/// </summary>
		private ParentModel _parentModel;
		/// <summary>
		/// Null or blank means new-child mode; otherwise the id of the child that receives the
		/// device.
		/// </summary>
		private readonly string _childId;

		public NovoPerfil(DeviceModel model, string childId)
		{
			InitializeComponent();
			// Reset here because the static flag may have been left false by an earlier instance,
			// for example after a successful save.
			_canExecute = true;
			_childId = childId;
			_deviceModel = model;
			// Posted rather than called, so LoadPage runs on the UI thread after the constructor
			// has returned.
			Device.BeginInvokeOnMainThread(LoadPage);
		}

		public NovoPerfil(string jsonDevice, string childId)
		{
			InitializeComponent();
			_canExecute = true;
			_childId = childId;
			// If the JSON deserializes to null, LoadPage returns without setting up the page.
			_deviceModel = JsonConvert.DeserializeObject<DeviceModel>(jsonDevice);
			Device.BeginInvokeOnMainThread(LoadPage);
		}

		private void LoadPage()
		{
			try
			{
				if (_deviceModel == null) return;

				_parentModel = SessionManager.GetParentFromSession();
				// Runs before the pickers are filled; this is where the save button gets its
				// handler.
				ConfigureScreen();

				birthDay.ItemsSource = StringArrays.StringDays();
				birthMonth.ItemsSource = StringArrays.StringMonths();
				birthYear.ItemsSource = StringArrays.StringYearsChild();
				childGen.ItemsSource = Helper.GetGenderList();

				// Only month changes trim the day list; the year is read only when the month
				// changes.
				birthMonth.SelectedIndexChanged += BirthMonthOnSelectedIndexChanged;

				// Widens the progress bar from 240 to 340 over 800 ms in 16 ms frames.
				new Animation(d => progress04.WidthRequest = d, 240.0, 340.0)
					.Commit(this, "step04", 16, 800, Easing.CubicIn);

				AnalyticsService.TrackPage(PageCategory.NewProfile);
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "NovoPerfil.LoadPage");
			}
		}

		/// <summary>
		/// Rebuilds the day list for the chosen month and keeps the previously chosen day where
		/// that month allows it.
		/// </summary>
		private void BirthMonthOnSelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				var selectedMonth = birthMonth.SelectedItem;
				var selectedDay = birthDay.SelectedItem?.ToString();

				birthDay.ItemsSource = null;

				var days = StringArrays.StringDays().ToList();

				// Months are matched as two-digit strings; a null or unlisted value falls through
				// to the 30-day default.
				switch (selectedMonth as string)
				{
					case "01":
					case "03":
					case "05":
					case "07":
					case "08":
					case "10":
					case "12":
						birthDay.ItemsSource = days;
						birthDay.SelectedItem = selectedDay;
						break;
					case "02":
						// With no year chosen, February is treated as a leap month: a 2024 pick
						// gives days up to 29, 2023 gives up to 28.
						if (birthYear.SelectedItem == null || DateTime.IsLeapYear(Convert.ToInt32(birthYear.SelectedItem)))
						{
							days.Remove("30");
							days.Remove("31");
						}
						else
						{
							days.Remove("29");
							days.Remove("30");
							days.Remove("31");
						}

						birthDay.ItemsSource = days;

						// Any day past 28 is clamped to 28, even in a leap year: 31 in March, then
						// February 2024, becomes 28.
						if (selectedDay == "31" || selectedDay == "30" || selectedDay == "29") birthDay.SelectedItem = "28";
						else birthDay.SelectedItem = selectedDay;

						break;
					default:
						days.Remove("31");

						birthDay.ItemsSource = days;
						birthDay.SelectedItem = selectedDay;
						break;
				}
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "NovoPerfil.BirthMonthOnSelectedIndexChanged");
			}
		}

		/// <summary>
		/// Save handler in existing-child mode: appends the device to the child found in the
		/// parent's list and saves that child.
		/// </summary>
		private async void AddChildDevice(object sender, EventArgs e)
		{
			try
			{
				Loading.IsVisible = true;

				// Returns here with the alert before the flag is touched, so the user can tap
				// again.
				if (string.IsNullOrWhiteSpace(_parentModel._id))
				{
					_parentModel = await ParentBusiness.GetByEmail(_parentModel.Email);

					if (string.IsNullOrWhiteSpace(_parentModel._id))
					{
						await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.NewProfileAlertNoParentModel, AppResources.AlertBtnOk);
						return;
					}
				}

				// A second tap while a save is still awaiting stops here.
				if (!_canExecute) return;

				_canExecute = false;

				// When offline, the flag is restored so the user can retry.
				var isConnected = await SessionManager.CheckNetThenShowToast();

				if (!isConnected)
				{
					_canExecute = true;
					return;
				}

				var valid = await ValidateForm();
				// ValidateForm restores the flag itself when it fails.
				if (!valid) return;

				// At the plan's device limit nothing is saved; the user may open a payment page
				// (modal ChoosePayment on Android, AppPayment elsewhere), and the flag is
				// restored.
				if (_parentModel.DeviceCountRestriction)
				{
					var upgrade = await DisplayAlert(AppResources.PlanRestrictionTitle,
						$"{AppResources.NewProfileAlertPlanRestriction} {_parentModel.Plan.DeviceLimit} {AppResources.NewProfileAlertPlanRestriction2}",
						AppResources.AlertBtnYes, AppResources.AlertBtnNo);

					if (upgrade)
					{
						if (Device.RuntimePlatform == Device.Android)
						{
							await Navigation.PushModalAsync(new ChoosePayment());
						}
						else
						{
							await Navigation.PushAsync(new AppPayment());
						}
					}
			
					_canExecute = true;
					return;
				}

				_deviceModel.Model = deviceName?.Text;

				// When no child matches _childId, child is null and the Add below is skipped.
				var child = _parentModel?.Childs.Find(f => f._id == _childId);

				if (child?.AppLock != null)
					child.AppLock.IsUninstalling = false;

				child?.Devices?.Add(_deviceModel);

				// A non-blank returned string counts as success.
				var wasSaved = await ChildBusiness.Save(child);

				if (!string.IsNullOrWhiteSpace(wasSaved))
				{
					// A failed device update only shows an alert; the child save stands and the
					// flow goes on.
					var deviceSaved = await DeviceBusiness.UpdateModelById(_deviceModel);
					if (!deviceSaved)
						await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.NewProfileAlertUnableToSaveDevice,
							AppResources.AlertBtnOk);

					SessionManager.UpdateParentInSession(_parentModel, true);

					await DisplayAlert(AppResources.AlertTitleGreat, AppResources.NewProfileAlertDeviceSaved, AppResources.AlertBtnOk);

					AnalyticsService.TrackEvent(PageCategory.NewProfile, EventCategory.AddedDevice);

					// Non-iOS children go on to ConfigUso; iOS children go to the start page. On
					// success the flag stays false.
					if (child != null && !child.IsiOS)
						await Navigation.PushModalAsync(new ConfigUso(_childId, true, false));
					else
						new Navigation().RedirectToStartPage();
				}
				else
				{
					// Takes the unsaved device back out of the in-memory child so the session
					// parent does not show it.
					child?.Devices?.Remove(_deviceModel);
					_canExecute = true;
					await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.NewProfileAlertUnableToSaveDevice, AppResources.AlertBtnOk);
				}
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "NovoPerfil.AddChildDevice");
			}
			finally
			{
				Loading.IsVisible = false;
			}
		}

		/// <summary>
		/// Save handler in new-child mode: builds a child from the form, attaches the device and
		/// saves it.
		/// </summary>
		private async void RegisterChild(object sender, EventArgs e)
		{
			try
			{
				var child = new ChildModel
				{
					Name = childName?.Text.EncryptString()
				};

				Loading.IsVisible = true;

				// Uses null-conditional access, so a missing session parent still reaches the
				// email lookup instead of throwing here.
				if (string.IsNullOrWhiteSpace(_parentModel?._id))
				{
					_parentModel = await ParentBusiness.GetByEmail(_parentModel?.Email);

					if (string.IsNullOrWhiteSpace(_parentModel?._id))
					{
						await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.NewProfileAlertNoParentModel, AppResources.AlertBtnOk);
						return;
					}
				}

				if (!_canExecute) return;

				_canExecute = false;

				var isConnected = await SessionManager.CheckNetThenShowToast();

				if (!isConnected)
				{
					_canExecute = true;
					return;
				}

				var valid = await ValidateForm();
				if (!valid) return;

				if (_parentModel.DeviceCountRestriction)
				{
					var upgrade = await DisplayAlert(AppResources.PlanRestrictionTitle,
						$"{AppResources.NewProfileAlertPlanRestriction} {_parentModel.Plan.DeviceLimit} {AppResources.NewProfileAlertPlanRestriction2}",
						AppResources.AlertBtnYes, AppResources.AlertBtnNo);

					if (upgrade)
					{
						if (Device.RuntimePlatform == Device.Android)
						{
							await Navigation.PushModalAsync(new ChoosePayment());
						}
						else
						{
							await Navigation.PushAsync(new AppPayment());
						}
					}

					_canExecute = true;
					return;
				}

				// Fallback birthday for platforms where the birth-date pickers are hidden (all but
				// Android).
				var birthday = new DateTime(2010, 1, 1);

				if (Device.RuntimePlatform == Device.Android)
				{
					// ValidateForm has already built this date from the same picker values on
					// Android, so it is known to be valid.
					var birthdate = new DateTime(Convert.ToInt32(birthYear.SelectedItem),
						Convert.ToInt32(birthMonth.SelectedItem), Convert.ToInt32(birthDay.SelectedItem));

					birthday = birthdate;

					_childModel.BirthDay = birthdate;
				}

				child.ParentId = _parentModel._id;
				child.ParentEmail = _parentModel.Email;
				child.BirthDay = birthday;
				child.Gender = childGen?.SelectedItem?.ToString().EncryptString();
				child.ProfilePictureName = _childModel.ProfilePictureName;
				// Marks the child's origin as Origin.AlvaRo.
				child.App = Origin.AlvaRo;

				_deviceModel.Model = deviceName?.Text;

				child.Devices.Add(_deviceModel);

				var wasSaved = await ChildBusiness.Save(child);

				if (!string.IsNullOrWhiteSpace(wasSaved))
				{
					var deviceSaved = await DeviceBusiness.UpdateModelById(_deviceModel);
					if (!deviceSaved)
						await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.NewProfileAlertUnableToSaveDevice,
							AppResources.AlertBtnOk);

					// Added to the parent only after a successful save, so the session holds only
					// saved children.
					_parentModel.Childs.Add(child);

					SessionManager.UpdateParentInSession(_parentModel, true);

					AnalyticsService.TrackEvent(PageCategory.NewProfile, EventCategory.AddedChild);
					AppsFlyerService.TrackEvent(AppsFlyerEvent.NewChild);

					await DisplayAlert(AppResources.AlertTitleGreat, AppResources.NewProfileAlertChildSaved, AppResources.AlertBtnOk);

					// Taken off the stack first so going back does not return to this form.
					Navigation.RemovePage(this);

					if (!child.IsiOS)
						await Navigation.PushModalAsync(new ConfigUso(child._id, true, false));
					else
						new Navigation().RedirectToStartPage();
				}
				else
				{
					_canExecute = true;
					await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.NewProfileAlertUnableToSaveChild, AppResources.AlertBtnOk);
				}
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "NovoPerfil.RegisterChild");
			}
			finally
			{
				Loading.IsVisible = false;
			}
		}

		/// <summary>
		/// Gathers every problem into one alert, one message per line. The device name is always
		/// required. Name, gender and birth date are checked only in new-child mode, and gender and
		/// birth date only on Android. Any message makes it return false and restore the flag.
		/// </summary>
		private async Task<bool> ValidateForm()
		{
			try
			{
				var builder = new StringBuilder();

				if (string.IsNullOrWhiteSpace(deviceName?.Text))
					builder.AppendLine(AppResources.NewProfileAlertFillDeviceName);

				if (string.IsNullOrWhiteSpace(_childId))
				{
					if (string.IsNullOrWhiteSpace(childName?.Text))
						builder.AppendLine(AppResources.NewProfileAlertFillChildName);

					if (Device.RuntimePlatform == Device.Android)
					{
						if (childGen?.SelectedItem == null)
							builder.AppendLine(AppResources.NewProfileAlertFillSex);

						if (birthYear.SelectedItem == null || birthMonth.SelectedItem == null || birthDay.SelectedItem == null)
							builder.AppendLine(AppResources.NewAccountDateBirth);
						else
						{
							try
							{
								// The DateTime constructor throws for impossible dates, such as
								// day 31 with month 04 or 29/02/2023, and that becomes the
								// birth-date message.
								var date = new DateTime(Convert.ToInt32(birthYear.SelectedItem),
									Convert.ToInt32(birthMonth.SelectedItem), Convert.ToInt32(birthDay.SelectedItem));
							}
							catch (Exception)
							{
								builder.AppendLine(AppResources.NewAccountDateBirth);
							}
						}
					}	
				}

				var error = builder.ToString();

				if (string.IsNullOrWhiteSpace(error)) return true;

				await DisplayAlert(AppResources.AlertTitleErrorOops, error, AppResources.AlertBtnOk);

				_canExecute = true;
				return false;
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "NovoPerfil.ValidateForm");
				return false;
			}
		}

		/// <summary>
		/// Lets the user pick an image, uploads it under a new GUID name ending in .png, and
		/// records that name for RegisterChild.
		/// </summary>
		private async void ChangePicture(object sender, EventArgs e)
		{
			try
			{
				LoadingImage.IsVisible = true;

				// The using declaration disposes the stream when the method exits, after the
				// upload.
				using var picture = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();

				if (picture != null)
				{
					var imageName = Guid.NewGuid() + ".png";

					await ImageManager.UploadImage(picture, imageName);

					_childModel.ProfilePictureName = imageName;

					// The URL is read from the model after the new name has been set on it.
					childPicture.Source = _childModel.ProfilePictureUrl;
					childPicture.WidthRequest = 80;
					childPicture.HeightRequest = 80;
					childPicture.Aspect = Aspect.AspectFill;
				}
				else
				{
					// A null stream, for example from a cancelled pick, shows a retry message.
					await DisplayAlert(AppResources.AlertTitleErrorOops, $"{AppResources.AlertTextAnErrorOcurred} {AppResources.AlertTextPleaseDoItAgain}", AppResources.AlertBtnOk);
				}
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "NovoPerfil.ChangePicture");
			}
			finally
			{
				LoadingImage.IsVisible = false;
			}
		}

		/// <summary>
		/// Configures the screen either as a child creation form or as a device name form
		/// for an existing child
		/// </summary>
		private void ConfigureScreen()
		{
			try
			{
				// The handler is added with +=, and LoadPage runs once per instance, so the button
				// gets a single handler. Gender and birth date are shown only on Android, the same
				// condition that ValidateForm checks.
				var platform = Device.RuntimePlatform;

				if (string.IsNullOrWhiteSpace(_childId))
				{
					lbl.Text = AppResources.NewProfileWhoUseThisDevice;

					childPicture.IsVisible = true;
					childName.IsVisible = true;
					childGen.IsVisible = stkBirthDate.IsVisible = platform == Device.Android;

					btnSave.Clicked += RegisterChild;
				}
				else
				{
					lbl.Text = AppResources.NewProfileInformDeviceName;

					childPicture.IsVisible = childGen.IsVisible = stkBirthDate.IsVisible = childName.IsVisible = false;

					btnSave.Clicked += AddChildDevice;
				}
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "NovoPerfil.ConfigureScreen");
			}
		}

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // If the base call throws, false is returned so the default back handling still
                // applies.
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NovoPerfil.OnBackButtonPressed");
                return false;
            }
        }
    }
}
