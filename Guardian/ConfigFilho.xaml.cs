/*
 * Shows and edits one child's profile (name, gender, birth date, photo) and the devices linked to
 * that child. The constructor wires the buttons and starts LoadPage, which reads the child from
 * the session into the shared _childModel. ListDevices then builds one row per device, and the
 * edit handlers later find that row's controls by position. Each change (renaming a device, saving
 * the profile, changing the photo, deleting a device or the child) checks connectivity, changes
 * the model, persists it through ChildBusiness or DeviceBusiness, and writes it back to the
 * session on success. Birth dates are displayed one day earlier than they are stored.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Guardian.Shared;
using Guardian.Shared.Helpers;
using Guardian.Resources;
using Guardian.PCL.Business;
using Guardian.Shared.Interfaces;
using Guardian.PCL.Models;
using Guardian.PCL.Enums;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Guardian.PCL.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Guardian
{
    public partial class ConfigFilho : ContentPage
    {
        /// <summary>
        /// Holds the row being built; ListDevices replaces it with a fresh layout for each device,
        /// so after a listing it refers to the last row.
        /// </summary>
        StackLayout _stkDevice = new StackLayout { Orientation = StackOrientation.Horizontal };

        /// <summary>
        /// Passed in by the caller; used to fetch the child from the session and handed to the QR
        /// code page when a device is added.
        /// </summary>
        private readonly string _childId;

        /// <summary>
        /// Read from the session at the end of LoadPage; Delete_Child_Clicked removes the child
        /// from its Childs list.
        /// </summary>
        private ParentModel _parentModel;
        /// <summary>
        /// Shared model that every edit handler changes and saves; it is also what gets written
        /// back to the session on success.
        /// </summary>
        private ChildModel _childModel;
        /// <summary>
        /// Device chosen by the last pencil tap; _ok_Clicked renames and saves this one.
        /// </summary>
        private DeviceModel _deviceModel;
        /// <summary>
        /// These three point at the controls of one row. ListDevices leaves them on the last row it
        /// built, BtnEditOnClicked repoints them at the tapped row, and _ok_Clicked then reads
        /// them.
        /// </summary>
        private Entry _alterDeviceName;
        private Label _lblDeviceName;
        private Button _ok;


        /// <summary>
        /// Handlers are attached before LoadPage starts; LoadPage is async void, so the constructor
        /// returns while the child is still loading.
        /// </summary>
        public ConfigFilho(string childId)
        {
            InitializeComponent();

            _childId = childId;
            btnEditCancelar.Clicked += BtnEditCancelarOnClicked;
            btnEditGravar.Clicked += BtnEditGravar_Clicked;
            btnAddDevice.Clicked += BtnAddDeviceOnClicked;
            // Not awaited: _childModel and _parentModel stay null until the session lookups
            // complete.
            LoadPage();

            AnalyticsService.TrackPage(PageCategory.ConfigFilho);
        }

        private async void LoadPage()
        {
            try
            {
                // Without an id there is nothing to look up, so the page shows a generic error and
                // stays empty.
                if (string.IsNullOrWhiteSpace(_childId))
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AlertTextAnErrorOcurred + " " + AppResources.AlertTextPleaseDoItAgain, AppResources.AlertBtnOk);
                    return;
                }

                _childModel = await SessionManager.GetChildFromSession(_childId);
                if (_childModel != null)
                {
                    // Called before the text fields are filled; ListDevices returns early when the
                    // child has no device list.
                    ListDevices();

                    childName.Text = childName2.Text = _childModel.Name.DecryptString();
                    // Stored birth dates are one day ahead of the displayed date: a stored
                    // 06/03/2015 displays as 05/03/2015. BtnEditGravar_Clicked adds the day back
                    // when saving.
                    if (_childModel.BirthDay != null) childBirthDay.Text = _childModel.BirthDay.Value.AddDays(-1).ToShortDateString();
                    childGen.Text = _childModel.Gender.DecryptString();
                    childPicture.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(ChangePicture)
                    });
                    // The default avatar name is swapped for an add-photo icon so the picture
                    // invites a tap; any other value is used directly as the image source.
                    childPicture.Source = _childModel.ProfilePictureUrl == "ic_avatar.png" ? "ic_add_photo.png" : _childModel.ProfilePictureUrl;
                }
                else
                {
                    // Child not found in the session: after the alert the navigation stack is
                    // popped to its root.
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AlertTextAnErrorOcurred + " " + AppResources.AlertTextPleaseDoItAgain, AppResources.AlertBtnOk);
                    // wrong page, should go back 
                    await Navigation.PopToRootAsync();
                }

                // load parent from session
                _parentModel = SessionManager.GetParentFromSession();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(LoadPage), true);
            }
        }

        /// <summary>
        /// Rebuilds the device list from _childModel.Devices as one horizontal row per device,
        /// followed by a 2-unit separator. Row children are added in a fixed order (entry, label,
        /// OK, pencil, trash) because BtnEditOnClicked reads them back by indexes 0, 1 and 2. Each
        /// button's CommandParameter carries the device _id so the handlers can find the device.
        /// </summary>
        private void ListDevices()
        {
            if (_childModel?.Devices == null)
                return;

            // Clearing first means a second call after a rename or delete does not duplicate rows.
            _stkDevice.Children.Clear();
            stkListDevices.Children.Clear();

            foreach (var device in _childModel.Devices)
            {
                // uma linha por device
                _stkDevice = new StackLayout { Orientation = StackOrientation.Horizontal };

                // botao excluir device
                var btnRemoveDevice = new Button
                {
                    ImageSource = "lixo27x27.png",
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 32,
                    BackgroundColor = Color.White,
                    CommandParameter = device._id,
                };
                btnRemoveDevice.Clicked += Delete_Device_Clicked;

                // botao editar nome do device
                var btnEditDevice = new Button
                {
                    ImageSource = "Lapis.png",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 32,
                    HeightRequest = 32,
                    BackgroundColor = Color.White,
                    CommandParameter = device._id,
                };
                btnEditDevice.Clicked += BtnEditOnClicked;

                // label nomde do device
                _lblDeviceName = new Label
                {
                    Text = device.Model.DecryptString() ?? "",
                    Margin = new Thickness { Bottom = 0, Left = 10, Right = 0, Top = 0 },
                    TextColor = Color.FromHex("#707070"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };

                // qdo tocar em lapis, essa caixa de texto da a flexibilidade de mudar o nome do device
                _alterDeviceName = new Entry
                {
                    IsVisible = false,
                    Text = device.Model,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 0
                };

                // qdo tocar em lapis, esse botao da a opcao de de trocar o nome do dispositivo e depois clicar em ok
                _ok = new Button
                {
                    Text = "OK",
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    TextColor = Color.FromHex("#ee0077"),
                    CornerRadius = 8,
                    Opacity = 0,
                    WidthRequest = 40,
                    Padding = 0
                };
                // Every row's OK button shares one handler, which works from the fields set by
                // BtnEditOnClicked rather than from the sender.
                _ok.Clicked += _ok_Clicked;

                _stkDevice.Children.Add(_alterDeviceName);
                _stkDevice.Children.Add(_lblDeviceName);
                _stkDevice.Children.Add(_ok);
                _stkDevice.Children.Add(btnEditDevice);
                _stkDevice.Children.Add(btnRemoveDevice);

                stkListDevices.Children.Add(_stkDevice);
                stkListDevices.Children.Add(new BoxView
                {
                    HeightRequest = 2,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromHex("#903389")
                });
            }
        }

        /// <summary>
        /// Puts the tapped row into edit mode: hides the label, shows the entry and OK button, and
        /// fills the entry with the decrypted model name.
        /// </summary>
        private async void BtnEditOnClicked(object sender, EventArgs e)
        {
            // Looks the device up by the _id in the button's CommandParameter; if none matches, a
            // toast is shown and the row is left unchanged.
            _deviceModel = _childModel.Devices.Find(x => x._id == ((Button)sender).CommandParameter.ToString());

            if (_deviceModel == null)
            {
                DependencyService.Get<IToastMessage>().shortAlert(AppResources.ConfigFilhoToastDeviceModelNull);
                return;

            }

            // os controles da linha do device tocado
            var linha = (StackLayout)((Button)sender).Parent;
            // Indexes match the insertion order in ListDevices: 0 entry, 1 label, 2 OK.
            _alterDeviceName = (Entry)linha.Children[0];
            _lblDeviceName = (Label)linha.Children[1];
            _ok = (Button)linha.Children[2];

            _lblDeviceName.IsVisible = false;
            _alterDeviceName.IsVisible = _ok.IsVisible = true;
            _alterDeviceName.Text = _deviceModel.Model.DecryptString();
            // Both controls start at opacity 0, so they only appear once faded in; WhenAny
            // completes as soon as either 250 ms fade finishes.
            await Task.WhenAny(
                _ok.FadeTo(1, 250),
                _alterDeviceName.FadeTo(1, 250));
        }

        /// <summary>
        /// Saves the typed device name. It encrypts the name into _deviceModel.Model, updates the
        /// device, then saves the whole child; the session is updated only if both steps succeed.
        /// </summary>
        private async void _ok_Clicked(object sender, EventArgs e)
        {
            if (!await SessionManager.CheckNetThenShowToast())
                return;

            // Empty or whitespace names are refused before anything is changed.
            if (string.IsNullOrWhiteSpace(_alterDeviceName.Text))
            {
                DependencyService.Get<IToastMessage>().longAlert(AppResources.ConfigFilhoToastFillName);
                return;
            }

            // Kept so a failed save can restore the previous encrypted name in memory.
            var nomeAnterior = _deviceModel.Model;
            _deviceModel.Model = _alterDeviceName.Text.EncryptString();
            var saveOk = await DeviceBusiness.UpdateModelById(_deviceModel);
            // The child is saved only after the device update succeeded; an empty or whitespace
            // result counts as failure.
            if (saveOk)
                saveOk = !string.IsNullOrWhiteSpace(await ChildBusiness.Save(_childModel));

            if (saveOk)
            {
                SessionManager.UpdateChildInSession(_childModel);
                DependencyService.Get<IToastMessage>().shortAlert(AppResources.ConfigFilhoToastDeviceNameALtered);
            }
            else
            {
                // Rolls back so the in-memory model matches what is stored.
                _deviceModel.Model = nomeAnterior;
                DependencyService.Get<IToastMessage>().longAlert(AppResources.ConfigFilhoToastCouldNotUpdate);
            }

            // Rebuilding returns every row to label mode whether or not the save worked.
            ListDevices();
        }

        private void BtnAddDeviceOnClicked(object sender, EventArgs e)
        {
            NewDeviceClicked();
        }

        /// <summary>
        /// Switches between the edit panel (stkEdit) and the read-only panel (stkDefault); with
        /// isEdit true it first fills the editors from _childModel. Even cancelling needs the
        /// connectivity check to pass.
        /// </summary>
        private async void SwitchPageToEdit(bool isEdit = true)
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                if (isEdit)
                {//Se for igual a true preenche os dados da pagina de EDIÇÃO
                    editName.Text = _childModel.Name.DecryptString();
                    editGen.SelectedItem = _childModel.Gender.DecryptString();

                    birthDay.ItemsSource = StringArrays.StringDays();

                    birthMonth.ItemsSource = StringArrays.StringMonths();
                    birthYear.ItemsSource = StringArrays.StringYearsChild(true);

                    // Registered before the month is selected below, so that selection triggers
                    // the day-list trimming for the stored month.
                    birthMonth.SelectedIndexChanged += BirthMonthOnSelectedIndexChanged;

                    stkEdit.IsVisible = true;
                    stkDefault.IsVisible = false;


                    // Applies the same minus-one-day shift as LoadPage. The invariant "dd/MM/yyyy"
                    // format fixes the positions, so substrings at 0, 3 and 6 give day, month and
                    // year: "05/03/2015" yields "05", "03" and "2015".
                    string birthDate = _childModel.BirthDay.Value.AddDays(-1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    // The day is selected before the month so the month handler can read it and
                    // keep it.
                    birthDay.SelectedItem = birthDate.Substring(0, 2);
                    birthMonth.SelectedItem = birthDate.Substring(3, 2);
                    // Set after the month, so the month handler judged February against whatever
                    // year was selected before this line.
                    birthYear.SelectedItem = birthDate.Substring(6, 4);
                }
                else
                {
                    stkEdit.IsVisible = false;
                    stkDefault.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigFilho)}.{nameof(SwitchPageToEdit)}", true);
            }
        }

        /// <summary>
        /// Narrows the day picker to the days the chosen month can have, keeping the previously
        /// selected day when it still exists.
        /// </summary>
        private void BirthMonthOnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var selectMonth = birthMonth.SelectedItem;
                var selectDay = birthDay.SelectedItem?.ToString();
                // Cleared first so that reassigning the list always replaces the items.
                birthDay.ItemsSource = null;
                List<string> days = StringArrays.StringDays().ToList();

                // Months are compared as two-digit strings, matching the picker items and the
                // substrings set in SwitchPageToEdit.
                switch (selectMonth)
                {
                    case "01":
                    case "03":
                    case "05":
                    case "07":
                    case "08":
                    case "10":
                    case "12":
                        birthDay.ItemsSource = days;
                        birthDay.SelectedItem = selectDay;
                        break;
                    case "02":
                        // A missing year is treated as a leap year, so 29 stays available. For
                        // 2019 (not leap), 29 to 31 are removed and a selected 30 becomes 28; for
                        // 2020 (leap), only 30 and 31 are removed, and a selected 30 still becomes
                        // 28.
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
                        if (selectDay == "31" || selectDay == "30" || selectDay == "29")
                            birthDay.SelectedItem = "28";
                        else
                            birthDay.SelectedItem = selectDay;
                        break;
                    // The remaining months (04, 06, 09, 11) have 30 days, so only 31 is dropped.
                    default:
                        days.Remove("31");
                        birthDay.ItemsSource = days;
                        birthDay.SelectedItem = selectDay;
                        break;
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigFilho)}.{nameof(BirthMonthOnSelectedIndexChanged)}", true);
            }
        }

        private void BtnEditCancelarOnClicked(object sender, EventArgs e)
        {
            SwitchPageToEdit(false);
        }

        private void btnEdit_Clicked(object sender, EventArgs e)
        {
            SwitchPageToEdit();
        }

        /// <summary>
        /// Validates and saves name, gender and birth date, updating the read-only labels before
        /// the save result is known.
        /// </summary>
        private async void BtnEditGravar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                // Builds a "yyyy/MM/dd" string from the pickers; an unparsable combination or a
                // missing selection stops here with nothing changed.
                if (!DateTime.TryParse(birthYear.SelectedItem + "/" + birthMonth.SelectedItem + "/" + birthDay.SelectedItem, out DateTime birthDate))
                {
                    await DisplayAlert(AppResources.AlertTitleAdvise, AppResources.MyAccountAlertTextInvalidBirth, AppResources.AlertBtnOk);
                    return;
                }
                // Labels and model are updated before the save and are not reverted if it fails.
                childName.Text = childName2.Text = editName.Text;
                _childModel.Name = editName.Text.EncryptString();
                _childModel.BirthDay = new DateTime(Convert.ToInt32(birthYear.SelectedItem), Convert.ToInt32(birthMonth.SelectedItem), Convert.ToInt32(birthDay.SelectedItem));
                // Stored as the chosen date plus one day, the reverse of the display shift:
                // choosing 05/03/2015 stores 06/03/2015.
                _childModel.BirthDay = birthDate.AddDays(1);
                childBirthDay.Text = birthDate.ToString("dd/MM/yyyy");
                // editGen needs a selection; a null selection throws here and ends in the catch
                // block.
                childGen.Text = editGen.SelectedItem.ToString();
                _childModel.Gender = editGen.SelectedItem.ToString().EncryptString();
                // A non-empty result from Save is treated as success.
                if (!string.IsNullOrWhiteSpace(await ChildBusiness.Save(_childModel)))
                {
                    SessionManager.UpdateChildInSession(_childModel);
                    // Not awaited; it runs its own connectivity check before hiding the edit
                    // panel.
                    SwitchPageToEdit(false);
                    await DisplayAlert(AppResources.AlertTitleGreat, AppResources.ConfigFilhoAlertChildDataAltered, AppResources.AlertBtnOk);

                    AnalyticsService.TrackEvent(PageCategory.ConfigFilho, EventCategory.Updated);
                }
                else
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.ConfigFilhoAlertChildDataAlteredError, AppResources.AlertBtnOk);

                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigFilho)}.{nameof(BtnEditGravar_Clicked)}", true);
            }
        }

        /// <summary>
        /// Picks an image, uploads it under a new name, records that name on the child and saves;
        /// the picture on the page changes only after a successful save.
        /// </summary>
        private async void ChangePicture()
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                // The result of the permission request is not inspected; the picker opens either
                // way.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                }

                // The stream is disposed when the method ends; null means no image was chosen.
                using var imageSoure = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                // Shown before the null check; the finally block hides it again on every path,
                // including a cancelled pick.
                LoadingImage.IsVisible = true;
                if (imageSoure == null)
                    return;

                // A new GUID for each upload gives every picture a distinct file name.
                var imageName = (Guid.NewGuid()) + ".png";
                await ImageManager.UploadImage(imageSoure, imageName);

                _childModel.ProfilePictureName = imageName;
                if (!string.IsNullOrWhiteSpace(await ChildBusiness.Save(_childModel)))
                {
                    SessionManager.UpdateChildInSession(_childModel);
                    // Takes the source from ProfilePictureUrl after the save, rather than building
                    // it from imageName here.
                    childPicture.Source = _childModel.ProfilePictureUrl;

                    await DisplayAlert(AppResources.AlertTitleDone, AppResources.AlertTextImageAltered, AppResources.AlertBtnOk);
                }
                else
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AlertTextAnErrorOcurred + " " + AppResources.AlertTextPleaseDoItAgain, AppResources.AlertBtnOk);
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigFilho)}.{nameof(ChangePicture)}", true);
            }
            finally
            {
                LoadingImage.IsVisible = false;
            }
        }

        /// <summary>
        /// After the connectivity check, opens the QR code page for this child id and records the
        /// click.
        /// </summary>
        private async void NewDeviceClicked()
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                await Navigation.PushAsync(new QRCode(_childId));

                AnalyticsService.TrackEvent(PageCategory.QrCode, EventCategory.Clicked);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigFilho)}.NewDevice", true);
            }
        }

        /// <summary>
        /// Asks for confirmation, removes the child from the parent's list and deletes it through
        /// ChildBusiness. On failure the child is put back and the page stays. On success the
        /// parent is written to the session and the app restarts at the home page.
        /// </summary>
        private async void Delete_Child_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                if (!await DisplayAlert(AppResources.AlertTitleDelete, AppResources.ConfigFilhoAlertExcludeChild, AppResources.AlertBtnYes, AppResources.AlertBtnNo))
                    return;

                // Reloaded from the session so the comparison uses the currently stored child.
                _childModel = await SessionManager.GetChildFromSession(_childId);

                // Every path that changes Childs leaves the loop at once (break after a successful
                // delete, return after re-adding), so enumeration never continues over the changed
                // list.
                foreach (var childToRemove in _parentModel.Childs)
                {
                    if (childToRemove._id == _childModel._id)
                    {
                        _parentModel.Childs.Remove(childToRemove);

                        if (await new ChildBusiness(TimeSpan.FromSeconds(60)).Delete(childToRemove))
                            break;

                        await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.ConfigFilhoAlertExcludeChildError, AppResources.AlertBtnOk);

                        // Re-added at the end of the list, so its position may differ from before.
                        _parentModel.Childs.Add(childToRemove);
                        return;
                    }
                }

                // Reached after a successful delete, or when no entry matched the child's _id.
                _childModel = null;
                SessionManager.UpdateParentInSession(_parentModel, true);

                await DisplayAlert(AppResources.AlertTitleGreat, AppResources.ConfigFilhoAlertChildExcluded, AppResources.AlertBtnOk);

                AnalyticsService.TrackEvent(PageCategory.ConfigFilho, EventCategory.ExcludedChild);

                // Replaces the whole navigation stack, so this page cannot be returned to.
                Application.Current.MainPage = new NavigationPage(new NewHome());
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigFilho)}.{nameof(Delete_Child_Clicked)}", true);
            }
        }

        /// <summary>
        /// Deletes the device whose _id is in the trash button's CommandParameter, then saves the
        /// child. If either step fails, the device is appended back and an error is shown.
        /// </summary>
        private async void Delete_Device_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                if (!await DisplayAlert(AppResources.AlertTitleDelete, AppResources.ConfigFilhoAlertWannaExcludeDevice, AppResources.AlertBtnYes, AppResources.AlertBtnNo))
                    return;

                var deviceId = ((Button)sender).CommandParameter.ToString();
                // Stays empty unless the delete succeeds, so an empty value also marks failure at
                // the check below.
                var updated = string.Empty;

                foreach (var device in _childModel.Devices)
                {
                    if (device._id == deviceId)
                    {
                        var removed = _childModel.Devices.Remove(device);
                        var deleted = await DeviceBusiness.Delete(device);

                        if (deleted)
                        {
                            // Done only after a successful delete, so the app lock is flagged
                            // unsaved only when the device is really gone.
                            if (_childModel?.AppLock != null)
                                _childModel.AppLock.IsSaved = false;

                            updated = await ChildBusiness.Save(_childModel);
                        }

                        // Either failure restores the device at the end of the in-memory list and
                        // returns before the session is touched.
                        if (!deleted || string.IsNullOrWhiteSpace(updated))
                        {
                            await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.ConfigFilhoAlertExcludeDeviceError, AppResources.AlertBtnOk);

                            _childModel.Devices.Add(device);
                            return;
                        }

                        // Breaking right after a successful removal stops enumeration of the
                        // changed list; if Remove returned false the list is unchanged and the
                        // loop can go on.
                        if (removed)
                            break;
                    }
                }

                // Reached after a successful delete, or when no device matched the id.
                SessionManager.UpdateChildInSession(_childModel);
                ListDevices();

                await DisplayAlert(AppResources.AlertTitleGreat, AppResources.ConfigFilhoAlertExcludeDevice, AppResources.AlertBtnOk);

                AnalyticsService.TrackEvent(PageCategory.ConfigFilho, EventCategory.ExcludedDevice);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigFilho)}.{nameof(Delete_Device_Clicked)}", true);
            }
        }

        /// <summary>
        /// Returns to the root page of the current navigation stack.
        /// </summary>
        private async void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Uses the default back behaviour; if that throws, the error is logged and false is
        /// returned.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(ConfigFilho)}.{nameof(OnBackButtonPressed)}", true);
            }

            return false;
        }
    }
}
