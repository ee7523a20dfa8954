using TTCommons.Utils;

namespace MalwareTerminator.Entities.IE
{
    /// <summary>
    /// An Internet Explorer search scope, by its full key path.
    /// </summary>
    public class IESearchProvider : UnwantedStuff
    {
        private readonly string _searchScopeKey;

        public IESearchProvider(string searchScopeKey)
        {
            _searchScopeKey = searchScopeKey;
        }

        public override void Remove()
        {
            RegistryHelper.DeleteRegKey(_searchScopeKey);
        }
    }
}
