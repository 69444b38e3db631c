/*
 * Runs the step-by-step modal wizard for entering or editing one transit inside a worksheet. On
 * its first appearance it builds an ordered list of step views on a background task, choosing the
 * steps from the transit's and the worksheet's data. It then switches to the main thread to wire
 * the cascading fire-resistance, category and construction pickers, add every view to the grid as
 * a pagination tab and reopen the last saved step. The transit and worksheet view models are
 * shared with every step view, so edits land directly in them. Page changes, the save button, the
 * done step and the back button all lead to saveAndAddTransit, which broadcasts the worksheet for
 * saving; finishing also books item lines for the transit's units.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Transits;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class NewTransitWizardPage : ContentPage
{
    /// <summary>
    /// False when an option with code DISABLE_REFERENCE exists. In that case the transit-number
    /// step is left out and the QR step stores the scanned code as the reference instead.
    /// </summary>
    private bool showNumberPage = true;
    /// <summary>
    /// Step views in tab order. OnAppearing fills the list on a background task and addPagesToGrid
    /// moves it into the grid on the main thread. Indexes into this list also decide which step
    /// Last_Step restores.
    /// </summary>
    private List<IAlbelioPaginationPage> viewsToBeAdd = new List<IAlbelioPaginationPage>();

    /// <summary>
    /// Only hooks up events; the wizard steps are built in OnAppearing. WorksheetViewModel and
    /// TransitInputViewModel may therefore be set after construction, but they must be set before
    /// the page appears.
    /// </summary>
    public NewTransitWizardPage()
    {
        InitializeComponent();
        // Every page change stores progress, so leaving the wizard partway through keeps the
        // transit and its last step.
        paginationBarBar.PageSelectedChanged += (sender, e) => { saveAndAddTransit(); };
        // Closing asks for confirmation and leaves without saving. OnClosing is raised before the
        // modal is popped.
        paginationBarBar.OnClosePressed += async (sender, e) =>
        {
            var retVal = await DisplayAlert(AppResources.Close, AppResources.SureToGoBack, AppResources.Yes, AppResources.No);
            if (retVal)
            {
                this.OnClosing?.Invoke(this, EventArgs.Empty);
                await Navigation.PopModalAsync();
            }
        };

        // The header label acts as a link to the transit definition once OnAppearing has found
        // one.
        albelioHeader.MessageLabelPressed += (sender, e) =>
        {
            if (transitDef != null)
                showTransitDef();
        };
    }

    /// <summary>
    /// Registers the transit in the worksheet and asks, through the worksheet_ready_for_save
    /// message, for the worksheet to be saved. Nothing happens for a worksheet that already has a
    /// number unless its status is Definite. Nothing happens either for a transit without a code,
    /// so a transit joins the worksheet only once it has a code.
    /// </summary>
    private void saveAndAddTransit()
    {
        if (!string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No) && WorksheetViewModel.Worksheet.Transmission_Status != Transmission_Status.Definite)
            return;
        if (!string.IsNullOrEmpty(TransitInputViewModel.Transit.Code))
        {
            // The Contains check keeps repeated saves from adding the same view model twice.
            if (!WorksheetViewModel.Transits.Contains(TransitInputViewModel))
                WorksheetViewModel.Transits.Add(TransitInputViewModel);
            // Last_Step counts steps without the QR step. When the QR step was shown it occupies
            // one tab ahead of the rest, so step 5 on the bar is stored as 4.
            TransitInputViewModel.Transit.Last_Step = qrPageVisible ? paginationBarBar.CurrentStep - 1 : paginationBarBar.CurrentStep;

            // Only NotFinished moves to NotSynchronized; every other record status is left as it
            // is.
            if (TransitInputViewModel.Transit.RecordStatus == LocalRecordStatus.NotFinished)
                TransitInputViewModel.Transit.RecordStatus = LocalRecordStatus.NotSynchronized;

            // An attached marker is switched to RECOVER whenever the transit is saved here.
            if (TransitInputViewModel.Marker != null)
                TransitInputViewModel.Marker.MarkerState = MarkerState.RECOVER;
            MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
        }
    }

    /// <summary>
    /// Shared with every step view. OnAppearing reads it without a null check, so it must be set
    /// before the page appears.
    /// </summary>
    public WorksheetViewModel WorksheetViewModel { get; set; }

    /// <summary>
    /// The transit being edited, shared with every step view; it is added to
    /// WorksheetViewModel.Transits on the first save with a code.
    /// </summary>
    public TransitInputViewModel TransitInputViewModel { get; set; }

    /// <summary>
    /// Definition found by transit code and location at the end of the first OnAppearing. It stays
    /// null when none is found, which keeps the header link inactive.
    /// </summary>
    public TransitDef transitDef;

    /// <summary>
    /// Set once the QR step is added, that is when the transit had no code as the wizard opened; it
    /// shifts Last_Step down by one.
    /// </summary>
    bool qrPageVisible = false;
    /// <summary>
    /// Guards the one-time build. Later appearances, for example after a modal page on top closes,
    /// only refresh the pagination bar.
    /// </summary>
    bool isAppeared = false;
    /// <summary>
    /// The first call starts the build on a background task and returns at once, leaving the
    /// loading label visible. The order in which views are added below is the tab order, so moving
    /// a block changes which step every stored Last_Step points to.
    /// </summary>
    protected override void OnAppearing()
    {
        if (!isAppeared)
        {
            // A numbered or Definite worksheet shows Close on the save button.
            if (!string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No) || WorksheetViewModel.Worksheet.Transmission_Status == Transmission_Status.Definite)
            {
                saveButton.Text = AppResources.Close;
            }

            isAppeared = true;
            Task.Run(() =>
            { 
                try
                {
                    // Read before any step is built, because both the QR step and the number step
                    // depend on it.
                    showNumberPage = OptionRepository.FindByCode("DISABLE_REFERENCE") == null;
                    var plans = LocationComponentRepository.FindPlansBySl(WorksheetViewModel.LocationCode);

                    TransitWizardLocationPageView tw = null;
                    // The location step appears only when the worksheet's location has plans. Its
                    // PlanSelected handler is wired near the end, once the floor and room steps
                    // exist.
                    if (plans.Count > 0)
                    {
                        tw = new TransitWizardLocationPageView();
                        tw.WorksheetViewModel = WorksheetViewModel;
                        tw.TransitInputViewModel = TransitInputViewModel;

                        addViewtoGrid(tw);
                    }

                    // A transit that already has a code skips scanning, so the QR step exists only
                    // for transits without one.
                    if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Code))
                    {
                        qrPageVisible = true;

                        TransitWizardQRPageView tq = new TransitWizardQRPageView();
                        tq.TransitInputViewModel = TransitInputViewModel;
                        // Without the number step, the scanned code has to serve as the reference
                        // as well.
                        tq.StoreCodeAsReference = !showNumberPage;

                        addViewtoGrid(tq);
                        // Scanning a code that is already in use shows an alert.
                        tq.CodeExists += async (sender, e) => {
                            await DisplayAlert(AppResources.QRCode, AppResources.CodeAlreadyInUse, AppResources.Ok); 
                        };
                    }

                    TransitWizardPhotoPageView photoBeforTransitWizardPage = new TransitWizardPhotoPageView();
                    photoBeforTransitWizardPage.DocumentType = "BEFORE";
                    photoBeforTransitWizardPage.Worksheet = WorksheetViewModel;
                    photoBeforTransitWizardPage.TransitInputViewModel = TransitInputViewModel;
                    photoBeforTransitWizardPage.ButtonTitle = AppResources.TakeBeforePhoto;
                    addViewtoGrid(photoBeforTransitWizardPage);

                    // The transit-number step takes numeric input and writes straight into
                    // Transit.Reference.
                    if (showNumberPage)
                    {
                        var numberTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                        {
                            QuestionDescription = AppResources.General,
                            QuestionTitle = AppResources.TransitNumber,
                            QuestionInput = TransitInputViewModel.Transit.Reference,
                            Edited = (obj) => { TransitInputViewModel.Transit.Reference = obj; }
                        };
                        // Runs each time the step shows, so the placeholder reflects the highest
                        // reference stored for the location at that moment: the HighestNumber
                        // text, a space, then that reference. No placeholder is set while the
                        // transit has its own reference or the location has none.
                        numberTransitWizardQuestionPageView.UpdateOnAppearing = () =>
                        {
                            if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Reference))
                            {
                                var lastref = TransitRepository.LastReference(WorksheetViewModel.LocationCode);
                                if (!string.IsNullOrWhiteSpace(lastref))
                                {
                                    numberTransitWizardQuestionPageView.Placeholder = AppResources.HighestNumber + " " + lastref;
                                }
                            }
                        };
                        numberTransitWizardQuestionPageView.SetKeyboard(Keyboard.Numeric);
                        addViewtoGrid(numberTransitWizardQuestionPageView);
                    }

                    // Floor suggestions combine values already used on this service order's
                    // transits with the configured VERDIEPING options. Distinct drops repeats, so
                    // a value such as 1 that is in both lists appears once. Answers are capped at
                    // 49 characters.
                    var mergedOptions = TransitRepository.FindOptionsBySo("Floor", WorksheetViewModel.Service_Order_No);
                    mergedOptions.AddRange(OptionRepository.FindByType("VERDIEPING").Select(x => x.textvalue).ToList());

                    var floorTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                    {
                        QuestionDescription = AppResources.General,
                        QuestionTitle = AppResources.Floor,
                        QuestionInput = TransitInputViewModel.Transit.Floor,
                        Options = mergedOptions.Distinct().ToList(),
                        MaxAnswerLength = 49,
                        Edited = (obj) => { TransitInputViewModel.Transit.Floor = obj; }
                    };
                    addViewtoGrid(floorTransitWizardQuestionPageView);


                    // Room suggestions are built the same way, from service-order values plus the
                    // RUIMTE options, with the same 49-character cap.
                    var mergedOptions2 = TransitRepository.FindOptionsBySo("Room", WorksheetViewModel.Service_Order_No);
                    mergedOptions2.AddRange(OptionRepository.FindByType("RUIMTE").Select(x => x.textvalue).ToList());
                    var roomTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                    {
                        QuestionDescription = AppResources.General,
                        QuestionTitle = AppResources.Room,
                        QuestionInput = TransitInputViewModel.Transit.Room,
                        MaxAnswerLength = 49,
                        Options = mergedOptions2.Distinct().ToList(),
                        Edited = (obj) => { TransitInputViewModel.Transit.Room = obj; }
                    };
                    addViewtoGrid(roomTransitWizardQuestionPageView);

                    // The indication step appears only when the worksheet defines transit
                    // indications. Its title is the generic Indication text unless a logbook extra
                    // field of type INDICATIE supplies a caption.
                    if (WorksheetViewModel.TransitIndications.Count > 0)
                    {
                        string titleIndication = AppResources.Indication;
                        var extraFieldIndication = WorksheetViewModel.ExtraFieldsLogbook.FindAll(x => x.Type.Equals("INDICATIE")).FirstOrDefault();
                        if (extraFieldIndication != null)
                            titleIndication = extraFieldIndication.Caption;

                        var indicationTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                        {
                            QuestionDescription = AppResources.General,
                            QuestionTitle = titleIndication,
                            SelectedPickerItem = WorksheetViewModel.TransitIndications.Find(x => x.Code == TransitInputViewModel.Transit.Indication),
                            PickerItemSource = WorksheetViewModel.TransitIndications.Select(x => (object)x).ToList(),
                        };
                        addViewtoGrid(indicationTransitWizardQuestionPageView);
                        // Only the chosen indication's code is stored on the transit.
                        indicationTransitWizardQuestionPageView.PickerChanged += obj => TransitInputViewModel.Transit.Indication = ((TransitIndication)obj).Code;
                    }

                    // Each optional extra step appears only when a logbook extra field's type
                    // contains EXTRA1 (EXTRA2 for the next block). The first match supplies the
                    // title, and a null stored value starts as an empty answer.
                    var extraField1 = WorksheetViewModel.ExtraFieldsLogbook.FindAll(x => x.Type.Contains("EXTRA1")).FirstOrDefault();
                    if (extraField1 != null)
                    {
                        var extraTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                        {
                            QuestionDescription = AppResources.General,
                            QuestionTitle = extraField1.Caption,
                            Required = false,
                            MaxAnswerLength = 49,
                            QuestionInput = TransitInputViewModel.Transit.Extra1 ?? "",
                            Edited = (obj) => { TransitInputViewModel.Transit.Extra1 = obj; }
                        };
                        addViewtoGrid(extraTransitWizardQuestionPageView);
                    }

                    var extraField2 = WorksheetViewModel.ExtraFieldsLogbook.FindAll(x => x.Type.Contains("EXTRA2")).FirstOrDefault();
                    if (extraField2 != null)
                    {
                        var extraTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                        {
                            QuestionDescription = AppResources.General,
                            QuestionTitle = extraField2.Caption,
                            Required = false,
                            MaxAnswerLength = 49,
                            QuestionInput = TransitInputViewModel.Transit.Extra2 ?? "",
                            Edited = (obj) => { TransitInputViewModel.Transit.Extra2 = obj; }
                        };
                        addViewtoGrid(extraTransitWizardQuestionPageView);
                    }

                    // Declared here because the main-thread block below attaches their
                    // PickerChanged handlers. They stay null when the category-explained view is
                    // used instead.
                    TransitWizardQuestionPageView fireDelayTransitWizardQuestionPageView = null;
                    TransitWizardQuestionPageView constructionTypeCategoryTransitWizardQuestionPageView = null;
                    TransitWizardQuestionPageView constructionTypeTransitWizardQuestionPageView = null;
                    // The three cascading pickers are built when the transit has no Original_Code
                    // or no construction category yet. Otherwise a TransitCategoryExplainedView
                    // takes their place.
                    if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Original_Code)
                        || string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Construction_Category_Full))
                    {
                        // Fire-resistance choices come from the worksheet's price book at its
                        // index date. The stored selection is matched by the integer Entry parsed
                        // from Fire_Retardancy_FactorFull, and a blank value gives no selection.
                        var fireDelays = UnitWizardItemRepository.FindDistict("Fire_retardancy_factor", WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

                        fireDelayTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                        {
                            QuestionDescription = AppResources.General,
                            QuestionTitle = AppResources.FireResistance,
                            SelectedPickerItem = string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull) ? null : fireDelays.Find(x => x.Entry == parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull)),
                            PickerItemSource = fireDelays.Select(x => (object)x).ToList(),
                        };
                        addViewtoGrid(fireDelayTransitWizardQuestionPageView);

                        // Categories are filtered by the chosen fire factor. The filter value is 0
                        // when Fire_Retardancy_Factor is blank, and otherwise the parsed
                        // Fire_Retardancy_FactorFull entry.
                        List<UnitWizardItemDistictViewModel> constructionTypeCategories = UnitWizardItemRepository
                            .FindDistictBy("Contruction_Category",
                            new List<KeyValuePair<string, int>>
                            {
                                new KeyValuePair<string, int>("Fire_retardancy_factor", string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Fire_Retardancy_Factor) ? 0 : parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull)),
                            },
                            WorksheetViewModel.Worksheet.Price_Book_Code,
                            WorksheetViewModel.Worksheet.Price_Book_Index_Date);
                        constructionTypeCategoryTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                        {
                            QuestionDescription = AppResources.General,
                            QuestionTitle = "Constructie categorie",
                            SelectedPickerItem = string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Construction_Category_Full) ? null : constructionTypeCategories.Find(x => x.Entry == parseStringToint(TransitInputViewModel.Transit.Construction_Category_Full)),
                            PickerItemSource = constructionTypeCategories.Select(x => (object)x).ToList(),
                        };
                        addViewtoGrid(constructionTypeCategoryTransitWizardQuestionPageView);

                        // Construction parts are filtered by both the fire factor and the
                        // category, each 0 when its field is blank. The picker handlers apply the
                        // same filters again later.
                        List<UnitWizardItemDistictViewModel> constructionTypes = UnitWizardItemRepository
                            .FindDistictBy("Constuction_Part",
                            new List<KeyValuePair<string, int>>
                            {
                                new KeyValuePair<string, int>
                                    ("Fire_retardancy_factor", string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Fire_Retardancy_Factor) ? 0 : parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull)),
                                new KeyValuePair<string, int>(
                                    "Contruction_Category",
                                    string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Construction_Category_Full) ? 0 : parseStringToint(TransitInputViewModel.Transit.Construction_Category_Full))
                            },
                            WorksheetViewModel.Worksheet.Price_Book_Code,
                            WorksheetViewModel.Worksheet.Price_Book_Index_Date);
                        constructionTypeTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                        {
                            QuestionDescription = AppResources.General,
                            QuestionTitle = AppResources.Construction,
                            SelectedPickerItem = string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.ConstructionFull) ? null : constructionTypes.Find(x => x.Entry == parseStringToint(TransitInputViewModel.Transit.ConstructionFull)),
                            PickerItemSource = constructionTypes.Select(x => (object)x).ToList(),
                        };
                        addViewtoGrid(constructionTypeTransitWizardQuestionPageView);
                    }
                    else
                    {
                        TransitCategoryExplainedView w = new TransitCategoryExplainedView();
                        w.Worksheet = WorksheetViewModel;
                        w.Transit = TransitInputViewModel;
                        addViewtoGrid(w);
                    }

                    // A transit without Original_Code gets the units step, which shows buttons
                    // only on an unnumbered worksheet. A transit with Original_Code gets the
                    // copy-units step instead.
                    if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Original_Code))
                    {
                        TransitWizardUnitsPage wp = new TransitWizardUnitsPage();
                        wp.WorksheetViewModel = WorksheetViewModel;
                        wp.Transit = TransitInputViewModel;
                        wp.ShowButtons = string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No);
                        addViewtoGrid(wp);
                    }
                    else
                    {
                        var wp = new TransitWizardCopyUnitsPage();
                        wp.WorksheetViewModel = WorksheetViewModel;
                        wp.Transit = TransitInputViewModel;
                        addViewtoGrid(wp);
                    }

                    var additionsWizard = new TransitWizardAdditionsPage();
                    additionsWizard.WorksheetViewModel = WorksheetViewModel;
                    additionsWizard.Transit = TransitInputViewModel;
                    // Same rule as the units step: buttons are shown only while the worksheet has
                    // no number.
                    additionsWizard.ShowButtons = string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No);
                    addViewtoGrid(additionsWizard);

                    // The comment step is optional and writes straight into Transit.Comment.
                    var commentQuestionTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
                    {
                        QuestionDescription = AppResources.General,
                        QuestionTitle = AppResources.Comment,
                        Required = false,
                        QuestionInput = TransitInputViewModel.Transit.Comment,
                        Edited = (obj) => { TransitInputViewModel.Transit.Comment = obj; }
                    };
                    addViewtoGrid(commentQuestionTransitWizardQuestionPageView);

                    // Its properties are set after it is added. This works because addViewtoGrid
                    // only records the reference, and nothing reads the view until addPagesToGrid.
                    TransitWizardPhotoPageView photoAfterTransitWizardPage = new TransitWizardPhotoPageView();
                    addViewtoGrid(photoAfterTransitWizardPage);
                    photoAfterTransitWizardPage.ButtonTitle = AppResources.TakeAfterPhoto;
                    photoAfterTransitWizardPage.DocumentType = "AFTER";
                    photoAfterTransitWizardPage.Worksheet = WorksheetViewModel;
                    photoAfterTransitWizardPage.TransitInputViewModel = TransitInputViewModel;

                    // The Senbased step appears only for a Senbased worksheet that has a group.
                    // Within that, it appears only for a transit with no line number yet or one
                    // that already carries a Senbased group.
                    if (WorksheetViewModel.IsSenbased && !string.IsNullOrWhiteSpace(WorksheetViewModel.SenbasedGroup))
                    {
                        if (TransitInputViewModel.Transit.Line_No == 0 || !string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.SenbasedGroup))
                        {
                            var senbasedTransitWizardQuestionPageView = new TransitSenbasedPageView();
                            senbasedTransitWizardQuestionPageView.Transit = TransitInputViewModel;
                            senbasedTransitWizardQuestionPageView.Worksheet = WorksheetViewModel;
                            addViewtoGrid(senbasedTransitWizardQuestionPageView);
                        }
                    }

                    var transitWizardIsDonePageView = new TransitWizardIsDonePageView()
                    {
                        Edited = (x) =>
                        {
                            // Finishing requires at least one AFTER photo. Without one, an alert
                            // shows and the status is left unchanged. Otherwise the answer sets
                            // Finished or InProgress and saves, which also closes the wizard.
                            if (x)
                            {
                                if (TransitInputViewModel.Pictures.FindAll(p => !string.IsNullOrWhiteSpace(p.Document_Type) && p.Document_Type == "AFTER").Count == 0)
                                {
                                    DisplayAlert(AppResources.NoPhotos, AppResources.NoPhotosMessage, AppResources.Ok);
                                    return;
                                }
                            }
                            TransitInputViewModel.Transit.Status = x ? TransitStatus.Finished : TransitStatus.InProgress;
                            saveTransit();
                        }
                    };
                    addViewtoGrid(transitWizardIsDonePageView);

                    // Picking a plan fills floor and room from it only where those answers are
                    // still blank, so values already typed are kept.
                    if (tw != null)
                    {
                        tw.PlanSelected += (sender, selectedPlan) =>
                        {
                            if (string.IsNullOrWhiteSpace(floorTransitWizardQuestionPageView.QuestionInput))
                                floorTransitWizardQuestionPageView.QuestionInput = selectedPlan.Floor ?? "";
                            if (string.IsNullOrWhiteSpace(roomTransitWizardQuestionPageView.QuestionInput))
                                roomTransitWizardQuestionPageView.QuestionInput = selectedPlan.Room ?? "";
                        };
                    }

                    // Handlers and grid changes run on the main thread. The same condition as
                    // above is checked again, so the three picker views are non-null here.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Original_Code)
                            || string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Construction_Category_Full))
                        {
                            // Choosing a fire factor stores its display text and entry number,
                            // queries the categories again and reloads the category picker. The
                            // current category stays selected only if it is still in the new list,
                            // because Find returns null otherwise.
                            fireDelayTransitWizardQuestionPageView.PickerChanged = (p => {
                                TransitInputViewModel.Transit.Fire_Retardancy_Factor = p.ToString();
                                TransitInputViewModel.Transit.Fire_Retardancy_FactorFull = ((UnitWizardItemDistictViewModel)p).Entry.ToString();

                                var constructionTypeCategories = UnitWizardItemRepository
                                    .FindDistictBy("Contruction_Category",
                                    new List<KeyValuePair<string, int>>
                                    {
                                        new KeyValuePair<string, int>("Fire_retardancy_factor", parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull)),
                                    },
                                    WorksheetViewModel.Worksheet.Price_Book_Code,
                                    WorksheetViewModel.Worksheet.Price_Book_Index_Date);


                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    constructionTypeCategoryTransitWizardQuestionPageView.SelectedPickerItem = string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Construction_Category_Full) ? null : constructionTypeCategories.Find(x => x.Entry == parseStringToint(TransitInputViewModel.Transit.Construction_Category_Full));
                                    constructionTypeCategoryTransitWizardQuestionPageView.PickerItemSource = constructionTypeCategories.Select(x => (object)x).ToList();
                                });

                            });

                            // Category changes ignore anything that is not a
                            // UnitWizardItemDistictViewModel, including null. A real choice stores
                            // its text and entry, then refreshes the construction parts filtered
                            // by fire factor and category.
                            constructionTypeCategoryTransitWizardQuestionPageView.PickerChanged = (p => {
                                if (p != null && p.GetType() == typeof(UnitWizardItemDistictViewModel))
                                {
                                    TransitInputViewModel.Transit.Construction_Category = p.ToString();
                                    TransitInputViewModel.Transit.Construction_Category_Full = ((UnitWizardItemDistictViewModel)p).Entry.ToString();

                                    var constructionTypes = UnitWizardItemRepository
                                        .FindDistictBy("Constuction_Part",
                                        new List<KeyValuePair<string, int>>
                                        {
                                            new KeyValuePair<string, int>("Fire_retardancy_factor", parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull)),
                                    new KeyValuePair<string, int>(
                                        "Contruction_Category",
                                        parseStringToint(TransitInputViewModel.Transit.Construction_Category_Full))
                                        },
                                        WorksheetViewModel.Worksheet.Price_Book_Code,
                                        WorksheetViewModel.Worksheet.Price_Book_Index_Date);


                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        // As with categories, the current construction stays
                                        // selected only if it is present in the refreshed list.
                                        constructionTypeTransitWizardQuestionPageView.SelectedPickerItem = string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.ConstructionFull) ? null : constructionTypes.Find(x => x.Entry == parseStringToint(TransitInputViewModel.Transit.ConstructionFull));
                                        constructionTypeTransitWizardQuestionPageView.PickerItemSource = constructionTypes.Select(x => (object)x).ToList();
                                    });
                                }
                            });
                            // The last picker has no dependent pickers; it only stores the
                            // construction's text and entry.
                            constructionTypeTransitWizardQuestionPageView.PickerChanged = (p => {
                                if (p != null && p.GetType() == typeof(UnitWizardItemDistictViewModel))
                                {
                                    TransitInputViewModel.Transit.Construction = p.ToString();
                                    TransitInputViewModel.Transit.ConstructionFull = ((UnitWizardItemDistictViewModel)p).Entry.ToString();
                                }
                            });
                        }
                        // Views reach the grid only here, on the main thread, after all of them
                        // are listed.
                        addPagesToGrid();

                        loadingLabel.IsVisible = false;
                        // A Last_Step above 1 means there is progress to restore. When an AFTER
                        // photo exists and the done step is in the list, the target becomes one
                        // past the after-photo step's zero-based index. For example, index 12
                        // gives 13, which replaces the stored step.
                        if (TransitInputViewModel.Transit.Last_Step > 1)
                        {
                            if (TransitInputViewModel.Transit.Last_Step > 1)
                            {
                                var hasAfterPhoto = TransitInputViewModel.Pictures.Any(x => x.Document_Type == "AFTER");
                                var ind = viewsToBeAdd.IndexOf(transitWizardIsDonePageView);
                                if (hasAfterPhoto && ind > 0)
                                {
                                    var lastIndex = viewsToBeAdd.LastIndexOf(photoAfterTransitWizardPage);
                                    TransitInputViewModel.Transit.Last_Step = lastIndex + 1;
                                }
                            }

                            paginationBarBar.OpenPage(TransitInputViewModel.Transit.Last_Step);
                        }
                        else
                        {
                            // With nothing to restore, the bar starts normally.
                            paginationBarBar.OnAppearing();
                        }
                    });
                }
                catch(Exception e)
                {
                    // A failure before the main-thread block is queued is only logged. In that
                    // case no steps are added and the loading label stays visible.
                    ErrorService.Add("NewTransitWizardPage, onappearing", e.ToString());
                }
                // Runs whether or not building failed. Only a transit without Original_Code looks
                // up its definition, and an Inspection status turns the header message into the
                // link handled in the constructor.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Original_Code))
                    {
                        this.transitDef = TransitRepository.FindDefByCodeAndLocation(TransitInputViewModel.Transit.Code, WorksheetViewModel.LocationCode);
                        if (transitDef != null)
                        {
                            if (transitDef.Status == TransitStatus.Inspection)
                                albelioHeader.MessageLabel = "Toon inspectie!";
                        }
                    }
                });

            });
            // Returns so the first appearance does not also call OnAppearing on the bar while it
            // is still empty.
            return;
        }
        // Later appearances only notify the pagination bar.
        paginationBarBar.OnAppearing();
    }

    /// <summary>
    /// Returns 0 for blank input and also for text TryParse rejects, since TryParse sets x to 0 on
    /// failure: "7" gives 7, "abc" gives 0.
    /// </summary>
    private int parseStringToint(string s)
    {
        int x = 0;
        if (!string.IsNullOrWhiteSpace(s))
            int.TryParse(s, out x);
        return x;
    }

    /// <summary>
    /// Only records the view; it reaches the grid in addPagesToGrid, which runs on the main thread.
    /// </summary>
    private void addViewtoGrid(IAlbelioPaginationPage page)
    {
        viewsToBeAdd.Add(page);
    }
    /// <summary>
    /// Every page goes into row 3, hidden; the pagination bar controls which one is visible. The
    /// cast assumes every IAlbelioPaginationPage is a View.
    /// </summary>
    private void addPagesToGrid()
    {
        foreach (var page in viewsToBeAdd)
        {
            (page as View).IsVisible = false;
            Grid.SetRow(page as View, 3);
            grid.Children.Add(page as View);
            // Each tab wraps its page, so tab positions follow the order of viewsToBeAdd.
            paginationBarBar.AddTab(new AlbelioPagination()
            {
                View = page,
            });
        }
    }

    /// <summary>
    /// Takes the same path as the back button and the done step.
    /// </summary>
    private void saveButton_Clicked(object sender, EventArgs e)
    {
        saveTransit();
    }

    /// <summary>
    /// Saves and closes. A transit without a code shows an alert and the page stays open. For a
    /// Finished transit it first books item lines for the units and stamps every unfinished unit as
    /// finished now. Then saveAndAddTransit broadcasts the worksheet, the modal pop is started
    /// without awaiting, and OnClosing is raised.
    /// </summary>
    private void saveTransit()
    {
        if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Code))
        {
            DisplayAlert(AppResources.QRCode, AppResources.NoCode, AppResources.Ok);
            return;
        }
        // Called for its effect on the current step; the returned value is not used, so saving
        // continues either way.
        paginationBarBar.SelectedPage.View.IsValidForNextPage();
        TransitInputViewModel.Transit.Last_Step = qrPageVisible ? paginationBarBar.CurrentStep - 1 : paginationBarBar.CurrentStep;

        if (TransitInputViewModel.Transit.RecordStatus == LocalRecordStatus.NotFinished)
            TransitInputViewModel.Transit.RecordStatus = LocalRecordStatus.NotSynchronized;

        if (TransitInputViewModel.Transit.Status == TransitStatus.Finished)
        {
            // addProducts runs before the units are stamped and checks ProductsPlaced rather than
            // Finished. Units that are already finished but were never booked therefore still get
            // lines.
            addProducts();

            foreach (var item in TransitInputViewModel.UnitsInputs.FindAll(x => !x.Finished))
            {
                item.Finished = true;
                item.Date_Finished = DateTime.Now;
                if (item.RecordStatus == LocalRecordStatus.NotFinished)
                    item.RecordStatus = LocalRecordStatus.NotSynchronized;
            }
        }

        saveAndAddTransit();

        Navigation.PopModalAsync();
        this.OnClosing?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler OnClosing;

    /// <summary>
    /// Returning true stops the system from popping the page, because saveTransit pops it instead.
    /// Without a code, the alert shows and the page stays.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        saveTransit();
        return true;
    }

    /// <summary>
    /// Books item lines for each unit input not yet booked, that is with ProductsPlaced 0. For
    /// every budget line of the unit's price-book entry, budget quantity times unit quantity is
    /// added to the worksheet's line for that item, which is created as New if absent. For example,
    /// budget 2 times unit 3 adds 6, taking an existing 4 to 10.
    /// </summary>
    private void addProducts()
    {
        foreach (var usi in TransitInputViewModel.UnitsInputs.FindAll(x => x.ProductsPlaced == 0))
        {
            var budget = InternalBudgetLineRepository.FindUnitPricebookByCode(usi.UnitPriceCode, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);
            foreach (var budgetLine in budget)
            {
                var prodLineadded = WorksheetViewModel.ItemLines.Find(x => x.Item_No == budgetLine.Item_No);
                if (prodLineadded == null)
                {
                    var product = ProductRepository.FindByNo(budgetLine.Item_No);
                    // Items with no matching product are skipped and get no line.
                    if (product != null)
                    {
                        WorksheetViewModel.ItemLines.Add(new FSWItemLine()
                        {
                            RecordStatus = LocalRecordStatus.New,
                            Item_No = budgetLine.Item_No,
                            Unit_of_Measure = product.Base_Unit_of_Measure,
                            Quantity = budgetLine.Quantity * usi.Quantity
                        });
                    }
                }
                else
                {
                    prodLineadded.Quantity = prodLineadded.Quantity + (budgetLine.Quantity * usi.Quantity);
                    // A stored line is marked changed; a line not stored yet stays New, so the
                    // save adds it.
                    if (prodLineadded.RecordStatus == LocalRecordStatus.Original)
                        prodLineadded.RecordStatus = LocalRecordStatus.NotSynchronized;
                }
            }

            // Marks the unit as booked with the number of budget lines, so a later finish does not
            // add its items again. A unit with no budget lines stays at 0 and is looked up again
            // next time.
            usi.ProductsPlaced = budget.Count;
        }
    }
    /// <summary>
    /// Opens the help-unit page for the transit. It reuses the first unit that is not a TOESLAG
    /// type and has a comment; otherwise it builds a new unit with quantity 1 from the first OVERIG
    /// wizard item in the price book. When the help page disappears, the worksheet is broadcast for
    /// saving and the bar moves to moveStepforward.
    /// </summary>
    private void showHelp(string breakdown, int moveStepforward)
    {
        var help = TransitInputViewModel.UnitsInputs.Find(x => !x.Unit_Type.Contains("TOESLAG") && !string.IsNullOrEmpty(x.Comment));
        if (help == null)
        {
            var helpUnit = UnitWizardItemRepository.FindFirstByType("OVERIG", WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);
            if (helpUnit != null)
            {
                // A breakdown longer than two characters loses its last two, so "12, " becomes
                // "12". Shorter strings are kept as they are.
                if (!string.IsNullOrWhiteSpace(breakdown) && breakdown.Length > 2)
                    breakdown = breakdown.Substring(0, breakdown.Length - 2);
                var unitPricebook = UnitRepository.FindUnitPricebookByCode(helpUnit.unit_code, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);
                // The new-unit help page is built and pushed on the main thread; the branch that
                // reuses an existing unit pushes directly.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var newUnitTransitWizardHelpPage = new NewUnitHelpPage()
                    {
                        Transit = TransitInputViewModel,
                        Unit = new UnitInput()
                        {
                            Quantity = 1,
                            UnitPriceCode = helpUnit.unit_code,
                            Status = "N",
                            Solution_Code = helpUnit.Solution_code,
                            Question_Sequence = breakdown ?? "",
                            GuidReference = TransitInputViewModel.Transit.LocalGuid,
                            RecordStatus = LocalRecordStatus.New,
                            SyncStatus = SyncStatus.New,
                            Pricebook_code = unitPricebook.Price_Book_Code,
                            Unit_description = unitPricebook.Description,
                            Pricebook_index_date = unitPricebook.Index_Date,
                            Unit_of_Measure = unitPricebook.Unit_of_Measure,
                            Unit_of_Measure_Description = unitPricebook.Unit_of_Measure_Description,
                            Unit_Type = helpUnit.Unit_Type
                        }
                    };
                    newUnitTransitWizardHelpPage.Disappearing += (x, k) => {
                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
                        paginationBarBar.MoveToPage(moveStepforward);
                    };
                    Navigation.PushModalAsync(newUnitTransitWizardHelpPage);
                });
            }
            else
                Application.Current.MainPage.DisplayAlert(AppResources.Deviation, AppResources.NoHelpUnit, AppResources.Ok);
        }
        else
        {
            var newUnitWizardHelpPage = new NewUnitHelpPage()
            {
                Transit = TransitInputViewModel,
                Unit = help
            };
            newUnitWizardHelpPage.Disappearing += (x, k) => {
                MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
                paginationBarBar.MoveToPage(moveStepforward);
            };
            Navigation.PushModalAsync(newUnitWizardHelpPage);
        }
    }

    /// <summary>
    /// Non-null while the definition page is open. It blocks a second push from repeated header
    /// taps and is cleared when that page disappears.
    /// </summary>
    TransitPage openTransitPage;
    /// <summary>
    /// Shows the transit definition in a TransitPage limited to inspection, with the worksheet's
    /// service order attached. It does nothing when there is no definition or one is already open.
    /// </summary>
    public void showTransitDef()
    {
        if (transitDef != null && openTransitPage == null)
        {
            openTransitPage = new TransitPage();
            openTransitPage.ViewType = TransitPageViewType.OnlyInspection;
            openTransitPage.ServiceOrder = ServiceOrderRepository.FindBySo(WorksheetViewModel.Service_Order_No);

            TransitDefViewModel tvm = new TransitDefViewModel();
            tvm.Transit = this.transitDef;
            
            openTransitPage.Transit = tvm;
            openTransitPage.Disappearing += (sender2, e2) => {
                openTransitPage = null;
            };

            Navigation.PushModalAsync(openTransitPage);
        }
    }
}
