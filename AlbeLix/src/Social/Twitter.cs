using AlbeLix.Internet;
using System;
using System.Net;

namespace AlbeLix.Social
{
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class Twitter : SocialService
    {
        public Twitter(string linkUrl, string message)
        {
            _linkUrl = linkUrl;
            _message = message;
            ComposeUrl();
        }

        public override void ComposeUrl()
        {
            // Reads through the properties, which return the same fields. Values go in URL encoded.
            _shareUrl = string.Format("https://twitter.com/intent/tweet?text={0}&url={1}", WebUtility.UrlEncode(Message), WebUtility.UrlEncode(LinkUrl));
        }
    }
}
