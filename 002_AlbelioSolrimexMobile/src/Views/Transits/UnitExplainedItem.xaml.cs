/*
 * Shows one unit's answered question sequence as a row of tappable labels and lets the user change
 * the unit's copy status. LoadUnit runs when UnitInput is assigned through its property: it calls
 * UpdateStatus to set colors and visibility, then rebuilds the step labels. Tapping a label asks
 * for confirmation, cuts the sequence back and opens a wizard page modally; tapping the amount
 * opens an edit page instead. Whenever either page disappears, the unit is marked Changed, and a
 * record status of Inserted stays Inserted. The OK button switches the copy status, and the remove
 * button only raises RemoveItem.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.ViewModels;
namespace Albelio.Solrimex.Mobile.Views.Transits;
using Api = Albelio.Solrimex.Api;
/// <summary>
/// A ContentView for updating a single Unit.
/// </summary>
public partial class UnitExplainedItem : ContentView
{
    /// <summary>
    /// A default object for a bindable property is one instance, shared by every item that never
    /// assigns UnitInput. A value applied by a binding calls SetValue directly and skips the CLR
    /// setter, so it does not run LoadUnit.
    /// </summary>
    public static readonly BindableProperty UnitInputProperty =
    BindableProperty.Create("UnitInput", typeof(UnitInput), typeof(UnitExplainedItem), new UnitInput());
    public static readonly BindableProperty TransitProperty =
    BindableProperty.Create("Transit", typeof(TransitInputViewModel), typeof(UnitExplainedItem), new TransitInputViewModel());
    /// <summary>
    /// The registered names (Code, Description, Amount, Status, RowColor) match the CLR properties
    /// below, not the field names.
    /// </summary>
    public static readonly BindableProperty CodeLabelProperty =
    BindableProperty.Create("Code", typeof(string), typeof(UnitExplainedItem), "201A");
    public static readonly BindableProperty DescriptionLabelProperty =
    BindableProperty.Create("Description", typeof(string), typeof(UnitExplainedItem), AlbelioTranslations.AppResources.EditDescription);
    public static readonly BindableProperty AmountLabelProperty =
    BindableProperty.Create("Amount", typeof(string), typeof(UnitExplainedItem), "1ST");
    public static readonly BindableProperty StatusLabelProperty =
    BindableProperty.Create("Status", typeof(string), typeof(UnitExplainedItem), "M");
    public static readonly BindableProperty TextColorProperty =
    BindableProperty.Create("RowColor", typeof(Color), typeof(UnitExplainedItem), Color.FromRgb(0, 0, 0));
    /// <summary>
    /// Holds the edit page while it is open, so repeated amount taps open nothing until its
    /// Disappearing handler resets this to null.
    /// </summary>
    SolutionEditPage solutionEditPage;
    /// <summary>
    /// Last measured height of stepsLayout, requested again when the status returns to Original.
    /// </summary>
    int lastHeight;
    /// <summary>
    /// Raised only by the remove button; this view removes nothing itself.
    /// </summary>
    public event EventHandler RemoveItem;
    public UnitExplainedItem()
    {
        // Set before InitializeComponent so the XAML bindings resolve against this view's own
        // bindable properties.
        BindingContext = this;
        InitializeComponent();
    }
    public UnitInput UnitInput
    {
        get
        {
            return (UnitInput)GetValue(UnitInputProperty);
        }
        set
        {
            SetValue(UnitInputProperty, value);
            // Every assignment rebuilds the labels, even when the same unit is assigned again.
            LoadUnit();
        }
    }
    public TransitInputViewModel Transit
    {
        get { return (TransitInputViewModel)GetValue(TransitProperty); }
        set { SetValue(TransitProperty, value); }
    }
    public WorksheetViewModel WorksheetViewModel { get; set; }
    public void LoadUnit()
    {
        // A null or blank sequence leaves the labels and colors as they were, because UpdateStatus
        // is not called either.
        if (UnitInput != null && !string.IsNullOrWhiteSpace(UnitInput.Question_Sequence))
        {
            UpdateStatus();
            stepsLayout.Children.Clear();
            // The first three comma-separated entries are not shown; each later entry is parsed as
            // a text index, and int.Parse throws on a non-numeric entry.
            var sequences = UnitInput.Question_Sequence.Split(",").Skip(3);
            var cnt = 0;
            var pos = 0;
            foreach (var v in sequences)
            {
                // Copied per iteration so each tap handler keeps its own position in the sequence;
                // pos itself keeps changing after the handler is created.
                var stepPosition = pos++;
                var el = Repositories.TextValueRepository.Instance.FindTextByIndex(int.Parse(v));
                // Indexes with no text are skipped without advancing cnt, so the bold/aligned
                // alternation only covers shown labels; the truncation uses the sequence position.
                if (el != null)
                {
                    // The first, third and later odd-numbered shown labels are bold and
                    // start-aligned; the second, fourth and later even-numbered ones are plain and
                    // end-aligned.
                    var label = new Label { Text = el, HorizontalTextAlignment = cnt % 2 == 0 ? TextAlignment.Start : TextAlignment.End, FontAttributes = cnt % 2 == 0 ? FontAttributes.Bold : FontAttributes.None, FontSize = 13 };
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += async (s, e) =>
                    {
                        // Choosing No leaves the sequence and the unit untouched.
                        var result = await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.AreYouSure, $"Wizard beginnen vanaf {el}", AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No);
                        if (result)
                        {
                            var page = new UnitWizardPage();
                            var questionPosition = stepPosition;
                            // An odd position is rounded down to the even position that starts its
                            // pair.
                            if (questionPosition % 2 == 1)
                                questionPosition--;
                            // The full sequence is handed to the wizard before it is cut back, so
                            // the answers after the cut are still available to prefill.
                            page.GivenAnswersToPrefillin = UnitInput.Question_Sequence;
                            // Keeps the first 3 entries plus the answers before the tapped pair,
                            // so the wizard resumes at that question. Example: tapping the 5th
                            // step entry (stepPosition 4) keeps 3 + 4 = 7 entries; tapping the
                            // 6th (stepPosition 5) is rounded down to 4 and keeps the same 7.
                            UnitInput.Question_Sequence = string.Join(',', UnitInput.Question_Sequence.Split(',').Take(3 + questionPosition));
                            page.TransitInputViewModel = Transit;
                            page.WorksheetViewModel = WorksheetViewModel;
                            page.UnitInput = UnitInput;
                            // Runs on every disappearance of the wizard page, whatever happened
                            // inside it.
                            page.Disappearing += (x, k) =>
                            {
                                UnitInput.Copy_Status = Api.Copy_Status.Changed;
                                UnitInput.RecordStatus = UnitInput.RecordStatus == Api.LocalRecordStatus.Inserted ? Api.LocalRecordStatus.Inserted : Api.LocalRecordStatus.Changed;
                            };
                            // Not awaited; the handler returns while the page is still being
                            // pushed.
                            Navigation.PushModalAsync(page, true);
                            return;
                        }
                    };
                    label.GestureRecognizers.Add(tapGestureRecognizer);
                    stepsLayout.Children.Add(label);
                    cnt += 1;
                }
            }
        }
    }
    private void amountTapped(object sender, EventArgs args)
    {
        // Guards against pushing a second edit page on repeated taps.
        if (solutionEditPage == null)
        {
            solutionEditPage = new SolutionEditPage
            {
                Transit = Transit,
                WorksheetViewModel = WorksheetViewModel,
                Unit = UnitInput
            };
            solutionEditPage.Disappearing += (e, k) =>
            {
                UnitInput.Copy_Status = Api.Copy_Status.Changed;
                UnitInput.RecordStatus = UnitInput.RecordStatus == Api.LocalRecordStatus.Inserted ? Api.LocalRecordStatus.Inserted : Api.LocalRecordStatus.Changed;
                // Clearing the field lets the next amount tap open a new page.
                solutionEditPage = null;
            };
            Navigation.PushModalAsync(solutionEditPage, true);
        }
    }
    /// <summary>
    /// Called from LoadUnit and after the OK button changes the status; a status not listed in the
    /// switch leaves colors and visibility as they were.
    /// </summary>
    public void UpdateStatus()
    {
        // Records the current height while the layout is shown, before any branch collapses it to
        // zero; the Original branch requests that recorded height again.
        if (this.stepsLayout.IsVisible)
            lastHeight = (int)this.stepsLayout.Height;
        switch (UnitInput.Copy_Status)
        {
            case Api.Copy_Status.Original:
                this.stepsLayout.HeightRequest = lastHeight;
                this.stepsLayout.IsVisible = true;
                this.BackgroundColor = Color.FromRgb(255, 255, 255);
                break;
            // Deleted and Inserted share the green background and hidden steps.
            case Api.Copy_Status.Deleted:
            case Api.Copy_Status.Inserted:
                this.stepsLayout.HeightRequest = 0;
                this.stepsLayout.IsVisible = false;
                this.BackgroundColor = Color.FromRgb(143, 188, 143);
                break;
            // Changed hides the steps like Deleted does, but gets an orange background.
            case Api.Copy_Status.Changed:
                this.BackgroundColor = Color.FromRgb(255, 140, 0);
                this.stepsLayout.HeightRequest = 0;
                this.stepsLayout.IsVisible = false;
                break;
        }
    }
    public string Code
    {
        get
        {
            return (string)GetValue(CodeLabelProperty);
        }
        set
        {
            SetValue(CodeLabelProperty, value);
        }
    }
    public string Description
    {
        get
        {
            return (string)GetValue(DescriptionLabelProperty);
        }
        set
        {
            SetValue(DescriptionLabelProperty, value);
        }
    }
    public string Amount
    {
        get
        {
            return (string)GetValue(AmountLabelProperty);
        }
        set
        {
            SetValue(AmountLabelProperty, value);
        }
    }
    public string Status
    {
        get
        {
            return (string)GetValue(StatusLabelProperty);
        }
        set
        {
            SetValue(StatusLabelProperty, value);
        }
    }
    public Color RowColor
    {
        get
        {
            return (Color)GetValue(TextColorProperty);
        }
        set
        {
            SetValue(TextColorProperty, value);
        }
    }
    private void okImageButton_Pressed(object sender, EventArgs e)
    {
        // Deleted or Changed goes back to Original; any other status, Original or Inserted
        // included, becomes Deleted. Pressing twice from Original gives Deleted, then Original
        // again.
        switch (UnitInput.Copy_Status)
        {
            case Api.Copy_Status.Deleted: UnitInput.Copy_Status = Api.Copy_Status.Original; break;
            case Api.Copy_Status.Changed: UnitInput.Copy_Status = Api.Copy_Status.Original; break;
            default: UnitInput.Copy_Status = Api.Copy_Status.Deleted; break;
        }
        // A record that is still Inserted keeps that status; any other record status becomes
        // Changed.
        UnitInput.RecordStatus = UnitInput.RecordStatus == Api.LocalRecordStatus.Inserted ? Api.LocalRecordStatus.Inserted : Api.LocalRecordStatus.Changed;
        UpdateStatus();
    }
    private void removeImageButton_Pressed(object sender, EventArgs e)
    {
        // With no subscriber the press does nothing.
        RemoveItem?.Invoke(this, EventArgs.Empty);
    }
}
