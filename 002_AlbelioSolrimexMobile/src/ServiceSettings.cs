namespace Albelio.Solrimex.Mobile
{
    /// <summary>
    /// The app's own version, sent with every request and compared as a decimal with the
    /// LastAppVersion the server reports, and the version whose first start clears the wizard
    /// databases.
    /// </summary>
    public static class ServiceSettings
    {
        public static string Version = "1";
        public static int ReIndexVersion = 1;
    }
}
