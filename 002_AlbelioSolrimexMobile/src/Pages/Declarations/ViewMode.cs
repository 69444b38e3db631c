/*
 * Modes for declaration pages: creating new, editing, or view only.
 */
namespace Albelio.Solrimex.Mobile.Pages.Declarations
{
    public enum ViewMode
    {
        New,
        Edit,
        ViewOnly
    }
}
