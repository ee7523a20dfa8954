using System.Collections.Generic;
using TTCommons.Utils;

namespace MalwareTerminator.Entities.System
{
    /// <summary>
    /// Registry keys of the definition, by full paths that may hold variables.
    /// </summary>
    public class UnwantedRegKeys : UnwantedStuff
    {
        private readonly List<string> _keys;
        private readonly string _appPath;

        public UnwantedRegKeys(List<string> regKeyList, string appPath)
        {
            _keys = regKeyList;
            _appPath = appPath;
        }

        public override void Remove()
        {
            foreach (var key in _keys)
            {
                var keyName = VariableHelper.ReplaceVariables(key, _appPath);
                if (keyName != null)
                {
                    RegistryHelper.DeleteRegKey(keyName);
                }
            }
        }
    }
}
