/*
 * MAUI content view whose constructor only builds its XAML-declared controls.
 */
namespace Albelio.Solrimex.Mobile.Views.Transits
{
    public partial class TransitUnitsPageView : Microsoft.Maui.Controls.ContentView
    {
        public TransitUnitsPageView()
        {
            InitializeComponent();
        }
    }
}
