using System.Collections.Generic;
using TTCommons.Utils;

namespace MalwareTerminator.Entities.System
{
    /// <summary>
    /// Registry values of the definition, each a full key path, a backslash and the value name.
    /// </summary>
    public class UnwantedRegValues : UnwantedStuff
    {
        private readonly List<string> _values;

        public UnwantedRegValues(List<string> regValueList)
        {
            _values = regValueList;
        }

        public override void Remove()
        {
            foreach (var value in _values)
            {
                var fullName = VariableHelper.ReplaceVariables(value);
                if (fullName == null)
                {
                    continue;
                }
                var split = fullName.LastIndexOf('\\');
                RegistryHelper.DeleteRegValue(fullName.Substring(0, split), fullName.Substring(split + 1));
            }
        }
    }
}
