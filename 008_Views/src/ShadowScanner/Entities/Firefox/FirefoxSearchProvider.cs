using System.IO;

namespace MalwareTerminator.Entities.Firefox
{
    /// <summary>
    /// A search plugin XML in a profile's searchplugins folder.
    /// </summary>
    public class FirefoxSearchProvider : UnwantedStuff
    {
        public string SearchProviderXml { get; set; }

        /// <summary>
        /// Deletes the XML and, as the background guard does, the profile's search.json, so that
        /// Firefox rebuilds its list of search engines.
        /// </summary>
        public override void Remove()
        {
            File.Delete(SearchProviderXml);
            File.Delete(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(SearchProviderXml)), "search.json"));
        }
    }
}
