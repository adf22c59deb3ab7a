using System.Collections.Generic;
using Guardian.PCL.Models;

public class YouTubeModel
{
    public string ChildId { get; set; }
    public YouTubeAccessModel Access { get; set; }
    public List<YoutubeChannels> Channels { get; set; }
    public List<YouTubeVideos> Videos { get; set; }
}

public class YoutubeChannels
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Thumbnail { get; set; }
}

public class YouTubeVideos
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string ChannelTitle { get; set; }
    public string Thumbnail { get; set; }
}
