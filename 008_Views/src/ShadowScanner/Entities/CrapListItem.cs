using System.Collections.Generic;
using MalwareTerminator.Utils;

namespace MalwareTerminator.Entities
{
    /// <summary>
    /// What a scan found for one definition, and whether the user chose to remove it.
    /// </summary>
    public class CrapListItem : ViewModelBase
    {
        private bool _shouldBeRemoved;

        public CrapListItem(CrapDefinition definition)
        {
            Definition = definition;
            Findings = new List<UnwantedStuff>();
        }

        public CrapDefinition Definition { get; private set; }

        public List<UnwantedStuff> Findings { get; private set; }

        public bool ShouldBeRemoved
        {
            get { return _shouldBeRemoved; }
            set
            {
                _shouldBeRemoved = value;
                InvokePropertyChanged("ShouldBeRemoved");
            }
        }
    }
}
