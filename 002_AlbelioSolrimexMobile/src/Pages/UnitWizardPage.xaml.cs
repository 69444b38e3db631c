/*
 * Runs a step-by-step wizard that narrows an ordered list of key/integer filters until the unit
 * wizard repository returns solutions, then turns the chosen implementation into a UnitInput added
 * to or updated on TransitInputViewModel. On its first appearance the page seeds the filters from
 * the transit, then from the previous unit or the unit being improved. It adds an implementation
 * list view and an info view as the last two tabs. createQuestions then inserts one question page
 * before them for each further Question_n/Answer_n pair. Going back removes that pair from the
 * shared list. Saving writes the list into Question_Sequence through generateBreakdown and pops
 * the modal page.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Transits;
using AlbelioTranslations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Albelio.Solrimex.Mobile.Pages
{
    using Api = Albelio.Solrimex.Api;
    /// <summary>
    /// Wizard page used to create or improve a transit seal
    /// </summary>
    public partial class UnitWizardPage : ContentPage
    {
        /// <summary>
        /// List of matching implementations; it stays the second-to-last tab, so question pages are
        /// inserted before it.
        /// </summary>
        TransitWizardImplementationsPageView transitWizardImplementationView;
        /// <summary>
        /// Ordered filters shared with the info view: the three transit values at indexes 0 to 2,
        /// then Question_n/Answer_n pairs. generateBreakdown relies on this order, and
        /// createQuestions numbers the next question from how many Question_ keys it holds.
        /// </summary>
        List<KeyValuePair<string, int>> filters;
        /// <summary>
        /// Detail view for the selected implementation; it is the last tab and holds the Unit that
        /// Handle_Clicked saves.
        /// </summary>
        TransitWizardImplementationDynamicInfoPageView transitWizaradImplementationInfoView;
        /// <summary>
        /// Tab entry for the info view, kept so the tab object exists beside the view.
        /// </summary>
        AlbelioPagination transitWizaradImplementationPagination;

        /// <summary>
        /// The transit input view model
        /// </summary>
        public TransitInputViewModel TransitInputViewModel { get; set; }

        /// <summary>
        /// The unit input that should be overwritten 
        /// </summary>
        public UnitInput UnitInput { get; set; }

        /// <summary>
        /// The worksheet view model
        /// </summary>
        public WorksheetViewModel WorksheetViewModel { get; set; }

        /// <summary>
        /// The given answers to prefillin
        /// </summary>
        public string GivenAnswersToPrefillin { get; set; }

        /// <summary>
        /// OnAppearing can run again when the page shows once more, so this flag limits filter
        /// seeding and view creation to the first time.
        /// </summary>
        private bool isAppeared = false;

        /// <summary>
        /// The help clicked
        /// </summary>
        public event EventHandler<string> HelpPressed;

        /// <summary>
        /// The page closed
        /// </summary>
        public event EventHandler PageClosed;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitWizardPage"/> class.
        /// </summary>
        public UnitWizardPage()
        {
            // InitializeComponent must run first, because the handlers below use paginationBarBar
            // and the later setup uses grid, both created by the XAML.
            InitializeComponent();
            filters = new List<KeyValuePair<string, int>>();

            // Question tabs are inserted with Data set to their Question_n filter pair, and the
            // handler treats a non-null e as that pair. The tab's view and tab are removed before
            // the filters are trimmed.
            paginationBarBar.OnBackPressed += (sender, e) =>
            {
                if (e != null)
                {

                    grid.Children.Remove(((AlbelioPagination)sender).View);
                    paginationBarBar.RemoveTab((AlbelioPagination)sender);

                    var filter = (KeyValuePair<string, int>)e;
                    // Dropping Question_n and its Answer_n lowers the count createQuestions uses,
                    // so the next question asked is number n again.
                    removePairedFilter(filter.Key);
                }
            };

            paginationBarBar.OnClosePressed += async (sender, e) =>
            {
                // The page closes only when the user confirms the alert; answering No leaves the
                // wizard as it is.
                if (await DisplayAlert(AppResources.Close, AppResources.SureToGoBack, AppResources.Yes, AppResources.No))
                {
                    // PageClosed is raised before the pop, on the main thread, because navigation
                    // must run there after the awaited alert.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        PageClosed?.Invoke(this, EventArgs.Empty);
                        Navigation.PopModalAsync(true);
                    });
                }
            };

        }

        /// <summary>
        /// Called when the page appears
        /// </summary>
        protected override void OnAppearing()
        {
            // Seeding happens once, so the filters gathered on later steps are not overwritten
            // when the page reappears.
            if (!isAppeared)
            {
                isAppeared = true;



                // parseStringToint turns an empty or non-numeric value into 0, so this entry is
                // added at index 0 in every case.
                filters.Add(new KeyValuePair<string, int>("Fire_retardancy_factor", parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull)));
                // Category and part fall back to the fixed value 8888880 when the transit field is
                // blank, so indexes 1 and 2 are filled either way.
                if (!string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Construction_Category_Full))
                {
                    filters.Add(new KeyValuePair<string, int>("Contruction_Category", parseStringToint(TransitInputViewModel.Transit.Construction_Category_Full)));
                }
                else
                {
                    filters.Add(new KeyValuePair<string, int>("Contruction_Category", 8888880));
                }
                if (!string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.ConstructionFull))
                {
                    filters.Add(new KeyValuePair<string, int>("Constuction_Part", parseStringToint(TransitInputViewModel.Transit.ConstructionFull)));
                }
                else
                {
                    filters.Add(new KeyValuePair<string, int>("Constuction_Part", 8888880));
                }
                // With no unit to improve, earlier answers are reused from the last original unit,
                // or else from TransitInputViewModel.LastUnit, so the user does not answer the
                // base questions again.
                if (UnitInput == null)
                {

                    // LastOrDefault takes the last original unit in UnitsInputs order, or null
                    // when none has that Copy_Status.
                    var lastAddedUnit = TransitInputViewModel.UnitsInputs.FindAll(x => x.Copy_Status == Api.Copy_Status.Original_Unit_of_Copy).LastOrDefault();
                    // Question_Sequence holds three leading transit values followed by
                    // question,answer pairs, so a value without a comma has no pairs to read.
                    if (lastAddedUnit != null && !string.IsNullOrWhiteSpace(lastAddedUnit.Question_Sequence) && lastAddedUnit.Question_Sequence.Contains(","))
                    {
                        // Only 1 to 9 base questions are reused here; Last_Base_Question of 0, or
                        // 10 and above, adds no pairs.
                        if (lastAddedUnit.Last_Base_Question > 0 && lastAddedUnit.Last_Base_Question < 10)
                        {
                            // For "5,7,9,101,201,102,202" with Last_Base_Question 2, this adds
                            // Question_1=101, Answer_1=201, Question_2=102 and Answer_2=202.
                            // int.Parse throws FormatException on any entry that is not an
                            // integer.
                            var questionBreakDown = lastAddedUnit.Question_Sequence.Split(',');
                            var amountOfQuestions = lastAddedUnit.Last_Base_Question;
                            var index = 3;
                            for (int i = 0; i < amountOfQuestions; i++)
                            {
                                // The bound (i * 2) + 4 < Length makes sure that index + 1 is
                                // inside the array. Pairs that Last_Base_Question counts but the
                                // sequence does not hold after the three leading values are skipped.
                                if ((i * 2) + 4 < questionBreakDown.Length)
                                {
                                    filters.Add(new KeyValuePair<string, int>("Question_" + (i + 1), int.Parse(questionBreakDown[(index)])));
                                    filters.Add(new KeyValuePair<string, int>("Answer_" + (i + 1), int.Parse(questionBreakDown[(index + 1)])));
                                }
                                // Each pair takes two entries, so index moves to the next question
                                // entry.
                                index += +2;
                            }
                        }
                    }
                    else if (TransitInputViewModel.LastUnit != null && TransitInputViewModel.LastUnit.Last_Base_Question > 0 && TransitInputViewModel.LastUnit.Last_Base_Question < 8)
                    {
                        // Each block below adds pair n when lastBaseQuestion is at least n, so a
                        // value of 3 adds pairs 1, 2 and 3 in that order.
                        var lastBaseQuestion = TransitInputViewModel.LastUnit.Last_Base_Question;


                        //We hebben geen laaste unit gevonden om dat de herhaalde gebruikt kan worden

                        if (lastBaseQuestion > 0)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_1", TransitInputViewModel.LastUnit.Question_1));
                            filters.Add(new KeyValuePair<string, int>("Answer_1", TransitInputViewModel.LastUnit.Answer_1));
                        }
                        if (lastBaseQuestion > 1)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_2", TransitInputViewModel.LastUnit.Question_2));
                            filters.Add(new KeyValuePair<string, int>("Answer_2", TransitInputViewModel.LastUnit.Answer_2));
                        }
                        if (lastBaseQuestion > 2)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_3", TransitInputViewModel.LastUnit.Question_3));
                            filters.Add(new KeyValuePair<string, int>("Answer_3", TransitInputViewModel.LastUnit.Answer_3));
                        }
                        if (lastBaseQuestion > 3)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_4", TransitInputViewModel.LastUnit.Question_4));
                            filters.Add(new KeyValuePair<string, int>("Answer_4", TransitInputViewModel.LastUnit.Answer_4));
                        }
                        if (lastBaseQuestion > 4)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_5", TransitInputViewModel.LastUnit.Question_5));
                            filters.Add(new KeyValuePair<string, int>("Answer_5", TransitInputViewModel.LastUnit.Answer_5));
                        }
                        if (lastBaseQuestion > 5)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_6", TransitInputViewModel.LastUnit.Question_6));
                            filters.Add(new KeyValuePair<string, int>("Answer_6", TransitInputViewModel.LastUnit.Answer_6));
                        }
                        if (lastBaseQuestion > 6)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_7", TransitInputViewModel.LastUnit.Question_7));
                            filters.Add(new KeyValuePair<string, int>("Answer_7", TransitInputViewModel.LastUnit.Answer_7));
                        }
                        if (lastBaseQuestion > 7)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_8", TransitInputViewModel.LastUnit.Question_8));
                            filters.Add(new KeyValuePair<string, int>("Answer_8", TransitInputViewModel.LastUnit.Answer_8));
                        }
                        if (lastBaseQuestion > 8)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_9", TransitInputViewModel.LastUnit.Question_9));
                            filters.Add(new KeyValuePair<string, int>("Answer_9", TransitInputViewModel.LastUnit.Answer_9));
                        }
                        if (lastBaseQuestion > 9)
                        {
                            filters.Add(new KeyValuePair<string, int>("Question_10", TransitInputViewModel.LastUnit.Question_10));
                            filters.Add(new KeyValuePair<string, int>("Answer_10", TransitInputViewModel.LastUnit.Answer_10));
                        }
                    }
                }
                else
                {
                    //Als er een unit is meegegeven om te verbeteren dan met die unit beginnen.

                    string[] questionBreakDown = UnitInput.Question_Sequence.Split(',');
                    // When improving a unit, all of its stored pairs are reloaded, not just its
                    // base questions. For 7 entries, (7 - 3) / 2 = 2 pairs; an odd trailing entry
                    // is dropped by the integer division.
                    var amountOfQuestions = (questionBreakDown.Length - 3) / 2;
                    var index = 3;
                    for (int i = 0; i < amountOfQuestions; i++)
                    {
                        if ((i * 2) + 3 <= questionBreakDown.Length)
                        {
                            // With amountOfQuestions derived from the length, index + 1 stays
                            // below Length; for 7 entries the last pair read is at indexes 5 and
                            // 6.
                            filters.Add(new KeyValuePair<string, int>("Question_" + (i + 1), int.Parse(questionBreakDown[(index)])));
                            filters.Add(new KeyValuePair<string, int>("Answer_" + (i + 1), int.Parse(questionBreakDown[(index + 1)])));
                        }
                        index += +2;
                    }


                }

                // The list view is added before the info view, so the info view ends up as the
                // last tab and question pages go in front of both.
                transitWizardImplementationView = new TransitWizardImplementationsPageView();
                addViewtoGrid(transitWizardImplementationView);
                paginationBarBar.AddTab(new AlbelioPagination() { View = transitWizardImplementationView});

                // Choosing an implementation fills the info view first, then jumps straight to the
                // last tab.
                transitWizardImplementationView.ImplementationSelected += (sender, e) =>
                {
                    loadSolutionInInfoView(e);
                    paginationBarBar.OpenLastPageWithoutLoading();
                };

                transitWizaradImplementationInfoView = new TransitWizardImplementationDynamicInfoPageView();
                addViewtoGrid(transitWizaradImplementationInfoView);
                transitWizaradImplementationPagination =new AlbelioPagination() { View = transitWizaradImplementationInfoView};

                paginationBarBar.AddTab(transitWizaradImplementationPagination);

                // The same list instance is handed over, so filters added or removed later by this
                // page are visible to the info view.
                transitWizaradImplementationInfoView.Filters = filters;
                transitWizaradImplementationInfoView.TransitInputViewModel = TransitInputViewModel;
                // WorksheetViewModel may be null at this point, but createQuestions and
                // loadSolutionInInfoView read its Worksheet without a check, so callers set it
                // before the page appears.
                if (WorksheetViewModel != null)
                {
                    transitWizaradImplementationInfoView.IsFullyCertified = WorksheetViewModel.Is_Fully_Certified;
                    transitWizaradImplementationInfoView.WorksheetViewModel = WorksheetViewModel;
                }

                // This adds the delegates subscribed to HelpPressed at this moment; handlers
                // attached to the page afterwards are not forwarded.
                transitWizaradImplementationInfoView.HelpPressed += HelpPressed;

                // This asks the first open question, or loads the solutions at once when the
                // seeded filters already leave no question.
                createQuestions();
            }
            else
            {
                // On later appearances, only the pagination bar is told the page showed again.
                paginationBarBar.OnAppearing();
            }

        }



        /// <summary>
        /// Prepares the Unit shown in the info view: it reuses UnitInput when improving, or builds
        /// a new unit, then copies the implementation codes and the pricebook details onto it.
        /// </summary>
        private void loadSolutionInInfoView(ImplementationViewModel implementation)
        {
            transitWizaradImplementationInfoView.SelectedImplementationViewModel = implementation;
            transitWizaradImplementationInfoView.Filters = filters;
            // The info view also receives the solution found for the code; the code does not stop
            // here when none is found.
            var solution = SolutionRepository.FindSolutionByCode(implementation.SolutionCode);
            transitWizaradImplementationInfoView.Solution = solution;

            //probeer de oude unit in te laden
            var unit = UnitInput;
            if (unit == null)
            {

                // With no UnitCode the base unit is used: Quantity becomes 1 and Is_Baseunit is
                // set when base_unit is present. With a UnitCode, Quantity starts at 0. LocalGuid
                // is a fresh 32-digit hex string.
                unit = new UnitInput()
                {
                    Quantity = string.IsNullOrWhiteSpace(implementation.UnitCode) ? 1 : 0,
                    Status = "",
                    Is_Baseunit = string.IsNullOrWhiteSpace(implementation.UnitCode) && !string.IsNullOrWhiteSpace(implementation.base_unit),
                    LocalGuid = System.Guid.NewGuid().ToString("N")
                };

            }

            // A blank UnitCode falls back to base_unit for the price code; this is the code used
            // by the lookup below and by the check in Handle_Clicked.
            unit.UnitPriceCode = !string.IsNullOrWhiteSpace(implementation.UnitCode) ? implementation.UnitCode : implementation.base_unit;
            unit.Solution_Code = implementation.SolutionCode;
            unit.Wizard_Line = implementation.Line_No;
            unit.Wizard_LineSpecified = true;
            unit.Unit_Type = implementation.Unit_Type;


            // The worksheet's price book and the date part of its index date select the pricebook
            // entry.
            var pricebookDetails = UnitRepository.FindUnitPricebookByCode(unit.UnitPriceCode, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date.Date);

            if (pricebookDetails != null)
            {
                unit.Pricebook_code = pricebookDetails.Price_Book_Code;
                unit.Unit_description = pricebookDetails.Description;
                unit.Pricebook_index_date = pricebookDetails.Index_Date;
                unit.Unit_of_Measure = pricebookDetails.Unit_of_Measure;
                unit.Unit_of_Measure_Description = pricebookDetails.Unit_of_Measure_Description;
            }
            else
            {
                // The alert is not awaited, so the unit is still handed to the view below, without
                // pricebook fields.
                Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.UnitPriceBook, AppResources.PriceBookForUnitNotFound.Replace("{UnitNumber}", implementation.UnitCode), AppResources.Ok);
            }


            // When improving, this is the same UnitInput object passed in, so the changes above
            // apply to it directly.
            transitWizaradImplementationInfoView.Unit = unit;

        }

        /// <summary>
        /// Sets k to v and returns the new pair, which createQuestions stores as tab Data. A pair
        /// already in the list at index 2 or higher is replaced in place; one at index 0 or 1, or a
        /// new key, is appended.
        /// </summary>
        private KeyValuePair<string, int> addFilter(string k, int v)
        {
            // List.Find returns default(KeyValuePair) when nothing matches, and its null Key is
            // the not-found test used below.
            var key = filters.Find(x => x.Key == k);

            int location = 0;
            if (key.Key != null)
            {
                var oldkey = filters.Find(x => x.Key == k);
                location = filters.IndexOf(oldkey);
                filters.Remove(oldkey);
            }

            var item = new KeyValuePair<string, int>(k, v);
            if (location > 1)
            {
                // For [F, C, P, Question_1, Answer_1], addFilter("Answer_1", 5) removes the pair
                // at index 4 and inserts the new one at 4, so the pair order is kept.
                filters.Insert(location, item);
            }
            else
            {
                filters.Add(item);
            }
            return item;

        }


        /// <summary>
        /// Removes the paired filter.
        /// </summary>
        /// <param name="k">The key.</param>
        private void removePairedFilter(string k)
        {
            // Removes the first filter with key k, if any; a missing key is ignored.
            var key = filters.Find(x => x.Key == k);
            if (key.Key != null)
            {
                var oldkey = filters.Find(x => x.Key == k);
                filters.Remove(oldkey);
            }
            // The answer key is derived by text replacement, so "Question_3" also removes
            // "Answer_3".
            var answerField = k.Replace("Question", "Answer");
            var key2 = filters.Find(x => x.Key == answerField);
            if (key2.Key != null)
            {
                var oldkey2 = filters.Find(x => x.Key == answerField);
                filters.Remove(oldkey2);
            }
        }

        /// <summary>
        /// Creates the questions and the solutions
        /// </summary>
        private void createQuestions()
        {
            //Lets check how many Quesiton filter we have so far

            var amountofQuestions = filters.FindAll(x => x.Key.ToLower().Contains("question_")).Count;

            //Load Questions in the are maximaly 10 question acces
            var questions = new List<UnitWizardItemDistictViewModel>();

            // Keys are matched without case. With Question_1 and Question_2 present, the next keys
            // are Question_3 and Answer_3. At 10 questions no lookup runs, the list stays empty,
            // and the solutions branch below is taken.
            var questionKey = "Question_";
            var answerKey = "Answer_";
            if (amountofQuestions < 10)
            {
                questionKey = "Question_" + (amountofQuestions + 1);
                answerKey = "Answer_" + (amountofQuestions + 1);

                var stopwatch = new System.Diagnostics.Stopwatch();

                stopwatch.Start();
                // The first distinct item found for the next question key under the current
                // filters decides whether another question is asked.
                questions = UnitWizardItemRepository.FindDistictBy(questionKey, filters, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);
                stopwatch.Stop();
            }

            //Als wij geen vervolg vraag hebben dan gaan we kijken hoeveel oplossingen we hebben.

            var question = questions.FirstOrDefault();
            // A first item with Entry above 0 is another question. Anything else, including no
            // lookup, moves on to finding solutions.
            if (question != null && question.Entry > 0)
            {
                // Question_n is added before the answers are looked up, so the answer lookup is
                // narrowed by this question as well.
                var newFilter = addFilter(questionKey, question.Entry);


                var answersForQuestion = UnitWizardItemRepository.FindDistictBy(answerKey, filters, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);
                UnitWizardItemDistictViewModel newUnitFound = null;
                // GivenAnswersToPrefillin uses the Question_Sequence layout, so the matching
                // answer can be preselected.
                if (!string.IsNullOrWhiteSpace(GivenAnswersToPrefillin))
                {
                    var answers = GivenAnswersToPrefillin.Split(',');
                    // Three leading values plus two per answered question, plus one, point at the
                    // answer. With one question already answered: 3 + 2 + 1 = 6, which is Answer_2
                    // in "a,b,c,Q1,A1,Q2,A2".
                    var indexInAnswers = (3 + ((amountofQuestions) * 2)) + 1;
                    if (indexInAnswers < answers.Length)
                    {
                        // int.Parse throws FormatException on an entry that is not an integer; a
                        // value with no matching answer leaves nothing preselected.
                        var answer = int.Parse(answers[indexInAnswers]);
                        System.Console.WriteLine($"Search for entry: {answer} in {GivenAnswersToPrefillin}");
                        var unitFound = answersForQuestion.Find(x => x.Entry == answer);
                        if (unitFound != null)
                        {
                            System.Console.WriteLine($"Possible answer: {unitFound.Entry} {unitFound.Text}");
                            newUnitFound = unitFound;
                        }
                    }


                }
                // The picker lists the answers; picking one sets Answer_n through addFilter, so a
                // second pick replaces the first.
                var newPage = new TransitWizardQuestionPageView()
                {

                    QuestionDescription = AppResources.UnitChoice,
                    QuestionTitle = question.ToString(),
                    SelectedPickerItem = newUnitFound,
                    PickerItemSource = answersForQuestion.Select(x => (object)x).ToList(),
                    ShowPrefllinOption = !string.IsNullOrWhiteSpace(GivenAnswersToPrefillin) && newUnitFound != null,
                    PickerChanged = (object obj) =>
                    {
                        addFilter(answerKey, ((UnitWizardItemDistictViewModel)obj).Entry);
                    },
                    HelpButtonVisible = true,
                    HelpClicked = async () =>
                    {
                        // If ShowYesNo returns false, the wizard opens the last tab and shows
                        // solutions that are not certified; if it returns true, the info view's
                        // SolutionType is set instead.
                        if (!await HelpMessageHelper.ShowYesNo("4", WorksheetViewModel.Is_Fully_Certified))
                        {
                            if (WorksheetViewModel.Is_Fully_Certified)
                            {
                                paginationBarBar.OpenLastPageWithoutLoading();
                                transitWizaradImplementationInfoView.ShowNotCertifiedSolutions("5");
                            }
                            else
                            {
                                paginationBarBar.OpenLastPageWithoutLoading();
                                transitWizaradImplementationInfoView.ShowNotCertifiedSolutions("5");
                            }
                        }
                        else
                        {
                            transitWizaradImplementationInfoView.SolutionType = "BEST_PRACTICE";
                        }

                    }
                };

                // Each question page triggers the next createQuestions call when the user moves
                // on, so the pages form a chain that ends in the solutions branch.
                newPage.OnValidatingToNextPage += (object sender, EventArgs e) =>
                {
                    createQuestions();
                };

                // The same index, taken before the tab is inserted, is used for the grid and the
                // tab, which places the new page just before the list and info views.
                insertViewtoGrid(newPage, paginationBarBar.AmountOfPages - 2);

                paginationBarBar.InsertTab(new AlbelioPagination() { View = newPage, Data = newFilter }, paginationBarBar.AmountOfPages - 2);


            }
            else
            {
                // With no further question, all solutions matching the filters and the worksheet's
                // price book are fetched.
                var unitSolutMatchingTransitInfo = UnitWizardItemRepository.FindSolutions(filters, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

                // PageStep is 2 when exactly one match comes back and 1 otherwise; the zero case
                // below sets it back to 1.
                paginationBarBar.PageStep = unitSolutMatchingTransitInfo.Count == 1 ? 2 : 1;
                var solutions = new List<ImplementationViewModel>();
                foreach (var result in unitSolutMatchingTransitInfo)
                {
                    // Results whose solution code has no stored solution are dropped, so solutions
                    // can be shorter than the results.
                    var solution = SolutionRepository.FindSolutionByCode(result.Solution_code);
                    if (solution != null)
                    {
                        var implementation = new ImplementationViewModel();
                        // The title is used when the description is null; a null quality becomes
                        // an empty string.
                        implementation.SolutionDescription = solution.Solution_descripion ?? solution.Solution_Title;
                        implementation.UnitCode = result.unit_code;
                        implementation.SolutionCode = result.Solution_code;
                        implementation.start_unit_code = result.start_unit_code;
                        implementation.base_unit = result.base_unit;
                        implementation.Line_No = result.Line_No;
                        implementation.Unit_Type = result.Unit_Type;
                        implementation.Last_Base_Question = result.Last_Base_Question;
                        implementation.Solution_Quality = solution.Solution_Quality ?? "";
                        solutions.Add(implementation);

                    }

                }

                // A single solution goes straight into the info view; several fill the list view
                // for the user to choose from.
                if (solutions.Count == 1)
                {
                    loadSolutionInInfoView(solutions.First());
                }
                else if (solutions.Count == 0)
                {
                    paginationBarBar.PageStep = 1;
                    // The alert is not awaited, so the method returns while it shows.
                    Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Solution, AppResources.SolutionNotFound, AppResources.Ok);
                }
                else
                {
                    transitWizardImplementationView.LoadSolutions(solutions);
                }
            }


        }

        /// <summary>
        /// Adds the view to grid.
        /// </summary>
        /// <param name="page">The page.</param>
        private void addViewtoGrid(View page)
        {
            // Every wizard view shares grid row 3, column 0, so they stack in one cell.
            Grid.SetRow(page, 3);
            Grid.SetColumn(page, 0);
            grid.Children.Add(page);
        }

        /// <summary>
        /// Insert the view to grid.
        /// </summary>
        /// <param name="page">The page.</param>
        private void insertViewtoGrid(View page, int index)
        {
            // Only the row is set here, so the view takes the grid's default column 0; the index
            // is a position in grid.Children.
            Grid.SetRow(page, 3);
            grid.Children.Insert(index, page);
        }

        /// <summary>
        /// Handles the Clicked event of the SaveSaveActionButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled on success, because the page closes. It is enabled again
            // on each failure path.
            saveButton.IsEnabled = false;

            // Saving needs a selected implementation and a unit with a price code; otherwise the
            // NoUnitSelected alert is shown.
            if (transitWizaradImplementationInfoView.SelectedImplementationViewModel != null && transitWizaradImplementationInfoView.Unit != null && transitWizaradImplementationInfoView.Unit.UnitPriceCode != null)
            {
                if (!transitWizaradImplementationInfoView.IsValidForNextPage())
                {
                    saveButton.IsEnabled = true;
                    await DisplayAlert(AppResources.Units, AppResources.AmountOrStatusNotFilled, AppResources.Ok);
                    return;
                }


                // The unit list changes run on a worker task; only the navigation at the end is
                // sent back to the main thread.
                await Task.Run(() =>
                {
                    // Base and start units are only added for a new unit; when improving, only the
                    // unit itself is updated below.
                    if (UnitInput == null)
                    {
                        // Eerst de referentie toevoegen die uitgehaald moet worden voor deze oplossing
                        // Extra toevoegen is: de basis-unit als begin-unit is niet echt relevant 
                        if (!string.IsNullOrEmpty(transitWizaradImplementationInfoView.SelectedImplementationViewModel.base_unit) &&
                             transitWizaradImplementationInfoView.SelectedImplementationViewModel.base_unit != transitWizaradImplementationInfoView.Unit.UnitPriceCode &&
                             TransitInputViewModel.BaseUnitInput == null)

                        {
                            // A unit with the same price code that is already in the list is
                            // reused, not added again.
                            var baseUnitInput = TransitInputViewModel.UnitsInputs.Find(x => x.UnitPriceCode == transitWizaradImplementationInfoView.SelectedImplementationViewModel.base_unit);
                            if (baseUnitInput == null)
                            {
                                // The new base unit takes its status, solution, wizard line and
                                // unit type from the selection and the edited unit. It is inserted
                                // at index 0, ahead of all other units.
                                baseUnitInput = new UnitInput()
                                {
                                    Quantity = 1,
                                    UnitPriceCode = transitWizaradImplementationInfoView.SelectedImplementationViewModel.base_unit,
                                    Status = transitWizaradImplementationInfoView.Unit.Status,
                                    Solution_Code = transitWizaradImplementationInfoView.SelectedImplementationViewModel.SolutionCode,
                                    GuidReference = TransitInputViewModel.Transit.LocalGuid,
                                    RecordStatus = Api.LocalRecordStatus.New,
                                    SyncStatus = Api.SyncStatus.NeedsToBeSynced,
                                    Wizard_Line = transitWizaradImplementationInfoView.SelectedImplementationViewModel.Line_No,
                                    Wizard_LineSpecified = true,
                                    Unit_Type = transitWizaradImplementationInfoView.SelectedImplementationViewModel.Unit_Type
                                };
                                baseUnitInput.Is_Baseunit = true;
                                TransitInputViewModel.UnitsInputs.Insert(0, baseUnitInput);
                                TransitInputViewModel.BaseUnitInput = baseUnitInput;

                                // As in loadSolutionInInfoView, the pricebook details are only
                                // copied when an entry is found.
                                var pricebookDetails2 = UnitRepository.FindUnitPricebookByCode(baseUnitInput.UnitPriceCode, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

                                if (pricebookDetails2 != null)
                                {
                                    baseUnitInput.Pricebook_code = pricebookDetails2.Price_Book_Code;
                                    baseUnitInput.Unit_description = pricebookDetails2.Description;
                                    baseUnitInput.Pricebook_index_date = pricebookDetails2.Index_Date;
                                    baseUnitInput.Unit_of_Measure = pricebookDetails2.Unit_of_Measure;
                                    baseUnitInput.Unit_of_Measure_Description = pricebookDetails2.Unit_of_Measure_Description;
                                }

                                // The base unit gets the same sequence as the main unit, built
                                // from the filters as they are now.
                                var baseQuestionBreakdown = generateBreakdown();
                                baseUnitInput.Question_Sequence = baseQuestionBreakdown;

                            }
                            else if (TransitInputViewModel.BaseUnitInput == null)
                            {
                                // An existing unit with the base code only becomes BaseUnitInput
                                // when none is set yet.
                                if (baseUnitInput != null)
                                {
                                    TransitInputViewModel.BaseUnitInput = baseUnitInput;
                                }

                            }

                        }

                        // The start unit is added only when its code differs from the edited
                        // unit's code and no unit with that code exists yet.
                        if (!string.IsNullOrEmpty(transitWizaradImplementationInfoView.SelectedImplementationViewModel.start_unit_code) &&
                             transitWizaradImplementationInfoView.SelectedImplementationViewModel.start_unit_code != transitWizaradImplementationInfoView.Unit.UnitPriceCode
                            )
                        {
                            var beginUnitInput = TransitInputViewModel.UnitsInputs.Find(x => x.UnitPriceCode == transitWizaradImplementationInfoView.SelectedImplementationViewModel.start_unit_code);
                            if (beginUnitInput == null)
                            {
                                beginUnitInput = new UnitInput()
                                {
                                    Quantity = 1,
                                    UnitPriceCode = transitWizaradImplementationInfoView.SelectedImplementationViewModel.start_unit_code,
                                    Status = transitWizaradImplementationInfoView.Unit.Status,
                                    Solution_Code = transitWizaradImplementationInfoView.SelectedImplementationViewModel.SolutionCode,
                                    GuidReference = TransitInputViewModel.Transit.LocalGuid,
                                    RecordStatus = Api.LocalRecordStatus.New,
                                    SyncStatus = Api.SyncStatus.NeedsToBeSynced,
                                    Wizard_Line = transitWizaradImplementationInfoView.SelectedImplementationViewModel.Line_No,
                                    Wizard_LineSpecified = true,
                                    Unit_Type = transitWizaradImplementationInfoView.SelectedImplementationViewModel.Unit_Type

                                };

                                var pricebookDetails3 = UnitRepository.FindUnitPricebookByCode(beginUnitInput.UnitPriceCode, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

                                if (pricebookDetails3 != null)
                                {
                                    beginUnitInput.Pricebook_code = pricebookDetails3.Price_Book_Code;
                                    beginUnitInput.Unit_description = pricebookDetails3.Description;
                                    beginUnitInput.Pricebook_index_date = pricebookDetails3.Index_Date;
                                    beginUnitInput.Unit_of_Measure = pricebookDetails3.Unit_of_Measure;
                                    beginUnitInput.Unit_of_Measure_Description = pricebookDetails3.Unit_of_Measure_Description;
                                }


                                // Appended here, so it comes before the main unit that is added
                                // further down.
                                TransitInputViewModel.UnitsInputs.Add(beginUnitInput);

                            }
                        }

                    }

                    // Records the three transit values and every answered pair, so the next run
                    // can prefill from this unit.
                    var questionBreakdown = generateBreakdown();

                    transitWizaradImplementationInfoView.Unit.Question_Sequence = questionBreakdown;
                    // GuidReference ties the unit to its transit through the transit's LocalGuid.
                    transitWizaradImplementationInfoView.Unit.GuidReference = TransitInputViewModel.Transit.LocalGuid;


                    if (UnitInput == null)
                    {
                        // Only new units are marked for syncing and added; an improved unit is
                        // already in the list and is changed in place.
                        transitWizaradImplementationInfoView.Unit.RecordStatus = Api.LocalRecordStatus.New;
                        transitWizaradImplementationInfoView.Unit.SyncStatus = Api.SyncStatus.NeedsToBeSynced;
                        transitWizaradImplementationInfoView.Unit.Unit_Type = transitWizaradImplementationInfoView.SelectedImplementationViewModel.Unit_Type;
                        TransitInputViewModel.UnitsInputs.Add(transitWizaradImplementationInfoView.Unit);
                    }

                    // Kijken of deze ook baseunit moet worden hebben. 
                    transitWizaradImplementationInfoView.Unit.Last_Base_Question = transitWizaradImplementationInfoView.SelectedImplementationViewModel.Last_Base_Question;

                    // The first unit flagged as base unit becomes BaseUnitInput; an existing one
                    // is not replaced.
                    if (transitWizaradImplementationInfoView.Unit.Is_Baseunit && TransitInputViewModel.BaseUnitInput == null)
                    {
                        TransitInputViewModel.BaseUnitInput = transitWizaradImplementationInfoView.Unit;
                    }


                    //Refresh the data that is linked to the unit

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // PageClosed runs before the pop, so listeners can refresh the data that
                        // is linked to the unit.
                        PageClosed?.Invoke(this, EventArgs.Empty);
                        Navigation.PopModalAsync(true);
                    });

                });
            }
            else
            {
                // The button is enabled again so the user can pick a unit and save once more.
                saveButton.IsEnabled = true;
                await DisplayAlert(AppResources.Units, AppResources.NoUnitSelected, AppResources.Ok);
            }
        }

        /// <summary>
        /// Joins the three leading transit filter values and the other filter values that have
        /// more than 4 digits, in filter order, separated by commas. A transit value of 0, for an
        /// unparsed transit field, is kept, so the parsing above always finds three leading values.
        /// </summary>
        private string generateBreakdown()
        {
            // For filters [12, 8888880, 3, Question_1=10001, Answer_1=20002], this returns
            // "12,8888880,3,10001,20002".
            string questionBreakdown = "";

            foreach (var filter in filters)
            {
                var valueText = filter.Value.ToString();
                // The first three positions are kept whatever their length; later values of 4
                // characters or fewer, such as 1234, are left out.
                if (valueText.Length > 4 || filters.IndexOf(filter) < 3)
                {
                    if (questionBreakdown.Length > 0)
                    {
                        questionBreakdown += ",";
                    }

                    questionBreakdown += valueText;
                }

            }
            return questionBreakdown;
        }

        /// <summary>
        /// Handles the Clicked event of the cancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void cancel_Clicked(object sender, EventArgs e)
        {
            // The page closes without saving; the filters and units are left as they are.
            PageClosed?.Invoke(this, EventArgs.Empty);
            Navigation.PopModalAsync(true);
        }

        /// <summary>
        /// To enable and disable for backbutton usage
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page closes only through
            // close, cancel or save.
            return true;
        }

   


        /// <summary>
        /// Parse string to int
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private int parseStringToint(string s)
        {
            // TryParse sets i to 0 when parsing fails, so "12" gives 12 and "abc" or a blank value
            // gives 0.
            int i = 0;

            if (!string.IsNullOrWhiteSpace(s))
            {
                int.TryParse(s, out i);
            }

            return i;
        }
    }
}
