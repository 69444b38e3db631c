/*
 * Pairs a text string with a MAUI Style as two plain settable properties, with no logic.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;

namespace Albelio.Solrimex.Mobile.Pages;

public class QuestionAnswer
{
    #region Properties

    public string Text { get; set; }

    public Style Style { get; set; }

    #endregion
}
