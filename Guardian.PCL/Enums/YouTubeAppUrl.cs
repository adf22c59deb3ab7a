/*
 * Address prefixes, each ending at the point where a video or channel identifier is appended.
 */
namespace Guardian.PCL.Enums
{
    public static class YouTubeAppUrl
    {
        public const string OpenVideo = "https://www.youtube.com/watch?v=";
        public const string OpenChannel = "https://www.youtube.com/channel/";
    }
}
