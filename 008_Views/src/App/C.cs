namespace MalwareTerminator
{
    /// <summary>
    /// Short names for the program's singletons.
    /// </summary>
    public static class C
    {
        /// <summary>
        /// The tray, where the balloons are shown.
        /// </summary>
        public static TrayManager N
        {
            get { return TrayManager.Singleton; }
        }
    }
}
