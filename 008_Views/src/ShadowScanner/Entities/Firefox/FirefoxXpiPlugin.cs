using System.IO;

namespace MalwareTerminator.Entities.Firefox
{
    /// <summary>
    /// A Firefox extension installed as an .xpi file.
    /// </summary>
    public class FirefoxXpiPlugin : UnwantedStuff
    {
        private readonly string _xpiPath;

        public FirefoxXpiPlugin(string xpiPath)
        {
            _xpiPath = xpiPath;
        }

        public override void Remove()
        {
            File.Delete(_xpiPath);
        }
    }
}
