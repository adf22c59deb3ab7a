/*
 * Nested classes mirroring a YouTube list response: a list of items, each with an ID and a snippet
 * holding the title, channel, resource channel ID and high and standard thumbnail URLs.
 */
using System;
using System.Collections.Generic;

namespace Guardian.PCL.Models
{
    //As classes foram geradas com https://json2csharp.com/json-to-csharp#
    public class YouTubeModel
    {
        public List<Items> Items { get; set; }
    }

    /// <summary>
    /// Named Items, the same as the property that holds it in YouTubeModel.
    /// </summary>
    public class Items
    {
        public String Id { get; set; }
        public SnippetModel Snippet { get; set; }
    }

    public class SnippetModel
    {
        public String Title { get; set; }
        public ThumbnailsModel Thumbnails { get; set; }
        public String ChannelTitle { get; set; }
        /// <summary>
        /// Only ChannelId is mapped from the resource object; any other fields in the JSON are not
        /// kept.
        /// </summary>
        public ResourceIdModel ResourceId { get; set; }
    }

    public class ResourceIdModel
    {
        public String ChannelId { get; set; }
    }

    /// <summary>
    /// Only the high and standard sizes are kept, and either may be null if missing.
    /// </summary>
    public class ThumbnailsModel
    {
        public ThumbUrlModel High { get; set; }
        public ThumbUrlModel Standard { get; set; }
    }

    public class ThumbUrlModel
    {
        public String Url { get; set; }
    }
}
