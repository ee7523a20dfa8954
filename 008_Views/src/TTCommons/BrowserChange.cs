namespace TTCommons
{
    /// <summary>
    /// A browser whose processes started or ended since the last look.
    /// </summary>
    public class BrowserChange
    {
        public BrowserChange(BrowserType browser, bool isActive)
        {
            Browser = browser;
            IsActive = isActive;
        }

        public BrowserType Browser { get; private set; }

        /// <summary>
        /// True when the browser runs now, false when it has ended.
        /// </summary>
        public bool IsActive { get; private set; }
    }
}
