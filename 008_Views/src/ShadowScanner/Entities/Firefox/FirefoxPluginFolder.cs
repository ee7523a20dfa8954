using System.IO;

namespace MalwareTerminator.Entities.Firefox
{
    /// <summary>
    /// A Firefox extension installed as a folder.
    /// </summary>
    public class FirefoxPluginFolder : UnwantedStuff
    {
        private readonly string _folderPath;

        public FirefoxPluginFolder(string folderPath)
        {
            _folderPath = folderPath;
        }

        public override void Remove()
        {
            if (Directory.Exists(_folderPath))
            {
                Directory.Delete(_folderPath, true);
            }
        }
    }
}
