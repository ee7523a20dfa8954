/*
 * Names the networks a share can be sent to; SocialShareManager.Share rejects any other value.
 */
namespace AlbeLix.Social
{
    public enum SocialNetwork
    {
        Facebook,
        Twitter,
        GooglePlus,
        Tumblr
    }
}
