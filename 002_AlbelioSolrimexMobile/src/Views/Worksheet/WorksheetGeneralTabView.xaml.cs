/*
 * Tab view that shows a worksheet's general data through its bindable WorksheetViewModel property,
 * limits the editor to 50 characters and dials the contact's telephone number when the telephone
 * label is tapped.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Views.Worksheet;

public partial class WorksheetGeneralTabView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// The default view model is created once, so every instance whose property is never set shares
    /// that one object.
    /// </summary>
    public static readonly BindableProperty WorksheetViewModelProperty = BindableProperty.Create(nameof(WorksheetViewModel), typeof(WorksheetViewModel), typeof(WorksheetGeneralTabView), new WorksheetViewModel());
    public WorksheetViewModel WorksheetViewModel
    {
        get => (WorksheetViewModel)GetValue(WorksheetViewModelProperty);
        set => SetValue(WorksheetViewModelProperty, value);
    }

    public WorksheetGeneralTabView()
    {
        BindingContext = this; // Het toepassen van de binding, het koppelen van de data in het model met de werkelijk testvelden e.d. 

        InitializeComponent();

        editor.TextChanged += (sender, e) =>
        {
            // Setting Text raises TextChanged again, but the text is then 50 characters and passes
            // unchanged. For example, pasting 60 characters keeps the first 50.
            if (editor.Text != null && editor.Text.Length > 50) editor.Text = editor.Text.Substring(0, 50);
        };

        // Telephone Label
        TapGestureRecognizer gestureCode = new TapGestureRecognizer();
        gestureCode.Tapped += (s, e) =>
        {
            // The number is read at tap time, so it follows the current view model.
            _ = Launcher.OpenAsync(new Uri("tel:" + WorksheetViewModel.ContactTelephone));
        };
        telephoneLabel.GestureRecognizers.Add(gestureCode);
    }

    /// <summary>
    /// Required by IAlbelioTabPage; this tab does nothing when it appears.
    /// </summary>
    public void OnAppearing()
    {
    }

    private void Handle_Toggled(object sender, bool e)
    {
    }
}
