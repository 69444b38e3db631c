/*
 * A wizard page for one unit input: the user enters a quantity and a status, sees the chosen
 * solution's detail lines and image, and for one transit type can attach photos. Assigning Unit
 * rebuilds the status picker's options and may preselect one. Assigning Solution loads detail
 * lines and the image on background tasks, then updates the controls on the main thread. The help
 * button opens a modal help wizard that lists candidate solutions; tapping one replaces both Unit
 * and Solution. The helpWizardPage field is shared by these paths: it is non-null while a help
 * wizard is open.
 */
using Microsoft.Maui.Layouts;
using FFImageLoading.Maui;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitWizardImplementationDynamicInfoPageView : ContentView, IAlbelioPaginationPage
{
    /// <summary>
    /// Two-way bindable; the CLR setter below rebuilds picker options, but bindings that write
    /// through SetValue skip that setter.
    /// </summary>
    public static readonly BindableProperty UnitProperty =  BindableProperty.Create("Unit", typeof(UnitInput), typeof(TransitWizardImplementationDynamicInfoPageView), new UnitInput(), BindingMode.TwoWay);
    public static readonly BindableProperty SolutionProperty =  BindableProperty.Create("Solution", typeof(Solution), typeof(TransitWizardImplementationDynamicInfoPageView), new Solution(), BindingMode.TwoWay);
	/// <summary>
	/// The default list holds three resource strings, not Option objects, so
	/// Handle_SelectedIndexChanged ignores them until the Unit setter supplies real options.
	/// </summary>
	public static readonly BindableProperty PickerItemSourceProperty = BindableProperty.Create("PickerItemSource", typeof(List<Object>), typeof(TransitWizardQuestionPageView), new List<object>() { AppResources.Option1,AppResources.Option2,AppResources.Option3}, BindingMode.TwoWay, null, null);
	public static readonly BindableProperty PickerItemSourceSelectedProperty = BindableProperty.Create("PickerItemSourceSelected", typeof(Object), typeof(TransitWizardQuestionPageView), new object(), BindingMode.TwoWay, null, null);

    /// <summary>
    /// When non-blank, it is written onto every UnitInput assigned to Unit. After the alternatives
    /// list closes without a choice, it also decides whether help code "8" or "3" follows.
    /// </summary>
    public string SolutionType { get; set; }
    /// <summary>
    /// Raised with an empty string when the not-certified help wizard closes without a selection,
    /// after a modal page has been popped.
    /// </summary>
    public event EventHandler<string> HelpPressed;
    public TransitInputViewModel TransitInputViewModel { get; set; }
    public ImplementationViewModel SelectedImplementationViewModel { get; set; }
    public WorksheetViewModel WorksheetViewModel { get; set; }
    public void DisableHelpButton()
    {
        helpButton.IsVisible = false;
    }

    /// <summary>
    /// Non-null while the image modal is open, so repeated taps on the image do not push a second
    /// copy.
    /// </summary>
    private SolutionImagePage solutionImagePage;
    /// <summary>
    /// Makes OnAppearing run once per instance; running it again would insert the unit photos into
    /// the layout a second time.
    /// </summary>
    private bool isAppeared;

    public TransitWizardImplementationDynamicInfoPageView()
    {
        // Set before InitializeComponent so the XAML bindings resolve against this view's own
        // bindable properties.
        BindingContext = this;
        InitializeComponent();
        var tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += (s, e) =>
        {
            if(solutionImagePage == null)
            {
                    // Captures Solution as it is at tap time; a later change to Solution does not
                    // reach an image page that is already open.
                    solutionImagePage = new SolutionImagePage { Solution = Solution };
                    // Clearing the reference when the modal closes lets the next tap open it
                    // again.
                    solutionImagePage.Disappearing += (sender2, e2) => {
                        solutionImagePage = null;
                };
                Navigation.PushModalAsync(solutionImagePage);
            }
        };
        implementationImage.GestureRecognizers.Add(tapGestureRecognizer);
    }

    /// <summary>
    /// Must be set before Unit is assigned, because the Unit setter reads it. Its "Answer_1" entry
    /// picks the status option type, and the whole list is passed to the solution lookup in
    /// help_Clicked.
    /// </summary>
    public List<KeyValuePair<string,int>> Filters;
    public event EventHandler toNextPage;

    /// <summary>
    /// Always true, so going back from this page is never blocked.
    /// </summary>
    public bool IsValidForPrefPage()
    {
       return true;
    }

    public bool IsValidForNextPage()
    {
        // The seed value does not matter, because TryParse always overwrites its out argument
        // (with 0 on failure).
        decimal newAmount = Unit.Quantity;

        // A comma or dot is swapped for the current culture's decimal separator before parsing, so
        // "2.5" and "2,5" are read as 2.5 on any device. The page passes only for a number
        // above zero, a non-null picker selection and a non-blank status.
        if(amountEntry.Text !=null && amountEntry.Text.Length > 0
            && decimal.TryParse(amountEntry.Text.Replace(",", ".").Replace(".",System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out newAmount) 
            && newAmount > 0 && PickerItemSourceSelected != null && !String.IsNullOrWhiteSpace(Unit.Status))
        {
            // The parsed amount is stored only when every check passes; on failure Unit.Quantity
            // keeps its old value.
            Unit.Quantity = newAmount;
            return true;
        }
            return false;
    }

    public void OnAppearing()
    {
        if (isAppeared)
        {
            return;
        }
        isAppeared = true;
        // A zero or negative quantity leaves the entry empty so the user must type one; the value
        // is formatted with the current culture.
        if (Unit.Quantity > 0)
        {
            amountEntry.Text = Unit.Quantity.ToString();
        }
        if (TransitInputViewModel != null) 
        {
            // For Transit_Type 1 the status and help controls are hidden and the photo and comment
            // sections are shown.
            if(TransitInputViewModel.Transit.Transit_Type == 1)
            {
                statusStackLayout.IsVisible = false;
                helpButton.IsVisible = false;
                photoFlexLayout.IsVisible = true;
                commentStackLayout.IsVisible = true;
            }
            // Defaulting a blank status to "N" lets the non-blank status check in
            // IsValidForNextPage pass without the picker being used.
            if (string.IsNullOrWhiteSpace(Unit.Status))
            {
                Unit.Status = "N";
            }
        }
        if (photoFlexLayout.IsVisible)
        {
            if(TransitInputViewModel.Pictures.Any(x => x.Document_Type == "UNIT"))
            {
                // Same folder rule as showCameraForImage: the worksheet's local path under the app
                // data directory, or else a cache folder keyed by the location code. This keeps
                // saved photos and their thumbnails in the same place.
                string cacheFolder = FileSystem.AppDataDirectory + "/" + (!string.IsNullOrWhiteSpace(WorksheetViewModel.LocalWorksheetPath) ? WorksheetViewModel.LocalWorksheetPath : "AlbelioCache/" + WorksheetViewModel.LocationCode);

                foreach (var transitPicture in TransitInputViewModel.Pictures.FindAll(x => x.Document_Type == "UNIT"))
                {

                    var image = new CachedImage() { Source = cacheFolder + "/" + transitPicture.File, Margin = new Thickness(2), };
                    image.HeightRequest = 65;
                    image.WidthRequest = 50;
                    // A relative basis of 0.25 gives each thumbnail a quarter of the row, so about
                    // four fit per line.
                    FlexLayout.SetBasis(image, new FlexBasis(.25f, true));
                    // Inserting at Count - 1 keeps the layout's current last child at the end.
                    photoFlexLayout.Children.Insert(photoFlexLayout.Children.Count -1, image);
                }
            }
        }

        // Builds a default comment only when the comment is blank and the price code has at least
        // five characters. Those first five characters are the lookup key, and matching texts are
        // appended in ascending Order, each followed by " \r\n". Example: "ABCDE12" uses key
        // "ABCDE".
        if(!String.IsNullOrWhiteSpace(Unit.UnitPriceCode) && Unit.UnitPriceCode.Length > 4 && String.IsNullOrWhiteSpace(Unit.Comment))
        {
            string commentCode = Unit.UnitPriceCode.Substring(0,5);
            foreach (Albelio.Solrimex.Mobile.Models.Option defaultUnitComment in OptionRepository.Instance.DefUnitCom.FindAll(x => x.Code.Equals(commentCode)).OrderBy(x => x.Order))
            {
                Unit.Comment = Unit.Comment + defaultUnitComment.textvalue + " \r\n";
            }
            // The same Unit object was changed in place, so the change is signalled by hand to
            // refresh bindings on Unit.
            OnPropertyChanged("Unit");
        }
    }

    /// <summary>
    /// The setter picks the option type for the status picker. If Filters is set and "Answer_1" is
    /// above 0, that number becomes the type. If Filters is null, the fifth comma-separated field
    /// of Question_Sequence is used. Otherwise the type stays "UNITSTATUS". In the first two cases
    /// a blank status is filled automatically.
    /// </summary>
    public UnitInput Unit
    {
        get => (UnitInput)GetValue(UnitProperty);
        set 
        {
            SetValue(UnitProperty, value);
            List<object> options;

            string typeString = "UNITSTATUS";
            bool autoSelect = false;
            if (Filters != null)
            {
                // List.Find returns a default pair with Value 0 when the key is missing. The type
                // then stays "UNITSTATUS", and Question_Sequence is not consulted because Filters
                // is not null.
                var filter = Filters.Find(x=> x.Key == "Answer_1");
                if (filter.Value > 0)
                {
                    typeString = filter.Value.ToString();
                    autoSelect = true;
                }
            }
            else if (Unit.Question_Sequence != null && Unit.Question_Sequence.Contains(","))
            {
                // Example: "a,b,c,d,7" splits into five parts, so the type becomes "7" and
                // auto-select is on; with four or fewer parts the default type is kept.
                string[] sequenceParts = Unit.Question_Sequence.Split(new[] { ',' });
                if(sequenceParts.Length > 4)
                {
                    typeString = sequenceParts[4];
                    autoSelect = true;
                }
            }

            // Only options of Kind "APP" are offered. If the chosen type has none, the list falls
            // back to the "UNITSTATUS" APP options.
            options = OptionRepository.FindByType(typeString).FindAll(x=> x.Kind == "APP").ToList<object>();
            if(options.Count == 0)
            {
                options = OptionRepository.FindByType("UNITSTATUS").FindAll(x => x.Kind == "APP").ToList<object>();
            }
            // The PickerItemSource setter then reselects the option whose Code equals Unit.Status,
            // so an existing status is restored.
            PickerItemSource = options;
            if(String.IsNullOrWhiteSpace(Unit.Status) && autoSelect && options.Count >0)
            {
                // Sets only the picker selection; Unit.Status changes only if the picker then
                // reports the change through Handle_SelectedIndexChanged.
                PickerItemSourceSelected = PickerItemSource.First();
            }
            if (!string.IsNullOrWhiteSpace(SolutionType))
            {
                // Writes to the incoming value, not through the Unit getter.
                value.Solution_Type = SolutionType;
            }

        }
    }
    /// <summary>
    /// A null value is stored, but the detail lines and image keep their previous content.
    /// </summary>
    public Solution Solution
    {
        get => (Solution)GetValue(SolutionProperty);
        set { 
            SetValue(SolutionProperty, value);
            if(value != null) {
                SolutionViewModel solutionViewModel = null;
                // The lookup runs off the UI thread; control changes are posted back to the main
                // thread because MAUI views must be touched there.
                Task.Run(() =>
                {
                    solutionViewModel = SolutionRepository.FindBySolution(value);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Cleared before refilling so that a reassigned Solution replaces the old
                        // lines instead of adding to them.
                        detailsStackLayout.Children.Clear();
                        if (solutionViewModel != null)
                        {
                            foreach (SolutionDetailLine solutionDetailLine in solutionViewModel.DetailLines)
                            {

                                // Header lines become bold labels; other lines become
                                // DynamicLineControlView items bound to the line.
                                if (!solutionDetailLine.IsHeader)
                                {
                                    var dynamicLineControlView = new DynamicLineControlView { SolutionDetailLine = solutionDetailLine };
                                    detailsStackLayout.Children.Add(dynamicLineControlView);
                                }
                                else
                                {
                                    detailsStackLayout.Children.Add(new Label { Text = solutionDetailLine.Text, FontAttributes = FontAttributes.Bold });
                                }
                            }
                        }
                    });
                });
                if(Solution != null && !String.IsNullOrEmpty(Solution.image_name))
                {
                    Task.Run(async () =>
                    {
                      
                                      // Solution images are cached under a fixed "solutions"
                                      // folder and downloaded only when no local file with that
                                      // name exists yet.
                                      string cacheFolder = FileSystem.AppDataDirectory + "/solutions";
                        string localFilePath = Path.Combine(cacheFolder, Solution.image_name);
                        if (!File.Exists(localFilePath))
                        {
                            await DownloadService.GetNavFile("/Solutions/" + Solution.image_name, cacheFolder, false);
                        }
                            MainThread.BeginInvokeOnMainThread(() => 
                            { 
                                // The source is set to the local path once the download call has
                                // returned, without checking that the file now exists.
                                implementationImage.Source = localFilePath;
                                    
                            });
                        
                    
                    });
                 }
                else
                {
                    // An empty source clears the previous solution's image when the new solution
                    // has no image name.
                    implementationImage.Source = "";
                }
              }
           }
    }
    /// <summary>
    /// Every item must be an Option, because Cast&lt;Option&gt; throws for any other item type.
    /// </summary>
    public List<object> PickerItemSource
    {
        get => (List<object>)GetValue(PickerItemSourceProperty);
        set { 
            SetValue(PickerItemSourceProperty, value);
            if(Unit != null && value != null)
            {
               var temp = value.Cast<Option>().ToList();
                // Find returns null when no option matches the status; the
                // PickerItemSourceSelected setter ignores null, so the previous selection stays.
                PickerItemSourceSelected = temp.Find(x => x.Code == Unit.Status);
            }
        }

    }

    /// <summary>
    /// The CLR setter drops null, but XAML bindings call SetValue directly and can still store
    /// null, so the null check in IsValidForNextPage stays relevant.
    /// </summary>
    public object PickerItemSourceSelected
    {
        get { return GetValue(PickerItemSourceSelectedProperty); }
        set { 
            if(value != null)
            {
                SetValue(PickerItemSourceSelectedProperty, value);
            }
        }
    }

    void Handle_SelectedIndexChanged(System.Object sender, System.EventArgs e)
    {
        // Only Option items update the status; other items, such as the default resource strings,
        // are ignored.
        if (picker != null && picker.SelectedItem != null && picker.SelectedItem.GetType() == typeof(Option)) 
        {
            var value = ((Option)picker.SelectedItem).Code;
            Unit.Status = value;
        }
    }

    public bool IsFullyCertified { get; set; }

    /// <summary>
    /// Returns at once while a help wizard is open. Nothing happens if the user answers Yes, or if
    /// Solution_Type holds a value the checks do not match (Equals is case-sensitive). Otherwise
    /// the help code and list depend on Solution_Type and IsFullyCertified.
    /// </summary>
    private async void help_Clicked(object sender, EventArgs e)
    {
        if (helpWizardPage != null)
        {
            return;
        }
        bool answer = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.SolutionAchievableQuestion, AppResources.Yes, AppResources.No);
        if (!answer)
        {
            if (String.IsNullOrWhiteSpace(Unit.Solution_Type))
            {
                // With no solution type yet, matching solutions open the alternatives list with
                // code "1"; with none, the not-certified list opens with "2" or "3".
                var bestPracticeSolutions = UnitWizardItemRepository.FindSolutions(Filters, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date, false);
                if (bestPracticeSolutions.Count == 0)
                {
                    if (IsFullyCertified)
                    {
                        ShowNotCertifiedSolutions("2");
                    }
                    else
                    {
                        ShowNotCertifiedSolutions("3");
                    }
                }
                else
                {
                    showAlternativeSolutions(bestPracticeSolutions, "1");
                }
            }
            else if (Unit.Solution_Type.Equals("ALTERNATIEF"))
            {
                // Both branches open help code "3".
                if (IsFullyCertified)
                {
                    ShowNotCertifiedSolutions("3");
                }
                else
                {
                    ShowNotCertifiedSolutions("3");
                }
            }
            else if (Unit.Solution_Type.Equals("BEST_PRACTICE"))
            {
                // Same lookup as the blank case, but with codes "6" and "7" instead.
                var bestPracticeSolutions = UnitWizardItemRepository.FindSolutions(Filters, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date, false);

                if (bestPracticeSolutions.Count == 0)
                {
                    if (IsFullyCertified)
                    {
                        ShowNotCertifiedSolutions("6");
                    }
                    else
                    {
                        ShowNotCertifiedSolutions("7");
                    }
                }
                else
                {
                    
                    showAlternativeSolutions(bestPracticeSolutions, "6");
                }

            }

        }
    }

    /// <summary>
    /// Builds the help wizard with its item list loaded lazily through LoadScrollView. Solution
    /// codes that SolutionRepository cannot resolve are skipped. A blank description is replaced in
    /// place by the title on the shared Solution object.
    /// </summary>
    private void showAlternativeSolutions(List<UnitWizardItemImplementationViewModel> bestPracticeSolutions, string helpCode)
    {
        helpWizardPage = new HelpWizardPage(helpCode, IsFullyCertified,"", AppResources.NoOption);
                
        // Must run after helpWizardPage is assigned, because the handler is attached to that
        // page's ListView.
        addListviewClickedHandler();

        helpWizardPage.LoadScrollView = () =>
        {
            StackLayout stackLayout = new();
            List<ImplementationViewModel> optionItems = new();
            foreach (var bestPracticeSolution in bestPracticeSolutions)
            {
                var solution = SolutionRepository.FindSolutionByCode(bestPracticeSolution.Solution_code);

                if (solution != null)
                {
                    if (String.IsNullOrWhiteSpace(solution.Solution_descripion))
                    {
                        solution.Solution_descripion = solution.Solution_Title;
                    }
                    ImplementationViewModel model = new();
                    model.SolutionDescription = solution.Solution_descripion ?? solution.Solution_Title;
                    model.UnitCode = bestPracticeSolution.unit_code;
                    model.SolutionCode = bestPracticeSolution.Solution_code;
                    model.start_unit_code = bestPracticeSolution.start_unit_code;
                    model.base_unit = bestPracticeSolution.base_unit;
                    model.Line_No = bestPracticeSolution.Line_No;
                    model.Unit_Type = bestPracticeSolution.Unit_Type;
                    model.Last_Base_Question = bestPracticeSolution.Last_Base_Question;
                    model.Solution = solution;
                    model.Solution_Quality = solution.Solution_Quality;
                    optionItems.Add(model);
                }
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {


                // The page may have closed while the list was being built; the field is null then,
                // so the list is dropped.
                if (helpWizardPage != null)
                {
                    helpWizardPage.ListView.ItemsSource = optionItems;
                }
            });
        };
        helpWizardPage.Disappearing += (e, s) =>
        {
            // Success is read before the field is cleared, because the captured field is the only
            // reference to the page.
            bool answer = helpWizardPage.Success;
            helpWizardPage = null;

            // Closing without a choice chains straight into the not-certified list: code "8" when
            // SolutionType is "BEST_PRACTICE", otherwise "3".
            if (answer == false)
            {
                if (!String.IsNullOrWhiteSpace(SolutionType) && SolutionType.Equals("BEST_PRACTICE"))
                {
                    ShowNotCertifiedSolutions("8");
                }
                else
                {
                    ShowNotCertifiedSolutions("3");
                }
            }
        };
        Navigation.PushModalAsync(helpWizardPage);
    }

    /// <summary>
    /// Non-null from the moment a help wizard is built until its Disappearing handler clears it;
    /// help_Clicked and the list loaders check it.
    /// </summary>
    HelpWizardPage helpWizardPage;

    /// <summary>
    /// The solution type searched is "UNIT" when any unit input of the transit is a base unit, else
    /// "BASEUNIT". The final lookup argument is true here, false in help_Clicked.
    /// </summary>
    public void ShowNotCertifiedSolutions(string helpCode)
    {
        helpWizardPage = new HelpWizardPage(helpCode, IsFullyCertified, AppResources.Close, AppResources.Other);

        addListviewClickedHandler();

        helpWizardPage.LoadScrollView = () =>
        {
            var bestPracticeSolutions = UnitWizardItemRepository.FindSolutionsByType(TransitInputViewModel.UnitsInputs.FindAll(x => x.Is_Baseunit).Count > 0 ? "UNIT" : "BASEUNIT", WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date, true);

            List<ImplementationViewModel> optionItems = new();
            foreach (var bestPracticeSolution in bestPracticeSolutions)
            {
                var solution = SolutionRepository.FindSolutionByCode(bestPracticeSolution.Solution_code);

                if (solution != null)
                {
                    if (String.IsNullOrWhiteSpace(solution.Solution_descripion))
                    {
                        solution.Solution_descripion = solution.Solution_Title;
                    }
                    ImplementationViewModel model = new();
                    model.SolutionDescription = solution.Solution_descripion ?? solution.Solution_Title;
                    model.UnitCode = bestPracticeSolution.unit_code;
                    model.SolutionCode = bestPracticeSolution.Solution_code;
                    model.start_unit_code = bestPracticeSolution.start_unit_code;
                    model.base_unit = bestPracticeSolution.base_unit;
                    model.Line_No = bestPracticeSolution.Line_No;
                    model.Unit_Type = bestPracticeSolution.Unit_Type;
                    model.Solution = solution;
                    // Unlike the alternatives list, a missing quality is stored as an empty
                    // string.
                    model.Solution_Quality = solution.Solution_Quality ?? "";
                    optionItems.Add(model);
                }
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (helpWizardPage != null)
                {
                    helpWizardPage.ListView.ItemsSource = optionItems;
                }
            });
        };
        // The field is cleared only after the awaited pop, so help_Clicked stays blocked until
        // that pop finishes. When nobody subscribes to HelpPressed, a cancelled page just clears
        // the field.
        helpWizardPage.Disappearing += async (e, s) =>
        {
            if (!helpWizardPage.Success && HelpPressed != null)
            {
                await this.Navigation.PopModalAsync();
                HelpPressed(this, "");
            }
            helpWizardPage = null;
        };
        Navigation.PushModalAsync(helpWizardPage);
    }

    private void addListviewClickedHandler()
    {
        // Tapping an item marks the page as successful, so neither Disappearing handler chains
        // another page or raises HelpPressed. The handler then replaces Unit and Solution and
        // closes the modal.
        helpWizardPage.ListView.ItemTapped += (sender, e) =>
        {
            var item = (ImplementationViewModel  )e.Item;
            SelectedImplementationViewModel = item;
            helpWizardPage.Success = true;

            // Status defaults to "N", else the first "UNITSTATUS" option; First throws if that
            // type has no options at all.
            var noStatus = OptionRepository.FindByType("UNITSTATUS").Find(x => x.Code == "N");
            if (noStatus == null)
            {
                noStatus = OptionRepository.FindByType("UNITSTATUS").First();
            }

            // With a UnitCode the new unit uses it as price code, with quantity 0 and Is_Baseunit
            // false. Without one it uses base_unit and quantity 1. Example: UnitCode blank and
            // base_unit "B1" gives UnitPriceCode "B1", Quantity 1, Is_Baseunit true.
            var newUnit = new UnitInput
            {
                Quantity = String.IsNullOrWhiteSpace(item.UnitCode) 
                    ? 1 
                    : 0,
                UnitPriceCode = !string.IsNullOrWhiteSpace(item.UnitCode)
                    ? item.UnitCode 
                    : item.base_unit,
                Status = noStatus.Code,
                Solution_Code = item.SolutionCode,
                Wizard_Line = item.Line_No,
                Wizard_LineSpecified = true,
                Unit_Type = item.Unit_Type,
                Is_Baseunit = String.IsNullOrWhiteSpace(item.UnitCode) && !String.IsNullOrWhiteSpace(item.base_unit),
                Pricebook_code = Unit.Pricebook_code,
                Pricebook_index_date = Unit.Pricebook_index_date,
                LocalGuid = Guid.NewGuid().ToString("N")
            };
            // The price-book values copied from the old Unit stay in place only when no matching
            // pricebook entry is found.
            UnitPricebook unitPricebook = UnitRepository.FindUnitPricebookByCode(newUnit.UnitPriceCode, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);
            if(unitPricebook != null)
            {
                newUnit.Pricebook_code = unitPricebook.Price_Book_Code;
                newUnit.Unit_description = unitPricebook.Description;
                newUnit.Pricebook_index_date = unitPricebook.Index_Date;
                newUnit.Unit_of_Measure = unitPricebook.Unit_of_Measure;
                newUnit.Unit_of_Measure_Description = unitPricebook.Unit_of_Measure_Description;
            }

            // Going through the property setters rebuilds the status picker and reloads the
            // solution details and image.
            Unit = newUnit;
            Solution = item.Solution;

                Navigation.PopModalAsync();
        };
    }

    /// <summary>
    /// Returns 0 for null, blank or unparseable text, since TryParse leaves 0 in its out argument
    /// on failure.
    /// </summary>
    private int parseStringToint(string s)
    {
        int i = 0;
        if (!String.IsNullOrWhiteSpace(s))
        {
            int.TryParse(s, out i);
        }
        return i;
    }

    /// <summary>
    /// Uses MediaPicker's photo picker; when the user cancels, it returns without any change. The
    /// copied photo is kept only if the rotation service reports it as landscape. In that case a
    /// new TransitPicture is recorded, or an existing one is updated, and a thumbnail is added.
    /// </summary>
    private async void showCameraForImage(TransitPicture transitPicture)
    {
        string cacheFolder = FileSystem.AppDataDirectory + "/" + (!string.IsNullOrWhiteSpace(WorksheetViewModel.LocalWorksheetPath) ? WorksheetViewModel.LocalWorksheetPath : "AlbelioCache/" + WorksheetViewModel.LocationCode);
        if (!Directory.Exists(cacheFolder))
        {
            Directory.CreateDirectory(cacheFolder);
        }

        // File name shape: stripped transit code, a local timestamp to the second, the unit price
        // code, then "-U.jpg". Two picks within the same second for the same unit give the same
        // name.
        string imageFileName = strip(TransitInputViewModel.Transit.Code) + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + Unit.UnitPriceCode + "-U.jpg";

        string localFilePath = Path.Combine(cacheFolder, imageFileName);

        var result = await MediaPicker.Default.PickPhotoAsync();
        if (result != null)
        {
            using (var sourceStream = await result.OpenReadAsync())
            {
                using (var localFileStream = File.OpenWrite(localFilePath))
                {
                    await sourceStream.CopyToAsync(localFileStream);
                }

                DependencyService.Get<IImageRotationService>().Rotate(localFilePath);
            }
        }
        else
            return;

        if (DependencyService.Get<IImageRotationService>().Rotate(localFilePath).IsLandscape == true)
        {

            // A new record is tied to the unit through Unit.LocalGuid and flagged as added and
            // needing to be sent.
            if (transitPicture == null)
            {
                transitPicture = new TransitPicture()
                {
                    Document_Type = "UNIT",
                    File = imageFileName,
                    LocalGuid = Guid.NewGuid().ToString("N"),
                    Transit = TransitInputViewModel.Transit.Code,
                    Creation_Date = DateTime.Now,
                    RecordStatus = LocalRecordStatus.ADDED,
                    SyncStatus = SyncStatus.NEEDS_SEND,
                    IsCopied = false,
                    UnitGuid = Unit.LocalGuid
                };
                TransitInputViewModel.Pictures.Add(transitPicture);
            }
            else
            {
                transitPicture.Creation_Date = DateTime.Now;
                transitPicture.File = imageFileName;
                transitPicture.IsCopied = false;
                // A picture already sent becomes UPDATED and one in ERROR goes back to ADDED;
                // other statuses are left unchanged.
                if (transitPicture.RecordStatus == LocalRecordStatus.SENT)
                {
                    transitPicture.RecordStatus = LocalRecordStatus.UPDATED;
                }
                if (transitPicture.RecordStatus == LocalRecordStatus.ERROR)
                {
                    transitPicture.RecordStatus = LocalRecordStatus.ADDED;
                }
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var image = new CachedImage() { Source = cacheFolder + "/" + transitPicture.File, Margin = new Thickness(2), };
                    image.HeightRequest = 90;
                    image.WidthRequest = 80;
                    // Unlike the thumbnails added in OnAppearing, these use a fixed 80-unit basis
                    // instead of a relative one.
                    FlexLayout.SetBasis(image, new FlexBasis(80, false));
                photoFlexLayout.Children.Insert(photoFlexLayout.Children.Count - 1, image);
            });
        }
        else
        {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Horizontal, AppResources.PhotoNotHorizontal, AppResources.Ok);
                });
        }
    }
    /// <summary>
    /// Removes parentheses and turns spaces into underscores. Example: "AB (3)" becomes "AB_3".
    /// Trim then removes only non-space whitespace at the ends.
    /// </summary>
    private string strip(string v)
    {
        string result = v;
        result = result.Replace("(", "");
        result = result.Replace(")", "");
        result = result.Replace(" ", "_");
        result = result.Trim();
        return result;
    }

    private void takeUnitPictureButton_Pressed(object sender, EventArgs e)
    {
         // Passing null always creates a new picture record rather than replacing an existing one.
         showCameraForImage(null);
    }
}
