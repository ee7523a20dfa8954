using MalwareTerminator.Utils;

namespace MalwareTerminator.Entities.IE
{
    /// <summary>
    /// An Internet Explorer homepage of the definition.
    /// </summary>
    public class IEHomepage : UnwantedStuff
    {
        public const string BlankPage = "about:blank";

        public override void Remove()
        {
            HomepageHelper.SetIeHomepage(BlankPage);
        }
    }
}
