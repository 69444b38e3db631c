/*
 * States of a queued item: waiting, in progress, done, or not found.
 */
namespace Albelio.Solrimex.Mobile.Models
{
    public enum QueueStatus
    {
        ToDownload,
        Downloading,
        Downloaded,
        NotFound
    }
}
