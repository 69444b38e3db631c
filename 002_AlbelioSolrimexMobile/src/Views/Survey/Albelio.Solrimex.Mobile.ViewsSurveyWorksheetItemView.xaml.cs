/*
 * Shows one worksheet item and passes its view model to callbacks the host assigns: one for
 * sending it, run only after a Yes/No confirmation, and one for opening it.
 */
using System;

namespace Albelio.Solrimex.Mobile.Views.Survey;

using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.ApplicationModel;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SurveyWorksheetItemView : ContentView
{
    /// <summary>
    /// The default is one WorksheetViewModel created once and shared by every instance whose
    /// property is never set.
    /// </summary>
    public static readonly BindableProperty WorksheetViewModelProperty = BindableProperty.Create(
        nameof(WorksheetViewModel),
        typeof(WorksheetViewModel),
        typeof(SurveyWorksheetItemView),
        new WorksheetViewModel(),
        BindingMode.TwoWay);

    public SurveyWorksheetItemView()
    {
        // Set before InitializeComponent so XAML bindings resolve against this view's own
        // properties.
        BindingContext = this;
        InitializeComponent();
    }

    public WorksheetViewModel WorksheetViewModel
    {
        get => (WorksheetViewModel)GetValue(WorksheetViewModelProperty);
        set
        {
            SetValue(WorksheetViewModelProperty, value);
            OnPropertyChanged(nameof(WorksheetViewModel));
        }
    }

    /// <summary>
    /// These are null until the host assigns them, and then a click does nothing.
    /// </summary>
    public Action<WorksheetViewModel> SyncAction;

    public Action<WorksheetViewModel> OpenAction;

    private async void sync_Clicked(object sender, EventArgs e)
    {
        if (await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.AreYouSure,
                AlbelioTranslations.AppResources.SendWorksheetQuestion,
                AlbelioTranslations.AppResources.Yes,
                AlbelioTranslations.AppResources.No))
        {
            // The property is read when the queued action runs, not when the click happened.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.SyncAction?.Invoke(WorksheetViewModel);
            });
        }
    }

    private void open_Clicked(object sender, EventArgs e)
    {
        // Unlike sending, opening asks for no confirmation.
        this.OpenAction?.Invoke(WorksheetViewModel);
    }
}
