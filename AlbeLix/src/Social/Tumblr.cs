/*
 * Share target that sends the link without its scheme, plus the title and the description, to the
 * Tumblr share page.
 */
using AlbeLix.Internet;
using System;
using System.Net;

namespace AlbeLix.Social
{
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class Tumblr : SocialService
    {
        public Tumblr(string linkUrl, string title, string description)
        {
            _linkUrl = linkUrl;
            _title = title;
            _description = description;
            ComposeUrl();
        }

        public override void ComposeUrl()
        {
            if (_linkUrl.StartsWith("https://"))
            {
                _linkUrl = _linkUrl.Substring(8);
            }
            if (_linkUrl.StartsWith("http://"))
            {
                _linkUrl = _linkUrl.Substring(7);
            }

            _shareUrl = string.Format("http://www.tumblr.com/share/link?url={0}&name={1}&description={2}", WebUtility.UrlEncode(_linkUrl), WebUtility.UrlEncode(_title), WebUtility.UrlEncode(_description));
        }
    }
}
