using System.Collections.Generic;
using System.IO;
using TTCommons.Utils;

namespace MalwareTerminator.Entities.System
{
    /// <summary>
    /// Files and folders of the definition, by paths that may hold variables.
    /// </summary>
    public class UnwantedFiles : UnwantedStuff
    {
        private readonly List<string> _files;
        private readonly string _appPath;

        public UnwantedFiles(List<string> fileList, string appPath)
        {
            _files = fileList;
            _appPath = appPath;
        }

        /// <summary>
        /// Deletes each file, and each folder with its content.
        /// </summary>
        public override void Remove()
        {
            foreach (var file in _files)
            {
                var name = VariableHelper.ReplaceVariables(file, _appPath);
                if (name == null)
                {
                    continue;
                }
                if (Directory.Exists(name))
                {
                    Directory.Delete(name, true);
                }
                else if (File.Exists(name))
                {
                    File.Delete(name);
                }
            }
        }
    }
}
