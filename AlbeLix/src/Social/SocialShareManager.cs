/*
 * Builds share URLs for four networks from one set of title, link, image and summary, and opens
 * the one that is asked for. ComposeUrl fills all four URL fields once. Share only picks a field
 * and passes it to InternetTools.OpenURL, so ComposeUrl, called directly or through the
 * four-argument constructor, must run first or a null URL is passed on.
 */
using System;
using System.Net;
using AlbeLix.Internet;

namespace AlbeLix.Social
{
   [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class SocialShareManager
    {
        /// <summary>
        /// Set after the first full compose. Later ComposeUrl calls return without changing
        /// anything, so an instance cannot be given new content.
        /// </summary>
        private bool _isComposed;
        private string _twitterUrl;
        private string _facebookUrl;
        private string _googlePlusUrl;
        private string _tumblrUrl;
        public SocialShareManager() { }

        public SocialShareManager(string title, string linkUrl, string imageUrl, string summary)
        {
            ComposeUrl(title, linkUrl, imageUrl, summary);
        }
        /// <summary>
        /// Compose the Social networks urls
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="linkUrl">Link url</param>
        /// <param name="imageUrl">Image url</param>
        /// <param name="summary">Text</param>
        public void ComposeUrl(string title, string linkUrl, string imageUrl, string summary)
        {
            if (_isComposed) return;

            var formattedLink = linkUrl;
            _facebookUrl = string.Format("https://www.facebook.com/sharer/sharer.php?s=100&p[url]={0}&p[images][0]={1}&p[title]={2}&p[summary]={3}", WebUtility.UrlEncode(linkUrl), WebUtility.UrlEncode(imageUrl), WebUtility.UrlEncode(title), WebUtility.UrlEncode(summary));
            // The Twitter text is the summary alone; neither the link nor the title is included.
            _twitterUrl = string.Format("https://twitter.com/intent/tweet?text={0}", WebUtility.UrlEncode(summary));
            _googlePlusUrl = string.Format("https://plus.google.com/share?url={0}", WebUtility.UrlEncode(linkUrl));

            if (formattedLink.StartsWith("http://")) formattedLink = formattedLink.Substring(7);
            _tumblrUrl = string.Format("http://www.tumblr.com/share/link?url={0}&name={1}&description={2}", WebUtility.UrlEncode(formattedLink), WebUtility.UrlEncode(title), WebUtility.UrlEncode(summary));

            _isComposed = true;
        }

        /// <summary>
        /// Share in social networks
        /// </summary>
        /// <param name="network"></param>
        public void Share(SocialNetwork network)
        {
            switch (network)
            {
                case SocialNetwork.Facebook:
                    InternetTools.OpenURL(_facebookUrl);
                    break;
                case SocialNetwork.Twitter:
                    InternetTools.OpenURL(_twitterUrl);
                    break;
                case SocialNetwork.GooglePlus:
                    InternetTools.OpenURL(_googlePlusUrl);
                    break;
                    case SocialNetwork.Tumblr:
                    InternetTools.OpenURL(_tumblrUrl);
                    break;
                default:
                    // Any value outside the four handled members, such as an integer cast to
                    // SocialNetwork, throws.
                    throw new ArgumentOutOfRangeException("network");
            }
        }
    }
}
