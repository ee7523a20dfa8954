using TTCommons.Utils;

namespace MalwareTerminator.Entities.Firefox
{
    /// <summary>
    /// A Firefox extension registered as a value, named by its ID, of an Extensions key.
    /// </summary>
    public class FirefoxRegPlugin : UnwantedStuff
    {
        private readonly string _regKeyName;
        private readonly string _pluginId;

        public FirefoxRegPlugin(string regKeyName, string pluginId)
        {
            _regKeyName = regKeyName;
            _pluginId = pluginId;
        }

        public override void Remove()
        {
            RegistryHelper.DeleteRegValue(_regKeyName, _pluginId);
        }
    }
}
