/*
 * Three download modes: full, partial, or skipping the download.
 */
namespace Albelio.Solrimex.Mobile.Helpers
{
    public enum DownloadType
    {
        Full,
        Partial,
        Skip
    }
}
