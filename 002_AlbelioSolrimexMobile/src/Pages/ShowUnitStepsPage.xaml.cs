/*
 * Shows one unit definition in a modal page and can open its solution instructions. Assigning
 * UnitDef does all the work: it looks up the matching solution, fills the labels and builds the
 * inspection list from the unit's question sequence. The stored solution is later passed to the
 * instruction page.
 */
namespace Albelio.Solrimex.Mobile.Pages;

using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Views;
using Albelio.Solrimex.Mobile.Views.Transits;


public partial class ShowUnitStepsPage : ContentPage {
    public static readonly BindableProperty UnitDefProperty =
             BindableProperty.Create(nameof(UnitDef), typeof(UnitDef), typeof(ShowUnitStepsPage), new UnitDef());

    public UnitDef UnitDef {
        get => (UnitDef)GetValue(UnitDefProperty);
        set {
            SetValue(UnitDefProperty, value);

            // Kept for the instruction button. When no solution matches, the description falls
            // back to the raw code and the button does nothing.
            solution = SolutionRepository.FindSolutionByCode(value.Solution_Code);

            unitCodeControl.ItemText = value.UnitPriceCode;
            unitTypeControl.ItemText = value.Unit_Type;
            unitDescriptionControl.ItemText = value.Unit_description;
            solutionDescriptionControl.ItemText = solution != null ? solution.Solution_Title : value.Solution_Code;
            solutionTypeControl.ItemText = value.Solution_Type; ;

            var inspections = new List<QuestionAnswer>();

            // A sequence without a comma leaves the inspection list empty.
            if (!string.IsNullOrWhiteSpace(this.UnitDef.Question_Sequence) &&
                this.UnitDef.Question_Sequence.Contains(",")) {
                var list = this.UnitDef.Question_Sequence.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // Fixed text codes are interleaved with the entries, so "A,B" becomes 10010, A,
                // 30010, B, 30020. Even positions then get the header style and odd ones the value
                // style.
                list.Insert(0, "10010");
                list.Insert(2, "30010");
                list.Insert(4, "30020");

                int index = 0;

                foreach (var item in list) {
                    string text = TextValueRepository.Instance.FindTextByIndex(int.Parse(item));


                    inspections.Add(new QuestionAnswer() {
                        Text = text ?? "",
                        Style = (index % 2 == 0) ? ((Style)Application.Current.Resources["tableHeaderLabel"]) : ((Style)Application.Current.Resources["valueLabel"]),
                    });
                    index++;
                }
            }

            inspectionsListView.ItemsSource = inspections;
        }
    }

    public ShowUnitStepsPage() {
        // Set before InitializeComponent so the XAML bindings resolve against this page's own
        // properties.
        BindingContext = this;

        InitializeComponent();
    }

    protected override void OnAppearing() {
    }

    public static readonly BindableProperty UnitItemProperty =
           BindableProperty.Create(nameof(UnitItem), typeof(UnitItem), typeof(ShowUnitStepsPage), new UnitItem());

    public UnitItem UnitItem {
        get => (UnitItem)GetValue(UnitItemProperty);
        set {
            SetValue(UnitItemProperty, value);
        }
    }
    Solution solution;
    SolutionPage solutionPage = null;

    private void Handle_Pressed(object sender, EventArgs e) {
        Navigation.PopModalAsync(true);
    }

    private void showInstruction_Pressed(object sender, EventArgs e) {
        if (solutionPage != null || solution == null) return;


        solutionPage = new SolutionPage();
        solutionPage.Unit = UnitDef;
        solutionPage.Solution = solution;
        // Clearing the field when the page goes away lets the button open it again. Until then,
        // repeated presses are ignored.
        solutionPage.Disappearing += (sender2, e2) => solutionPage = null;
        Navigation.PushModalAsync(solutionPage, animated: true);
    }
}
