using System.IO;
using AbAdminService;
using AbAdminService.AdminCommands;

namespace MalwareTerminator.Entities.Shortcut
{
    /// <summary>
    /// A browser shortcut whose arguments carry a homepage URL of the definition.
    /// </summary>
    public class Shortcut : UnwantedStuff
    {
        private readonly string _path;

        public Shortcut(string directoryName, string fileName)
        {
            _path = Path.Combine(directoryName, fileName);
        }

        /// <summary>
        /// Strips the shortcut's arguments.
        /// </summary>
        public override void Remove()
        {
            AdminHelper.ExecuteCommand(new SanitizeShortcut(new FileInfo(_path)));
        }
    }
}
