/*
 * Share target whose URL carries only the encoded link. The description is stored so that Share
 * can copy it to the clipboard, since ShouldCopyMessageToClipboardOnClick is turned on here.
 */
using AlbeLix.Internet;
using System;
using System.Net;

namespace AlbeLix.Social
{
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class GooglePlus : SocialService
    {
        public GooglePlus(string linkUrl, string description)
        {
            _linkUrl = linkUrl;
            _description = description;

            ShouldCopyMessageToClipboardOnClick = true;

            ComposeUrl();
        }

        public override void ComposeUrl()
        {
            _shareUrl = string.Format("https://plus.google.com/share?url={0}", WebUtility.UrlEncode(_linkUrl));
        }
    }
}
