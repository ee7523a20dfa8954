using System.Collections.Generic;
using System.Linq;
using MalwareTerminator.Entities;
using MalwareTerminator.Sources;
using MalwareTerminator.Utils;

namespace MalwareTerminator.Views.ViewModel
{
    /// <summary>
    /// The overview's state: the findings of the last scan, whether a removal is wanted, and ignoring a definition.
    /// </summary>
    public class OverviewModel : ViewModelBase
    {
        private static readonly OverviewModel _instance = new OverviewModel();
        private bool _shouldRemove;
        private CrapDefinition _ignoreToolbarDef;

        private OverviewModel()
        {
            CrapSource.Instance.ScanCompleted += (sender, args) => InvokePropertyChanged("List");
        }

        public static OverviewModel Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The findings per definition, for the overview's list.
        /// </summary>
        public List<KeyValuePair<CrapDefinition, CrapListItem>> List
        {
            get { return CrapSource.Instance.List.ToList(); }
        }

        /// <summary>
        /// Set when the user asks to remove the selected items; BrowserWaitControl waits for the browsers then.
        /// </summary>
        public bool ShouldRemove
        {
            get { return _shouldRemove; }
            set
            {
                _shouldRemove = value;
                InvokePropertyChanged("ShouldRemove");
            }
        }

        /// <summary>
        /// Setting a definition ignores it from now on and drops it from the list.
        /// </summary>
        public CrapDefinition IgnoreToolbarDef
        {
            get { return _ignoreToolbarDef; }
            set
            {
                _ignoreToolbarDef = value;
                DefinitionSource.IgnoreDefinition(value);
                CrapSource.Instance.List.Remove(value);
                InvokePropertyChanged("IgnoreToolbarDef");
                InvokePropertyChanged("List");
            }
        }
    }
}
