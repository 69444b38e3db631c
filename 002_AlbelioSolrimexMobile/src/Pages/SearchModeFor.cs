/*
 * Two search modes: a normal search or a search for copying.
 */
namespace Albelio.Solrimex.Mobile.Pages
{
    public enum SearchModeFor
    {
        Normal,
        Copy
    }
}
