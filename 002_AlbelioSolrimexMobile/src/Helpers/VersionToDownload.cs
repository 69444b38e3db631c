/*
 * Result of ShouldDownload: the download kind and the previously stored date.
 */
using System;

namespace Albelio.Solrimex.Mobile.Helpers
{
    public class VersionToDownload
    {
        public DownloadType DownloadType { get; set; }
        public DateTime LastModified { get; set; }
    }
}
