/*
 * Base for share targets: each derived class stores its strings in the internal fields and builds
 * _shareUrl in ComposeUrl. Every property setter reruns ComposeUrl, so _shareUrl follows the
 * latest values. Share may first copy the description to the clipboard, then passes _shareUrl to
 * InternetTools.OpenURL, and then raises Shared with whether the copy happened.
 */
using System;
using System.Windows.Forms;
using AlbeLix.Internet;

namespace AlbeLix.Social
{
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public abstract class SocialService
    {
        public delegate void SharedEventHandler(SocialService service, SharedEventArgs e);

        /// <summary>
        /// Set by each derived ComposeUrl and read by Share.
        /// </summary>
        internal string _shareUrl;
        internal string _description;
        internal string _imageUrl;
        internal string _linkUrl;
        internal string _message;
        internal string _title;
        private bool _copiedDescriptionToClipboard;

        public abstract void ComposeUrl();

        public bool ShouldCopyMessageToClipboardOnClick { get; set; }

        public string LinkUrl
        {
            get { return _linkUrl; }
            set
            {
                _linkUrl = value;
                // Recomposes after every assignment. Tumblr's ComposeUrl rewrites the stored link,
                // so LinkUrl can read back differently from what was set.
                ComposeUrl();
            }
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                _imageUrl = value;
                ComposeUrl();
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                ComposeUrl();
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                ComposeUrl();
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                ComposeUrl();
            }
        }

        public bool CopiedDescriptionToClipboard
        {
            get { return _copiedDescriptionToClipboard; }
            set
            {
                if (value != _copiedDescriptionToClipboard)
                {
                    _copiedDescriptionToClipboard = value;
                }
            }
        }

        public event SharedEventHandler Shared;

        public void InvokeShared(SharedEventArgs e)
        {
            // Copying the delegate to a local means a handler removed by another thread between
            // the check and the call cannot cause a null reference.
            SharedEventHandler handler = Shared;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Only GooglePlus and Facebook instances copy text, and only when the flag is on and
        /// Description is non-empty; every other case reports false.
        /// </summary>
        public void Share()
        {
            //Copy message/text to Clipboard
            if (ShouldCopyMessageToClipboardOnClick && (this is GooglePlus || this is Facebook) && !string.IsNullOrEmpty(Description))
            {
                // Clipboard.SetText needs an STA thread; without one Share stops before the URL
                // is opened. A null or empty description is not copied.
                Clipboard.SetText(Description); //=> we need to to this since Facebook and G+ aren't accepting Url parameters
                CopiedDescriptionToClipboard = true;
            }
            else
            {
                // Reset on every share, so a true from an earlier call is not reported again.
                CopiedDescriptionToClipboard = false;
            }

            InternetTools.OpenURL(_shareUrl);
            // Raised after the URL has been passed on, with the flag value from this call.
            InvokeShared(new SharedEventArgs(CopiedDescriptionToClipboard));
        }

        /// <summary>
        /// Carries the clipboard result of one Share call to Shared handlers.
        /// </summary>
        public class SharedEventArgs : EventArgs
        {
            private bool _copiedDescriptionToClipboard;

            public SharedEventArgs(bool copiedToClipboard)
            {
                CopiedDescriptionToClipboard = copiedToClipboard;
            }

            public bool CopiedDescriptionToClipboard
            {
                get { return _copiedDescriptionToClipboard; }
                set
                {
                    if (value != _copiedDescriptionToClipboard)
                    {
                        _copiedDescriptionToClipboard = value;
                    }
                }
            }
        }
    }
}
