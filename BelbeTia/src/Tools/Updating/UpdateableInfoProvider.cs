namespace BelbeTia.Tools.Updating
{
    /// <summary>
    /// Holds the version of the program's updateable information.
    /// </summary>
    public class UpdateableInfoProvider
    {
        private static readonly UpdateableInfoProvider _instance = new UpdateableInfoProvider();

        public static UpdateableInfoProvider Instance
        {
            get { return _instance; }
        }

        public int InfoVersion { get; set; }
    }
}
