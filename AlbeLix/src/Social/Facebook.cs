using System.Windows.Forms;
using AlbeLix.Internet;
using System;
using System.Net;

namespace AlbeLix.Social
{
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class Facebook : SocialService
    {
        /// <summary>
        /// Fields are set directly so the URL is composed once at the end rather than by every
        /// property setter.
        /// </summary>
        public Facebook(string linkUrl, string imageUrl, string title, string description, string message)
        {
            _linkUrl = linkUrl;
            _imageUrl = imageUrl;
            _title = title;
            _message = message;
            _description = description;

            ShouldCopyMessageToClipboardOnClick = true;

            ComposeUrl();
        }

        public override void ComposeUrl()
        {
            // The summary comes from the message. The description is not in the URL and only
            // reaches the clipboard in Share. Values are inserted URL encoded.
            _shareUrl = string.Format("https://www.facebook.com/sharer/sharer.php?s=100&p[url]={0}&p[images][0]={1}&p[title]={2}&p[summary]={3}", WebUtility.UrlEncode(_linkUrl), WebUtility.UrlEncode(_imageUrl), WebUtility.UrlEncode(_title), WebUtility.UrlEncode(_message));
        }
    }
}
