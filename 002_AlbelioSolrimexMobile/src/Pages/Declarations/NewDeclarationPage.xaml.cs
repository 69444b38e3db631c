/*
 * Edits one expense line of a declaration. The user picks a category, enters a kilometer count or
 * an amount, attaches photos and may link a service order number; on save the prices are worked
 * out and written into DeclarationLine. OnAppearing loads the category options on a background
 * task, then fills the picker on the main thread and, when editing, the fields as well.
 * saveButton_Pressed reads options by the picker's selected index, so the options order and the
 * picker source order must match. Photos are copied into the app data cache as "{Guid}_{n}.jpg"
 * with a 1-based n, and their file names are appended to DeclarationLine.Images.
 */
using System.ComponentModel;
using System.Globalization;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages.ResourceOrders;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages.Declarations
{
    public partial class NewDeclarationPage : ContentPage
    {
        /// <summary>
        /// Holds the "BTW TARIEF" options followed by the "VERGOEDING" options; picker item i is
        /// options[i]. It stays null until the background load in OnAppearing assigns it.
        /// </summary>
        List<Option> options;
        /// <summary>
        /// Makes OnAppearing run its setup only once per page instance; the page appears again
        /// after FindServiceOrderPage is popped, and without this the setup would re-run and add
        /// the image preview a second time.
        /// </summary>
        private bool isAppeared = false;
        /// <summary>
        /// Set when a photo preview is shown; saving a non-kilometer line requires it.
        /// </summary>
        private bool imageTaken = false;

        /// <summary>
        /// The caller sets this before showing the page. New hides the remove button and makes save
        /// append the line, Edit allows removal, and ViewOnly makes save only close the page.
        /// </summary>
        public ViewMode ViewMode { get; set; } = ViewMode.New;


        public NewDeclarationPage()
        {
            BindingContext = this;
            InitializeComponent();

            // Re-evaluates which input fields are visible each time the user picks a category.
            categoryInput.Edited += (string selected) =>
            {
                // hiding and display fields
                setPageFields(selected);
            };
        }

        /// <summary>
        /// A case-insensitive "kilometer" match shows the amount field and hides the value field;
        /// any other category does the reverse. An empty or whitespace category leaves visibility
        /// unchanged.
        /// </summary>
        private void setPageFields(string category)
        {
            if (!string.IsNullOrWhiteSpace(category))
            {
                if (category.ToLower().Contains("kilometer"))
                {
                    amountInput.IsVisible = true;
                    valueInput.IsVisible = false;
                }
                else
                {
                    amountInput.IsVisible = false;
                    valueInput.IsVisible = true;
                }
            }
        }

        private static bool tryParseDecimal(string text, out decimal value)
        {
            // Commas become dots and the text is parsed with the invariant culture, so "12,50" and
            // " 12.50 " both give 12.50m. This also accepts the current-culture output of
            // ToString("#0.00") used to prefill the fields.
            return decimal.TryParse(text.Trim().Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        // Properties
        public readonly static BindableProperty DeclarationProperty = BindableProperty.Create(
            nameof(Declaration), typeof(ApiDeclaration), typeof(NewDeclarationPage), new ApiDeclaration());

        /// <summary>
        /// The parent declaration. Save adds the line to its DeclarationLines in New mode, and
        /// remove takes it out in Edit mode.
        /// </summary>
        public ApiDeclaration Declaration
        {
            get => (ApiDeclaration)GetValue(DeclarationProperty);
            set => SetValue(DeclarationProperty, value);
        }

        public readonly static BindableProperty DeclarationLineProperty = BindableProperty.Create(
            nameof(DeclarationLine), typeof(ApiDeclarationLine), typeof(NewDeclarationPage), new ApiDeclarationLine());

        /// <summary>
        /// The line being entered. Save writes its fields directly onto this object, so in Edit
        /// mode the changes land on the instance the caller passed in.
        /// </summary>
        public ApiDeclarationLine DeclarationLine
        {
            get => (ApiDeclarationLine)GetValue(DeclarationLineProperty);
            set => SetValue(DeclarationLineProperty, value);
        }

        protected override void OnAppearing()
        {
            if (isAppeared)
            {
                return;
            }
            isAppeared = true;

            if (ViewMode == ViewMode.New)
            {
                removeButton.IsVisible = false;
            }

#pragma warning disable CS1998
            Task.Run(async () =>
            {
                await Task.Delay(200);
                // If DefUnitCom is empty, options are synced from the server and the repository is
                // cleared before the lookups below.
                if (OptionRepository.Instance.DefUnitCom.Count == 0) // If there are none, create them now
                {
                    await Helpers.SyncHelper.SyncOptions(null);
                    OptionRepository.Instance.Clear();
                }

                // BTW TARIEF options come first and VERGOEDING options are appended after them;
                // this order becomes the picker order.
                options = OptionRepository.FindByType("BTW TARIEF");
                options.AddRange(OptionRepository.FindByType("VERGOEDING"));

                // showing already taken picture after a reload  
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Prefills only when viewing or editing an existing line that already has a
                    // category.
                    if (ViewMode != ViewMode.New && DeclarationLine != null && !string.IsNullOrWhiteSpace(DeclarationLine.Category))
                    {
                        // Photos are saved as Count+1 before being added, so Count is the number
                        // of the latest photo. For example, a line with 2 images loads
                        // "{Guid}_2.jpg", and only that one preview is shown.
                        int index = DeclarationLine.Images.Count;
                        categoryInput.QuestionValue = DeclarationLine.Category;

                        string imageFilePath = FileSystem.AppDataDirectory + "/AlbelioCache/declarations/";
                        string imageFileName = $"{DeclarationLine.Guid}_{index}.jpg";
                        string itemLocalFilePath = Path.Combine(imageFilePath, imageFileName);

                        // if local image exists, show image
                        if (File.Exists(itemLocalFilePath))
                        {
                            imageTaken = true;
                            MR.Gestures.Image im = new MR.Gestures.Image();
                            // ClassId holds the 1-based photo number; the tap handler removes
                            // Images[number - 1], so ClassId "2" removes Images[1].
                            im.ClassId = index.ToString();
                            im.Source = new FileImageSource() { File = itemLocalFilePath };
                            im.HeightRequest = 100;
                            im.WidthRequest = 100;
                            im.MinimumHeightRequest = 100;
                            photosStackLayout.Children.Add(im);
                            im.Tapped += (object sender, MR.Gestures.TapEventArgs args) =>
                            {
                                // on pressed on an image, delete it
                                int photoNumber = int.Parse(((MR.Gestures.Image)sender).ClassId);
                                DeclarationLine.Images.RemoveAt(photoNumber - 1);
                                photosStackLayout.Children.Remove((MR.Gestures.Image)sender);
                            };

                            GC.Collect();
                        }

                        amountInput.QuestionValue = DeclarationLine.Amount.ToString("#0.00");
                        commentInput.QuestionValue = DeclarationLine.Description;
                        valueInput.QuestionValue = DeclarationLine.TotalPriceInclTax.ToString("#0.00");
                        soNumberInput.QuestionValue = DeclarationLine.SoNumber ?? "";

                        // hiding and display fields
                        setPageFields(DeclarationLine.Category);
                    }

                    // The picker is filled only after options is loaded, using each option's Code
                    // in the same order as options.
                    categoryInput.PickerItemSource = options.Select(x => x.Code).ToList();
                });
            });
        }

        private void cancelButton_Pressed(object sender, EventArgs e)
        {
            this.Navigation.PopAsync(true);
        }

        private void saveButton_Pressed(object sender, EventArgs e)
        {
            // In ViewOnly mode nothing is validated or written; the page just closes.
            if (ViewMode != ViewMode.ViewOnly)
            {
                // -1 means no category is selected. It must be checked before indexing options.
                if (categoryInput.PickerItemSourceSelected == -1)
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.NotPossible, AppResources.ChooseCategory, AppResources.Ok);
                    return;
                }
                Option opt = options[categoryInput.PickerItemSourceSelected];

                // Rejects the save when both the amount and the value are empty, or when a
                // non-kilometer category has no photo.
                if (categoryInput.PickerItemSourceSelected == -1 || (string.IsNullOrWhiteSpace(amountInput.QuestionValue) && string.IsNullOrWhiteSpace(valueInput.QuestionValue)) || (!imageTaken && !opt.Code.ToLower().Contains("kilometer")))
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.NotPossible, AppResources.FillAllFields, AppResources.Ok);
                    return;
                }

                // The option's textvalue is parsed with the current culture; decimal.Parse throws
                // if it is not numeric.
                decimal tax = decimal.Parse(opt.textvalue);

                // check for kilometer data
                decimal amount = 1;
                // Amount stays 1 when the amount field is empty, so non-kilometer lines get Amount
                // 1.
                if (!string.IsNullOrWhiteSpace(amountInput.QuestionValue) && !tryParseDecimal(amountInput.QuestionValue, out amount))
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.NotPossible, AppResources.FillAllFields, AppResources.Ok);
                    return;
                }
                DeclarationLine.Amount = amount;
                // For kilometer categories the option value is a per-unit rate. For example, 120
                // km with textvalue "0.23" gives 27.60 both incl. and excl.
                if (opt.Code.ToLower().Contains("kilometer"))
                {
                    DeclarationLine.TotalPriceInclTax = DeclarationLine.Amount * tax;
                    DeclarationLine.TotalPriceExclTax = DeclarationLine.TotalPriceInclTax;
                }
                else
                {
                    decimal value = 0;
                    if (!string.IsNullOrWhiteSpace(valueInput.QuestionValue) && !tryParseDecimal(valueInput.QuestionValue, out value))
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.NotPossible, AppResources.FillAllFields, AppResources.Ok);
                        return;
                    }
                    DeclarationLine.TotalPriceInclTax = value;
                    // For other categories the option value divides the entered total. For
                    // example, 121 with textvalue "1.21" gives 100 excl. A value of zero or below
                    // leaves excl equal to incl and avoids division by zero.
                    DeclarationLine.TotalPriceExclTax = tax > 0 ? DeclarationLine.TotalPriceInclTax / tax : DeclarationLine.TotalPriceInclTax;
                }

                DeclarationLine.Category = opt.Code;
                DeclarationLine.Description = commentInput.QuestionValue;
                DeclarationLine.SoNumber = soNumberInput.QuestionValue;
                // Only a new line is appended; in Edit mode the object is already in the
                // declaration.
                if (ViewMode == ViewMode.New)
                {
                    Declaration.DeclarationLines.Add(DeclarationLine);
                }
            }

            // Reached after a successful save or in ViewOnly mode; every validation failure
            // returns earlier and keeps the page open.
            this.Navigation.PopAsync(true);
        }

        private void findSoButton_Pressed(object sender, EventArgs e)
        {
            var p = new FindServiceOrderPage();
            // The chosen order is read when the search page closes. An order with
            // Actual_Reference_Point 65 fills the number, while 70 or more shows an alert and
            // leaves the field unchanged.
            p.Disappearing += (object sender, EventArgs e) =>
            {
                if (p.SelectedApiServiceOrder != null)
                {
                    if (p.SelectedApiServiceOrder.Actual_Reference_Point < 70) 
                    {
                        soNumberInput.QuestionValue = p.SelectedApiServiceOrder.No;
                    } else
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.NotPossible, AppResources.NoDeclarationCanBeMadeForThisProject, AppResources.Ok);
                    }
                }
            };
            this.Navigation.PushAsync(p, true);
        }

        private async void takePhotoButton_Pressed(object sender, EventArgs e)
        {
            // The action sheet returns the cancel text or null when dismissed, so neither branch
            // runs.
            string action = await DisplayActionSheet(AppResources.Pictures, AppResources.Cancel, null, AppResources.TakePhoto, AppResources.ChooseFromLibrary);

            if (action == AppResources.TakePhoto)
                takePhotoImage();
            else if (action == AppResources.ChooseFromLibrary)
                choosePhotoImage();
        }

        // Photo
        async void takePhotoImage()
        {
            // folder path where local picture will be saved
            string imageFilePath = FileSystem.AppDataDirectory + "/AlbelioCache/declarations/";
            // The name uses Count+1 so the file number matches the photo's 1-based position once
            // added. With no images yet, the file is "{Guid}_1.jpg".
            string imageFileName = $"{DeclarationLine.Guid}_{DeclarationLine.Images.Count + 1}.jpg";
            string localFilePath = Path.Combine(imageFilePath, imageFileName);
            bool saved = false;

            // If the device cannot capture, saved stays false and the method ends without changes.
            if (MediaPicker.Default.IsCaptureSupported)
            {
                FileResult photo;
                try
                {
                    photo = await MediaPicker.Default.CapturePhotoAsync();
                }
                catch (Exception)
                {
                    // A denied permission or failed capture adds nothing.
                    return;
                }

                // A null result means the user cancelled the camera.
                if (photo != null)
                {
                    // save the file into local storage
                    using Stream sourceStream = await photo.OpenReadAsync();
                    using FileStream localFileStream = File.OpenWrite(localFilePath);

                    await sourceStream.CopyToAsync(localFileStream);
                    // Closing flushes the copied bytes to disk before ImageService.Compress is
                    // given the path.
                    localFileStream.Close();

                    // compress photo
                    ImageService.Compress(localFilePath);
                    saved = true;
                }
            }
            if (!saved)
                return;
            // Only the file name is stored; readers rebuild the directory from AppDataDirectory.
            DeclarationLine.Images.Add(imageFileName);

            // adding picture preview to the view
            MainThread.BeginInvokeOnMainThread(() =>
            {
                imageTaken = true;
                Image im = new Image();
                // Read after the add, so this equals the new photo's 1-based number.
                im.ClassId = DeclarationLine.Images.Count.ToString();
                im.Source = new FileImageSource() { File = localFilePath };
                im.HeightRequest = 100;
                im.WidthRequest = 100;
                im.MinimumHeightRequest = 100;
                photosStackLayout.Children.Add(im);
                GC.Collect();
            });
        }

        /// <summary>
        /// Follows the same steps as takePhotoImage, but takes the picture from the photo library.
        /// </summary>
        async void choosePhotoImage()
        {
            // folder path where local picture will be saved
            string imageFilePath = FileSystem.AppDataDirectory + "/AlbelioCache/declarations/";
            string imageFileName = $"{DeclarationLine.Guid}_{DeclarationLine.Images.Count + 1}.jpg";
            string localFilePath = Path.Combine(imageFilePath, imageFileName);
            bool saved = false;

            // A null result means the user cancelled the picker, and nothing is saved.
            FileResult photo = await MediaPicker.Default.PickPhotoAsync();

            if (photo != null)
            {
                // save the file into local storage
                using Stream sourceStream = await photo.OpenReadAsync();
                using FileStream localFileStream = File.OpenWrite(localFilePath);

                await sourceStream.CopyToAsync(localFileStream);
                localFileStream.Close();

                // compress photo
                ImageService.Compress(localFilePath);
                saved = true;
            }
            if (!saved)
                return;
            DeclarationLine.Images.Add(imageFileName);

            // adding picture preview to the view
            MainThread.BeginInvokeOnMainThread(() =>
            {
                imageTaken = true;
                Image im = new Image();
                im.ClassId = DeclarationLine.Images.Count.ToString();
                im.Source = new FileImageSource() { File = localFilePath };
                im.HeightRequest = 100;
                im.WidthRequest = 100;
                im.MinimumHeightRequest = 100;
                photosStackLayout.Children.Add(im);
                GC.Collect();
            });
        }

        /// <summary>
        /// Only an existing line in Edit mode can be removed; in the other modes the button does
        /// nothing.
        /// </summary>
        private void removeButton_Pressed(object sender, EventArgs e)
        {
            if (ViewMode == ViewMode.Edit)
            {
                Declaration.DeclarationLines.Remove(DeclarationLine);
                this.Navigation.PopAsync(true);
            }
        }
    }
}
