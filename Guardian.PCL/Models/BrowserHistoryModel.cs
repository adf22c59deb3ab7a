/*
 * Holds one browsing-history entry for a device, with display properties kept out of JSON that
 * derive a scheme-free URL, a date text and an icon name from the stored fields.
 */
using System;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Newtonsoft.Json;

public class BrowserHistoryModel  {

    public string _id { get; set; }
    public string IMEI { get; set; }
    public DateTime InsertDate { get; set; }
    public string Url { get; set; }
    public BrowserBlock IsLocked { get; set; }

    [JsonIgnore]
    private string NoHttp
    {
        get
        {
            if (Url.StartsWith("https://"))
            {
                return Url.Substring(8);
            }

            if (Url.StartsWith("http://"))
            {
                return Url.Substring(7);
            }

            return Url;
        }
    }

    [JsonIgnore]
    public string FormattedUrl
    {
        get => NoHttp;
    }

    [JsonIgnore]
    public string FormatedDate
    {
        get { return Extensions.ConvertToBrazilianDate(InsertDate); }
    }

    [JsonIgnore]
    public string ImageSource
    {
        get
        {
            switch (IsLocked)
            {
                case BrowserBlock.NoBlock:
                    return "ic_unlock_rose.png";
                case BrowserBlock.ByDefault:
                    return "ic_lock_gray.png";
                case BrowserBlock.ByBrowser:
                    return "ic_guardian_lock.png";
                // Any IsLocked value other than the three listed cases gets the search icon.
                default:
                    return "ic_search_rose.png";
            }

        }
    }

    /// <summary>
    /// Not filled from JSON, so it stays false until set in code.
    /// </summary>
    [JsonIgnore]
    public bool ShowDaySeparator { get; set; }

    [JsonIgnore]
    public string DaySeparatorText { get; set; }
}
