using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitWizardImplementationsPageView : ContentView, IAlbelioPaginationPage
{
    /// <summary>
    /// Event to select an existing implementation from the list.
    /// </summary>
    public event EventHandler<ImplementationViewModel>? ImplementationSelected;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransitWizardImplementationsPageView"/> class.
    /// </summary>
    public TransitWizardImplementationsPageView()
    {
        this.InitializeComponent();
    }

    /// <inheritdoc />
    public event EventHandler? toNextPage;

    /// <inheritdoc />
    public bool IsValidForNextPage()
    {
        // This step never blocks moving forward, even when nothing has been selected.
        return true;
    }

    /// <inheritdoc />
    public bool IsValidForPrefPage()
    {
        // Moving back is always allowed as well.
        return true;
    }

    /// <inheritdoc />
    public void OnAppearing()
    {
    }

    /// <summary>
    /// Loads the implementations into the view.
    /// </summary>
    /// <param name="implementations">The implementations to load.</param>
    public void LoadSolutions(List<ImplementationViewModel> implementations)
    {
        // Clears the previous rows first, so repeated calls replace the list instead of appending
        // to it; an empty list leaves the step with no rows.
        this.implementationsList.Children.Clear();

        foreach (var implementation in implementations)
        {
            var itemView = new ImplementationItem(){ Solution = implementation };
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, e) =>
            {
                // Taps with no subscriber are ignored.
                if (this.ImplementationSelected != null)
                {
                    // The tapped view is passed as sender, and the captured loop item is passed as
                    // the selected implementation.
                    this.ImplementationSelected(s, implementation);
                }
            };
            itemView.GestureRecognizers.Add(tapGesture);

            this.implementationsList.Children.Add(itemView);
        }
    }
}
