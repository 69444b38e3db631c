/*
 * A pagination page view that never blocks navigation in either direction and passes a yes-or-no
 * button choice to its host through the Edited callback.
 */
using Albelio.Solrimex.Mobile.Controls;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Albelio.Solrimex.Mobile.Views.Transits
{

    public partial class TransitWizardIsDonePageView : ContentView, IAlbelioPaginationPage
    {
        public TransitWizardIsDonePageView()
        {
            InitializeComponent();
        }

        public event EventHandler toNextPage;

        /// <inheritdoc/>
        public bool IsValidForNextPage()
        {
            // The page holds no input to check, so moving forward is allowed without conditions.
            return true;
        }

        /// <inheritdoc/>
        public bool IsValidForPrefPage()
        {
            return true;
        }

        /// <inheritdoc/>
        public void OnAppearing()
        {
            // no-op
        }

        /// <inheritdoc/>
        public Action<bool> Edited { get; set; }

        private void notready_Clicked(object sender, EventArgs e)
        {
            // The null-conditional call does nothing if no host has assigned Edited.
            Edited?.Invoke(false);
        }

        private void ready_Clicked(object sender, EventArgs e)
        {
            // Reports true; the host that assigned Edited decides what that answer triggers.
            Edited?.Invoke(true);
        }
    }
}
