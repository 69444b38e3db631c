/*
 * An enum without members; only its default value 0 exists.
 */
namespace Albelio.Solrimex.Mobile.ViewModels
{
    public enum MarkerShape
    {
    }
}
