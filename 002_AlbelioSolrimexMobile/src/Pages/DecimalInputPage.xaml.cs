/*
 * A modal page edits a decimal value and an optional comment held in a shared
 * DecimalInputViewModel. On appearing, it fills the entry from the model and may open a numeric
 * prompt. OK parses the entry back into the model and closes the page, while Cancel closes it with
 * Success false. The caller reads Success and the values from the same model after the pop.
 */
using System.Globalization;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class DecimalInputPage : ContentPage
{
	public DecimalInputViewModel ViewModel { get; set; }

	public DecimalInputPage()
	{
        // Binding to the page itself lets the XAML reach the model through the ViewModel property.
        BindingContext = this;
		InitializeComponent();
	}

    public DecimalInputPage(DecimalInputViewModel viewModel)
	{
		ViewModel = viewModel;
        BindingContext = this;
        InitializeComponent();
    }

    private async void showHourPicker()
    {
        string value = await DisplayPromptAsync("Tijd", "Uren in decimalen", "OK", "Cancel", default(string), -1, Keyboard.Numeric, "1");
        // A cancelled or blank prompt leaves the entry's text unchanged.
        if (!string.IsNullOrWhiteSpace(value))
        {
            decimalValueEntry.Text = value;
        }
    }


    private void cancel_Clicked(object sender, EventArgs e)
    {
        ViewModel.Success = false;
        Navigation.PopModalAsync();
    }

    private void success_Clicked(object sender, EventArgs e)
    {
        decimal result = 0;
        // Commas become dots before parsing with the invariant culture, so "1.5" and "1,5" both
        // parse as 1.5 under any culture. If parsing fails, DecimalValue keeps its
        // previous value.
        if (decimal.TryParse(decimalValueEntry.Text.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out result))
        {
            ViewModel.DecimalValue = result;
        }

        // A comment is demanded only when a second question exists and its answer is blank. The
        // page then stays open with DecimalValue already updated.
        if (ViewModel.CommentRequired && !string.IsNullOrWhiteSpace(ViewModel.SecondQuestion) && string.IsNullOrWhiteSpace(ViewModel.SecondValue))
        {
            DisplayAlert(AppResources.Comment, AppResources.EnterComment, AppResources.Ok);
            return;
        }

        ViewModel.Success = true;
        Navigation.PopModalAsync();
    }

    protected override void OnAppearing()
    {
        secondValueEntry.IsVisible = !string.IsNullOrWhiteSpace(ViewModel.SecondQuestion);


        if (ViewModel.DecimalValue == 0)
        {
            decimalValueEntry.Text = "";
        }
        else
        {
            // The "#.00" format always shows two decimals but drops a zero integer part: 1.5 shows
            // as "1.50" and 0.5 as ".50".
            decimalValueEntry.Text = ViewModel.DecimalValue.ToString("#.00");
        }

        if (ViewModel.ShowDateInputForDecimal)
        {
            showHourPicker();
        }
    }
}

public class DecimalInputViewModel
{
    public string? DecimalQuestion { get; set; }
    public decimal DecimalValue { get; set; }

    public string? SecondQuestion { get; set; }
    public string? SecondValue { get; set; }

    public bool Success { get; set; }
    public bool ShowDateInputForDecimal { get; set; }
    public bool CommentRequired { get; set; }
}
