using AbStartup.Interfaces;

namespace MalwareTerminator.Scanner
{
    /// <summary>
    /// A program started at logon: a Run value or a file in a Startup folder.
    /// </summary>
    public class AutostartEntry : IAutostartEntry
    {
        public string Name { get; set; }

        public string RegistryKeyPath { get; set; }

        public string FilePath { get; set; }
    }
}
