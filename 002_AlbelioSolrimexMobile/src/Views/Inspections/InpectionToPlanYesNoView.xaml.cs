/*
 * Shows a yes/no question as a pagination page: each button press passes true or false to the
 * Edited callback, and both validity checks return true, so navigation is never held back.
 */
using Albelio.Solrimex.Mobile.Controls;

namespace Albelio.Solrimex.Mobile.Views.Inspections
{
    public partial class InpectionToPlanYesNoView : ContentView, IAlbelioPaginationPage
    {
        public InpectionToPlanYesNoView()
        {
            InitializeComponent();
        }

        public event EventHandler toNextPage;

        public bool IsValidForNextPage()
        {
            return true;
        }

        public void OnAppearing()
        {
        }

        /// <summary>
        /// Set by the owning page; if it is null, button presses do nothing.
        /// </summary>
        public Action<bool> Edited { get; set; }

        public bool IsValidForPrefPage()
        {
            return true;
        }

        private void no_Pressed(object sender, EventArgs e)
        {
            Edited?.Invoke(false);
        }

        private void yes_Pressed(object sender, EventArgs e)
        {
            Edited?.Invoke(true);
        }
    }
}
