using Guardian.CustomRenderers;
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Guardian
{
	public partial class Location : ContentPage
	{
		private ParentModel _parentModel = new ParentModel();
		private readonly Geocoder _geocoder = new Geocoder();
		private readonly string _childId;
		private Position _childPositionToShow;
		private Position _childPositionBefore;
		private double _maxChildDistance = 0.4;
		private bool _continueServiceLoop = true;
		private int _serviceLoopId;
		private int _updateMapTime;
		private bool _showWarningMessages = true;
		private bool _frmUpdateTimeState;

		public Location(string childId)
		{
			InitializeComponent();
			_childId = childId;
			btnHide.Clicked += BtnHide_Clicked;
			btnInfo.Clicked += BtnInfo_Clicked;
			LoadPage();
            AnalyticsService.TrackPage(PageCategory.Map);
		}

		#region Events

		private async void BtnInfo_Clicked(object sender, EventArgs e)
		{
			await DisplayAlert(AppResources.AlertTitleHint,
							   AppResources.LocationAlertHintText,
							   AppResources.AlertBtnOk);
		}

		private async void BtnHide_Clicked(object sender, EventArgs e)
		{
			if (!_frmUpdateTimeState)
			{
				await Task.WhenAny(
					frmUpdateTime.TranslateTo(0, 80, 250, Easing.BounceOut),
					btnHide.RotateTo(0, 250)
				);
			}
			else
			{
				await Task.WhenAny(
					frmUpdateTime.TranslateTo(0, 0, 250, Easing.SinIn),
					btnHide.RotateTo(180, 250)
				);
			}
			_frmUpdateTimeState = !_frmUpdateTimeState;
		}

		#endregion

		#region Methods

		private async void LoadPage()
		{
			try
			{
				_parentModel = SessionManager.GetParentFromSession();
				if (_parentModel == null)
				{
					return;
				}

				try
				{
					frmPremiumLocation.IsVisible = !_parentModel.IsPremiumOrFreemium;

					slChoosenTime.IsEnabled = _parentModel.IsPremiumOrFreemium;
					slChoosenTime.Value = Convert.ToInt32(
						_parentModel.Childs.Find(x => !x.IsiOS)?.AppLock.LocInterval.ConvertMilesecondToMinute());
					lblSelectedTime.Text = $"{slChoosenTime.Value} min";
					frmUpdateTime.IsVisible = frmUpdateTime.IsVisible && slChoosenTime.Value >= 1;
				}
				catch (Exception ex)
				{
					frmUpdateTime.IsVisible = false;
				}
				

				StartServiceLoop();

				await UpdateChildsLocation();

				LoadMap();

				ShowPremiumCases();
			}
            catch (Exception excecao)
            {
                SessionManager.CheckNetThenLog(excecao, "Mapa.LoadPage", true);
            }
        }

		private void StartServiceLoop()
		{
			_continueServiceLoop = true;
			var loopId = ++_serviceLoopId;
			Device.StartTimer(TimeSpan.FromSeconds(60), () =>
			{
				if (loopId != _serviceLoopId) return false;
				Device.BeginInvokeOnMainThread(PerformServiceLoop);
				return _continueServiceLoop;
			});
		}

		private async void PerformServiceLoop()
		{
			try
			{
				if (!_continueServiceLoop)
					return;

				if (!await SessionManager.CheckNetThenShowToast(false))
					return;

				if (_parentModel == null)
					return;

				await UpdateChildsLocation();
			}
			catch (Exception exception)
			{
				SessionManager.CheckNetThenLog(exception, "Home.PerformServiceLoop", false);
			}
		}

		private async Task UpdateChildsLocation()
		{
			try
			{
				if (!await SessionManager.CheckNetThenShowToast(false))
					return;

                _showWarningMessages = SessionManager.SaveAndGetControl(PlanControlType.ChildLocNotification, 1);
                var warningsNoDevice = new StringBuilder();
				var cleanMap = true;
				foreach (var child in _parentModel.Childs)
				{
					if (_showWarningMessages && child.Devices.Count == 0)
					{
						warningsNoDevice.AppendLine($"{child.Name.DecryptString()} {AppResources.LocationAlertTextNoDevice}");
					}
					else
					{
						foreach (var device in child.Devices)
						{
							var deviceModel = await DeviceBusiness.GetById(device._id);

							if (deviceModel?.LastLocation != null)
							{
								var position = new Position(deviceModel.LastLocation.Latitude, deviceModel.LastLocation.Longitude);
								if (_childId == null || child._id == _childId)
								{
									_childPositionToShow = position;
								}
								if (_childPositionBefore.Latitude != 0 && position.Latitude != 0)
								{
									var distance = GeolocatorUtils.CalculateDistance(_childPositionBefore, position, GeolocatorUtils.DistanceUnits.Kilometers);
									if (distance > _maxChildDistance)
									{
										_maxChildDistance = distance;
									}
								}
								_childPositionBefore = position;

								var addresses = await _geocoder.GetAddressesForPositionAsync(position);
								var insertDate = deviceModel.LastLocation.InsertDate.ConvertToBrazilianDate();
								var address = $"{addresses.FirstOrDefault()} em {insertDate}";

								var childPin = new CustomPin
								{
									MarkerId = "Child",
									Type = PinType.Place,
									Position = position,
									Label = $"{child.Name.DecryptString()} - {device.Model}",
									Address = address,
									Url = _parentModel.ProfilePictureUrl,
								};

								if (cleanMap)
								{
									customMap.Pins.Clear(); 
									customMap.CustomPins = new List<CustomPin>();
									cleanMap = false;
								}
								customMap.CustomPins.Add(childPin);
								customMap.Pins.Add(childPin);
							}
						}
					}
				}

				if (!_showWarningMessages)
					return;

				
				var warnings = new StringBuilder();
				if (warningsNoDevice.Length > 0)
				{
					warningsNoDevice.AppendLine(AppResources.LocationAlertText);
					warnings.AppendLine(warningsNoDevice.ToString());
				}
				if (warnings.Length > 0)
				{
					_showWarningMessages = false;
					await DisplayAlert(AppResources.LocationAlertTitle,
									   warnings.ToString(),
									   AppResources.AlertBtnOk);
				}

			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "Location.UpdateChildsLocation", false);
			}
		}

		private async void LoadMap()
		{
			try
			{
				frmLoading.IsVisible = true;

				var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
				if (status != PermissionStatus.Granted)
				{
					await DisplayAlert(AppResources.AlertTitleAdvise,
									   AppResources.LocationAlertTextGPSInactive,
									   AppResources.AlertBtnOk);

					var count = 0;
					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
					while (count < 3 && (!results.ContainsKey(Permission.Location) ||
										 results[Permission.Location] != PermissionStatus.Granted))
					{
						results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
						count++;
					}

					if (results.ContainsKey(Permission.Location) &&
						results[Permission.Location] == PermissionStatus.Granted)
					{
						Application.Current.MainPage = new NavigationPage(new NewHome());
					}
					return;
				}

				if (_childPositionToShow.Latitude == 0 && _childPositionToShow.Longitude == 0)
				{
					if (CrossGeolocator.Current.IsGeolocationAvailable)
					{
						var result = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(5));
						var position = new Position(result.Latitude, result.Longitude);
						customMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(1)));
					}
					else
					{
						var position = new Position(-23.5599935, -46.6765448);
						customMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(50)));
					}
				}
				else
				{
					customMap.MoveToRegion(MapSpan.FromCenterAndRadius(_childPositionToShow, Distance.FromKilometers(_maxChildDistance)));
				}
				customMap.IsShowingUser = false;
			}
			catch (Exception ex)
			{
				var position = new Position(-23.6455946, -46.8294171);
				customMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(50)));
			}
			finally
			{
				frmLoading.IsVisible = false;
				customMap.IsVisible = true;
			}
		}

		private async Task AnimateExpirationPremium()
		{
			await frmBePreemium.TranslateTo(300, 0, 10);
			await frmBePreemium.TranslateTo(0, 0, 500);
		}

		#endregion

		#region Override

		protected override void OnAppearing()
		{
			try
			{
				if (!_continueServiceLoop)
				{
					StartServiceLoop();
				}
				base.OnAppearing();
			}
			catch (Exception exception)
			{
				SessionManager.CheckNetThenLog(exception, "Home.OnAppearing", true);
			}
		}

		private void ShowPremiumCases()
		{
			if (!_parentModel.ShowBePremium) return;

			frmBePreemium.IsVisible = _parentModel.ShowBePremium;

			lblBePreemium.Text = TranslateModelsTexts.BePremiumText(_parentModel.IsPremium, _parentModel.WasPremium);

            lblExpireText.Text= TranslateModelsTexts.TranslateExpireText(_parentModel);
			lblExpireText.IsVisible = !string.IsNullOrWhiteSpace(lblExpireText.Text);

			lblFreeVersionSecond.IsVisible = lblFreeVersionThird.IsVisible = _parentModel.IsFree;

			AnimateExpirationPremium();
		}

		private async void frmNotPremium_OnTapped(object sender, EventArgs e)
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

		private async void ToolbarItemHome_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopToRootAsync();
		}

		private async void frmUpdateTime_OnTapped(object sender, EventArgs e)
		{
			if (_parentModel.IsPremiumOrFreemium) return;

			if (await DisplayAlert(AppResources.AlertTitleFreemiumVersion,
								   AppResources.LocationAlertTextFreeVersion,
								   AppResources.AlertBtnYes,
								   AppResources.AlertBtnNo))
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
		}

		private void Slider_OnValueChanged(object sender, ValueChangedEventArgs e)
		{
			_updateMapTime = Convert.ToInt32(e.NewValue);
			lblSelectedTime.Text = $"{_updateMapTime} min";
		}

		protected override async void OnDisappearing()
		{
			_continueServiceLoop = false;
			var childs = _parentModel?.Childs;

			if (childs == null || _updateMapTime == 0) return;
			foreach (var child in childs)
			{
				var miliSegundos = _updateMapTime.ConvertMinuteToMilesecond();
				if (child.AppLock != null)
				{
					child.AppLock.LocInterval = miliSegundos;
				}
				else
				{
					child.AppLock = new AppLockModel { LocInterval = miliSegundos };
				}

				var childSaved = await ChildBusiness.Save(child);
				if (!string.IsNullOrWhiteSpace(childSaved))
				{
					SessionManager.UpdateChildInSession(child);
				}
			}
		}

		protected override bool OnBackButtonPressed()
		{
			try
			{
				return base.OnBackButtonPressed();
			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "Location.OnBackButtonPressed", true);
				return false;
			}
		}

		#endregion
	}
}
