/*
 * A WebView that re-raises any string passed to Clicked as its TransitClicked event.
 */
using System;

namespace Albelio.Solrimex.Mobile.Controls
{
    public class PlanWebView : WebView
    {

        public event EventHandler<string> TransitClicked;

        public void Clicked(string transits)
        {
            TransitClicked?.Invoke(this, transits);
        }
    }
}
