using Microsoft.Maui.Controls.Shapes;

namespace Albelio.Solrimex.Mobile.Controls;

/// <summary>
/// A tab button whose page is shown only while the tab is selected.
/// </summary>
public class AlbelioTab : Button
{

    /// <summary>
    /// View to show if this tab is selected
    /// </summary>
    public IAlbelioTabPage View { get; set; }

}
