namespace Albelio.Solrimex.Mobile.Views.Inspections
{
    using Albelio.Solrimex.Mobile.Controls;
    using Albelio.Solrimex.Mobile.Helpers;
    using Albelio.Solrimex.Mobile.ViewModels;

    /// <summary>
    /// Class InspectionWizardGeneralTabView.
    /// Implements the <see cref="Microsoft.Maui.Controls.ContentView" />
    /// Implements the <see cref="Albelio.Solrimex.Mobile.Controls.IAlbelioPaginationPage" />
    /// </summary>
    /// <seealso cref="Microsoft.Maui.Controls.ContentView" />
    /// <seealso cref="Albelio.Solrimex.Mobile.Controls.IAlbelioPaginationPage" />
    public partial class InspectionWizardGeneralTabView : Microsoft.Maui.Controls.ContentView, IAlbelioPaginationPage
    {

        /// <summary>
        /// The transit Bindable property.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty TransitProperty = Microsoft.Maui.Controls.BindableProperty.Create(nameof(TransitDefViewModel), typeof(TransitDefViewModel), typeof(InspectionWizardGeneralTabView), new TransitDefViewModel(), Microsoft.Maui.Controls.BindingMode.OneWay);

        /// <summary>
        /// Initializes a new instance of the <see cref="InspectionWizardGeneralTabView"/> class.
        /// </summary>
        public InspectionWizardGeneralTabView()
        {
            // Set before InitializeComponent so that bindings declared in the XAML resolve against
            // this view's own properties, not an inherited context.
            this.BindingContext = this;
            this.InitializeComponent();
        }

        /// <summary>
        /// Occurs when [to next page].
        /// </summary>
        public event EventHandler toNextPage;

        /// <summary>
        /// Determines whether this instance is valid for next page.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid for next page; otherwise, <c>false</c>.</returns>
        public bool IsValidForNextPage()
        {
            // The tab is read-only, so there is nothing to validate and moving forward is never
            // blocked.
            return true;
        }

        /// <summary>
        /// Called when [appearing].
        /// </summary>
        public void OnAppearing()
        {

        }

        /// <summary>
        /// Determines whether [is valid for prev page].
        /// </summary>
        /// <returns><c>true</c> if [is valid for prev page]; otherwise, <c>false</c>.</returns>
        public bool IsValidForPrefPage()
        {
            // Moving back is never blocked either.
            return true;
        }

        /// <summary>
        /// Gets or sets the transit definition view model.
        /// </summary>
        /// <value>The transit definition view model.</value>
        public TransitDefViewModel TransitDefViewModel
        {
            // Rows are built only in this setter. A value applied through the binding system goes
            // straight to SetValue and never runs this code, so no rows appear for it.
            get { return (TransitDefViewModel)this.GetValue(TransitProperty); }
            set 
            {
                // Stores the value before the rows are built. A null value is stored here and then
                // throws on value.Transit below.
                this.SetValue(TransitProperty, value);


                // Rows are appended and never cleared, so each assignment adds another full set of
                // ten rows below the existing ones. The order of the Add calls is the on-screen
                // order, top to bottom.
                KeyValueView qrCodeView = new KeyValueView() { Title = AlbelioTranslations.AppResources.QRCode, ItemText = value.Transit.Code };
                this.inputStackLayout.Children.Add(qrCodeView);

                KeyValueView refView = new KeyValueView() { Title = AlbelioTranslations.AppResources.TransitNumbers, ItemText = value.Transit.Reference };
                this.inputStackLayout.Children.Add(refView);

                KeyValueView floorView = new KeyValueView() { Title = AlbelioTranslations.AppResources.Floor, ItemText = value.Transit.Floor };
                this.inputStackLayout.Children.Add(floorView);

                KeyValueView roomView = new KeyValueView() { Title = AlbelioTranslations.AppResources.Room, ItemText = value.Transit.Room };
                this.inputStackLayout.Children.Add(roomView);

                KeyValueView fireView = new KeyValueView() { Title = AlbelioTranslations.AppResources.FireRetardancy, ItemText = value.Transit.Fire_Retardancy_Factor };
                this.inputStackLayout.Children.Add(fireView);

                KeyValueView categoryView = new KeyValueView() { Title = AlbelioTranslations.AppResources.ConstructionCategory, ItemText = value.Transit.Construction_Category };
                this.inputStackLayout.Children.Add(categoryView);

                KeyValueView constructionView = new KeyValueView() { Title = AlbelioTranslations.AppResources.Construction, ItemText = value.Transit.Construction };
                this.inputStackLayout.Children.Add(constructionView);

                KeyValueView indicationView = new KeyValueView() { Title = AlbelioTranslations.AppResources.Indication, ItemText = value.Transit.Indication };
                this.inputStackLayout.Children.Add(indicationView);

                // The raw status is passed through TextHelper.ParseTransitStatus instead of being
                // shown as it is.
                KeyValueView statusView = new KeyValueView() { Title = AlbelioTranslations.AppResources.State, ItemText = TextHelper.ParseTransitStatus(value.Transit.Status) };
                this.inputStackLayout.Children.Add(statusView);


                KeyValueView commentView = new KeyValueView() { Title = AlbelioTranslations.AppResources.Comment, ItemText = value.Transit.Comment };
                this.inputStackLayout.Children.Add(commentView);




            }
        }
    }
}
