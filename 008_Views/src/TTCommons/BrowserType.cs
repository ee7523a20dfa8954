namespace TTCommons
{
    /// <summary>
    /// The browsers, and the system, whose settings are scanned and watched. InternetExplorer and
    /// FireFox are the second spellings some callers use; they are the same values as IE and
    /// Firefox.
    /// </summary>
    public enum BrowserType
    {
        IE,
        Firefox,
        Chrome,
        System,
        Shortcut,
        InternetExplorer = IE,
        FireFox = Firefox
    }
}
