/*
 * Builds a paged wizard for entering one transit of a worksheet and writes each answer straight
 * into TransitInputViewModel.Transit. On its first appearance the page queues views in order, with
 * the set depending on worksheet data: location plans, indications, extra logbook fields and
 * whether the transit has an Original_Code. It then adds all of them to the grid and the
 * pagination bar in one pass. The fire retardancy picker's callback resets the construction
 * category and reloads the construction picker. Saving checks a minimum of fields and then
 * persists the whole worksheet. Closing and the back button both ask for confirmation before
 * leaving.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Survey;
using Albelio.Solrimex.Mobile.Views.Transits;
using AlbelioTranslations;
using System;
using System.Collections.Generic;
using System.Linq;
using Environment = System.Environment;
using Path = System.IO.Path;

namespace Albelio.Solrimex.Mobile.Pages.Survey;

public partial class NewSurveyWizardPage : ContentPage
{
    /// <summary>
    /// Set on the first OnAppearing so the wizard views are built only once; later appearances only
    /// refresh the pagination bar.
    /// </summary>
    private bool appeared;
    /// <summary>
    /// Views queued by addViewtoGrid; the order they are queued in is the order of the tabs in the
    /// pagination bar.
    /// </summary>
    private List<IAlbelioPaginationPage> viewsToBeAdd = new List<IAlbelioPaginationPage>();

    /// <summary>
    /// Must be assigned before the page appears, because OnAppearing reads it without a null check.
    /// </summary>
    public WorksheetViewModel WorksheetViewModel { get; set; }
    /// <summary>
    /// The transit being entered; every wizard view edits this same instance.
    /// </summary>
    public TransitInputViewModel TransitInputViewModel { get; set; }

    public NewSurveyWizardPage()
    {
        InitializeComponent();

        paginationBarBar.OnClosePressed += PaginationBarBar_OnClosePressed;
    }

    /// <summary>
    /// Leaves the page only when the user confirms; answering no keeps the wizard open with its
    /// input intact.
    /// </summary>
    private async void PaginationBarBar_OnClosePressed(object sender, object e)
    {
        bool result = await Application.Current.MainPage.DisplayAlert(AppResources.Survey, AppResources.AreYouSure, AppResources.Yes, AppResources.No);


        if (result)
        {
            await Navigation.PopAsync();
        }
    }

    private async void saveButton_Pressed(object sender, EventArgs e)
    {
        // Saving needs a floor plan or a room that is not blank, plus at least one picture. For
        // example, Room "12" with no pictures shows the alert instead of saving.
        if (((!string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Floor_plan)) || (!string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Room))) && (TransitInputViewModel.Pictures.Count > 0))
        {
            // Only records with status New are added to the worksheet's transit list; records with
            // any other status are not added again.
            if (TransitInputViewModel.Transit.RecordStatus == LocalRecordStatus.New)
            {
                WorksheetViewModel.Transits.Add(TransitInputViewModel);
            }

            // Persists the whole worksheet, not just this transit, before the page is popped.
            SurveyHelper.SaveWorksheet(WorksheetViewModel);

            await Navigation.PopAsync();
        }
        else
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.FillAllFields, AppResources.NotFilledFields, AppResources.Ok);
        }
    }

    protected override void OnAppearing()
    {
        // Second and later appearances stop here, so the views are not queued and added to the
        // grid a second time.
        if (appeared)
        {
            paginationBarBar.OnAppearing();
            return;
        }

        appeared = true;

        // When the location code has plans, one location view replaces the two free-text questions
        // for floor and room.
        var plans = LocationComponentRepository.FindPlansBySl(WorksheetViewModel.LocationCode);
        if (plans.Count > 0)
        {
            var transitWizardLocationPageView = new TransitWizardLocationPageView();
            transitWizardLocationPageView.WorksheetViewModel = WorksheetViewModel;
            transitWizardLocationPageView.TransitInputViewModel = TransitInputViewModel;
            addViewtoGrid(transitWizardLocationPageView);
        }
        else
        {
            // Floor answers are capped at 49 characters, and each edit is written straight to the
            // transit.
            var floorTransitView = new TransitWizardQuestionPageView()
            {
                QuestionDescription = AppResources.General,
                QuestionTitle = AppResources.Floor,
                QuestionInput = TransitInputViewModel.Transit.Floor,
                MaxAnswerLength = 49,
                Edited = new Action<string>(obj =>
                {
                    TransitInputViewModel.Transit.Floor = obj;
                })
            };
            addViewtoGrid(floorTransitView);

            var roomTransitView = new TransitWizardQuestionPageView()
            {
                QuestionDescription = AppResources.General,
                QuestionTitle = AppResources.Room,
                QuestionInput = TransitInputViewModel.Transit.Room,
                MaxAnswerLength = 49,
                Edited = new Action<string>(obj =>
                {
                    TransitInputViewModel.Transit.Room = obj;
                })
            };
            addViewtoGrid(roomTransitView);
        }

        // The transit number question is optional and has no explicit length cap.
        var transitTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
        {
            QuestionDescription = AppResources.General,
            QuestionTitle = AppResources.TransitNumber,
            QuestionInput = TransitInputViewModel.Transit.Reference,
            Required = false,
            Edited = new Action<string>(obj =>
            {
                TransitInputViewModel.Transit.Reference = obj;
            })
        };
        addViewtoGrid(transitTransitWizardQuestionPageView);

        // The picture view gets both view models; the save check needs at least one picture taken
        // here.
        SurveyTakePictureView surveyTakePictureView = new SurveyTakePictureView();
        surveyTakePictureView.Worksheet = WorksheetViewModel;
        surveyTakePictureView.TransitInputViewModel = TransitInputViewModel;
        addViewtoGrid(surveyTakePictureView);

        // The indication picker appears only when the worksheet has indications. Its title is the
        // caption of the first logbook field whose Type equals "INDICATIE", or the default
        // resource text if there is none.
        if (WorksheetViewModel.TransitIndications.Count > 0)
        {
            var Indication = AppResources.Indication;
            var indicatieExtraLogboekVeld = WorksheetViewModel.ExtraFieldsLogbook.FindAll(x => x.Type.Equals("INDICATIE")).FirstOrDefault();
            if (indicatieExtraLogboekVeld is not null)
                Indication = indicatieExtraLogboekVeld.Caption;

            // The preselected item is the indication whose Code matches the transit's current
            // Indication, or null if none matches.
            var indicationTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
            {
                QuestionDescription = AppResources.General,
                QuestionTitle = Indication,
                SelectedPickerItem = WorksheetViewModel.TransitIndications.Find(x => x.Code == TransitInputViewModel.Transit.Indication),
                PickerItemSource = WorksheetViewModel.TransitIndications.Select(x => x).ToList<object>()
            };
            addViewtoGrid(indicationTransitWizardQuestionPageView);
            // The handler is attached after the view is queued and assumes each picked item is a
            // TransitIndication.
            indicationTransitWizardQuestionPageView.PickerChanged += new Action<object>((obj) =>
            {
                TransitInputViewModel.Transit.Indication = ((TransitIndication)obj).Code;
            });
        }

        // Uses the first logbook field whose Type contains "EXTRA1"; a null Extra1 is shown as an
        // empty input.
        var extraFirstField = WorksheetViewModel.ExtraFieldsLogbook.FindAll(x => x.Type.Contains("EXTRA1")).FirstOrDefault();

        if (extraFirstField is not null)
        {
            var transitTransitWizardQuestionPageView1 = new TransitWizardQuestionPageView()
            {
                QuestionDescription = AppResources.General,
                QuestionTitle = extraFirstField.Caption,
                Required = false,
                MaxAnswerLength = 49,
                QuestionInput = TransitInputViewModel.Transit.Extra1 ?? "",
                Edited = new Action<string>(obj =>
                {
                    TransitInputViewModel.Transit.Extra1 = obj;
                })
            };
            addViewtoGrid(transitTransitWizardQuestionPageView1);
        }

        // Same pattern as the first extra field, bound to Extra2.
        var extraSecondField = WorksheetViewModel.ExtraFieldsLogbook.FindAll(x => x.Type.Contains("EXTRA2")).FirstOrDefault();

        if (extraSecondField is not null)
        {
            var transitTransitWizardQuestionPageView2 = new TransitWizardQuestionPageView()
            {
                QuestionDescription = AppResources.General,
                QuestionTitle = extraSecondField.Caption,
                Required = false,
                MaxAnswerLength = 49,
                QuestionInput = TransitInputViewModel.Transit.Extra2 ?? "",
                Edited = new Action<string>(obj =>
                {
                    TransitInputViewModel.Transit.Extra2 = obj;
                })
            };
            addViewtoGrid(transitTransitWizardQuestionPageView2);
        }

        // Distinct fire retardancy factors for the worksheet's price book code and index date,
        // used as the category picker's items.
        var fireRetardancyFactors = UnitWizardItemRepository.FindDistict("Fire_retardancy_factor", WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

        TransitWizardQuestionPageView transitWizardQuestionPageViewFireRetardancyFactor = null;

        // The category picker is offered only when the transit has no Original_Code; otherwise an
        // explanatory view is shown instead.
        if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Original_Code))
        {
            // The preselected factor is found by parsing Fire_Retardancy_FactorFull to an int and
            // matching it against Entry; text that is not a number parses to 0.
            transitWizardQuestionPageViewFireRetardancyFactor = new TransitWizardQuestionPageView()
            {
                QuestionDescription = AppResources.General,
                QuestionTitle = "Categorie",
                SelectedPickerItem = !string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull) ? fireRetardancyFactors.Find(x => x.Entry == parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull)) : null,
                PickerItemSource = fireRetardancyFactors.Select(x => x).ToList<object>()
            };

            addViewtoGrid(transitWizardQuestionPageViewFireRetardancyFactor);


        }
        else
        {
            var transitCategoryExplainedView = new TransitCategoryExplainedView();
            transitCategoryExplainedView.Worksheet = WorksheetViewModel;
            transitCategoryExplainedView.Transit = TransitInputViewModel;

            addViewtoGrid(transitCategoryExplainedView);
        }

        // Construction types are filtered by the current factor and the fixed category 8888880.
        // The blank check tests Fire_Retardancy_Factor but parses FactorFull. So Factor "A" with
        // FactorFull "12" filters on 12, and a blank Factor filters on 0.
        var constructionTypes = UnitWizardItemRepository.FindDistictBy("Constuction_Part", new List<KeyValuePair<string, int>>() {
                new KeyValuePair<string, int>("Fire_retardancy_factor", !string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Fire_Retardancy_Factor) ? parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull) : 0),
                new KeyValuePair<string, int>("Contruction_Category", 8888880)
            }, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

        TransitWizardQuestionPageView constructionTypeTransitWizardQuestionPageView = null;

        // The same Original_Code condition as the category picker, so both pickers exist together
        // or neither exists.
        if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Original_Code))
        {
            constructionTypeTransitWizardQuestionPageView = new TransitWizardQuestionPageView()
            {
                QuestionDescription = AppResources.General,
                QuestionTitle = AppResources.Construction,
                SelectedPickerItem = !string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.ConstructionFull) ? constructionTypes.Find(x => x.Entry == parseStringToint(TransitInputViewModel.Transit.ConstructionFull)) : null,
                PickerItemSource = constructionTypes.Select(x => x).ToList<object>()

            };

            addViewtoGrid(constructionTypeTransitWizardQuestionPageView);
        }
        // A new transit gets the units page, and a transit with an Original_Code gets the copy
        // page; the units page shows its buttons only while the worksheet has no No.
        if (string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.Original_Code))
        {
            var transitWizardUnitsPage = new TransitWizardUnitsPage()
            {
                WorksheetViewModel = WorksheetViewModel,
                Transit = TransitInputViewModel,
                ShowButtons = string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No)
            };

            addViewtoGrid(transitWizardUnitsPage);
        }
        else
        {
            var transitWizardCopyUnitsPage = new TransitWizardCopyUnitsPage()
            {
                WorksheetViewModel = WorksheetViewModel,
                Transit = TransitInputViewModel,
            };

            addViewtoGrid(transitWizardCopyUnitsPage);
        }

        // The handlers are wired after both pickers exist because the factor handler updates the
        // construction picker. That picker is non-null here since it was created under the same
        // condition.
        if (transitWizardQuestionPageViewFireRetardancyFactor is not null)
        {
            transitWizardQuestionPageViewFireRetardancyFactor.PickerChanged = new Action<object>((obj) =>
            {
                // The exact type is compared, so null or any other type of item is ignored.
                if (obj is not null && obj.GetType() == typeof(UnitWizardItemDistictViewModel))
                {
                    // Stores both the display text and the Entry of the chosen factor, then resets
                    // the construction category and its full value to 8888880.
                    TransitInputViewModel.Transit.Fire_Retardancy_Factor = ((UnitWizardItemDistictViewModel)obj).ToString();
                    TransitInputViewModel.Transit.Fire_Retardancy_FactorFull = ((UnitWizardItemDistictViewModel)obj).Entry.ToString();
                    TransitInputViewModel.Transit.Construction_Category = "8888880";
                    TransitInputViewModel.Transit.Construction_Category_Full = "8888880";


                    // Reassigns the captured local list, so later lookups in this closure use the
                    // newly filtered construction types.
                    constructionTypes = UnitWizardItemRepository.FindDistictBy("Constuction_Part", new List<KeyValuePair<string, int>>() {
                            new KeyValuePair<string, int>("Fire_retardancy_factor", parseStringToint(TransitInputViewModel.Transit.Fire_Retardancy_FactorFull)),
                            new KeyValuePair<string, int>("Contruction_Category", parseStringToint(TransitInputViewModel.Transit.Construction_Category_Full))
                        }, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

                    // Picker properties are updated on the main thread. The old selection is kept
                    // only if ConstructionFull matches an Entry in the new list; otherwise it is
                    // cleared to null.
                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        constructionTypeTransitWizardQuestionPageView.SelectedPickerItem = !string.IsNullOrWhiteSpace(TransitInputViewModel.Transit.ConstructionFull) ? constructionTypes.Find(x => x.Entry == parseStringToint(TransitInputViewModel.Transit.ConstructionFull)) : null;
                        constructionTypeTransitWizardQuestionPageView.PickerItemSource = constructionTypes.Select(x => x).ToList<object>();
                    });
                }
            });
        }

        if (constructionTypeTransitWizardQuestionPageView is not null)
        {
            constructionTypeTransitWizardQuestionPageView.PickerChanged = new Action<object>((obj) =>
            {
                if (obj is not null && obj.GetType() == typeof(UnitWizardItemDistictViewModel))
                {
                    // Stores the display text and the Entry of the chosen construction type on the
                    // transit.
                    TransitInputViewModel.Transit.Construction = ((UnitWizardItemDistictViewModel)obj).ToString();
                    TransitInputViewModel.Transit.ConstructionFull = ((UnitWizardItemDistictViewModel)obj).Entry.ToString();
                }
            });
        }

        // Runs once, after every view for this transit has been queued.
        addPagesToGrid();


    }

    /// <summary>
    /// Only queues the view; nothing is shown until addPagesToGrid runs.
    /// </summary>
    private void addViewtoGrid(IAlbelioPaginationPage page)
    {
        viewsToBeAdd.Add(page);
    }

    private void addPagesToGrid()
    {
        foreach (var view in viewsToBeAdd)
        {
            // Each view starts hidden and is placed in grid row 3; a tab wrapping the view is then
            // added to the pagination bar.
            view.IsVisible = false;
            Grid.SetRow((View)view, 3);
            grid.Children.Add((View)view);


            paginationBarBar.AddTab(new AlbelioPagination() { View = view });
        }
        // Refreshes the bar once, after all tabs have been added.
        paginationBarBar.OnAppearing();

    }

    /// <summary>
    /// Returns 0 for null, blank or text that is not a number; for example "17" gives 17 and "abc"
    /// gives 0.
    /// </summary>
    private int parseStringToint(string s)
    {

        int parseTmpInt = 0;
        if (!string.IsNullOrWhiteSpace(s))
        {
            int.TryParse(s, out parseTmpInt);
        }
        return parseTmpInt;
    }

    /// <summary>
    /// Always returns true, so the back press is consumed and the page stays open while the dialog
    /// waits for an answer.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Vraag gebruiker of ie echt wilt annuleren
        Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, "Wil je de opname annuleren?", AppResources.Yes, AppResources.No).ContinueWith(async task =>
        {
            if (task.Result)
            {
                // The continuation is not guaranteed to run on the UI thread, so the navigation is
                // marshalled to the main thread.
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });

            }
        });

        return true;
    }
}
