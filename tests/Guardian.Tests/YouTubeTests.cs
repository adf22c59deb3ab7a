using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xunit;

namespace Guardian.Tests;

// The YouTube page of a child: linking the child's Google account through OAuth (the authorize page in the browser, the
// redirect through UrlSchemeInterceptor), its liked videos and subscribed channels, the browser, feedback, and the errors
[Collection("api")]
public class YouTubeTests(ApiFixture api)
{
    const string Redirect = "open com.googleusercontent.apps.guardian-parental:/oauth2redirect";
    string childId;

    // A logged-in parent with one child, on the child's YouTube page
    async Task<string> OpenYouTube(Action beforeOpening = null)
    {
        var parent = new ParentModel { Name = "Ana Souza".EncryptString(), Email = $"y{Guid.NewGuid():N}@example.com", Platform = "Android" };
        parent._id = await ParentBusiness.Save(parent);
        childId = await ChildBusiness.Save(new ChildModel { ParentId = parent._id, Name = "Davi".EncryptString() });
        Phone.Start(loggedIn: parent);
        beforeOpening?.Invoke();
        return Phone.Do("item lstChildren 0", "tap btnYouTube");
    }

    // The child's Google account as YouTube keeps it: its authorization code and access token
    async Task<(string Code, string Token)> Account(int channels, int videos)
    {
        var account = await api.Send("youtube/account", new
        {
            Subscriptions = Enumerable.Range(1, channels).Select(i => new { ChannelId = "UC" + i, Title = "Canal " + i, Thumbnail = $"https://img.example/c{i}.jpg" }),
            LikedVideos = Enumerable.Range(1, videos).Select(i => new { Id = "v" + i, Title = "Vídeo " + i, ChannelTitle = "Canal " + i, Thumbnail = $"https://img.example/v{i}.jpg" }),
        });
        return ((string)account["code"], (string)account["access_token"]);
    }

    static string Link(string query) => Phone.Do("tap BtnNext", "tap BtnNext2", "tap BtnAskPermission", $"{Redirect}?{query}");

    [Fact]
    public async Task LinkingAnAccountListsItsVideosAndChannels()
    {
        var (code, token) = await Account(channels: 2, videos: 1);
        Assert.Contains(AppResources.GostariVoceVejaYoutube, await OpenYouTube());

        var authorize = Phone.Do("tap BtnNext", "tap BtnNext2", "tap BtnAskPermission");
        Assert.Contains($"[browser] {ApiFixture.Url}oauth/authorize?client_id=guardian-parental.apps.googleusercontent.com&redirect_uri=com.googleusercontent.apps.guardian-parental", authorize);

        var videos = Phone.Do($"{Redirect}?code={code}");
        Assert.Contains("== YouTube", videos);
        Assert.Contains("[lstVideos] ListView: 1 items", videos);
        Assert.Contains("Vídeo 1 | Canal 1", videos);
        Assert.Contains("1: Image: https://img.example/c2.jpg | Canal 2", Phone.Do("tab 1"));

        Assert.Equal(token, SessionManager.Get<YouTubeAccessModel>(SessionKey.YoutubeAccessModel).AccessToken);
        Assert.Equal(2, SessionManager.Get<List<YouTubeModel>>(SessionKey.YoutubeListModel).Single(y => y.ChildId == childId).Channels.Count);
    }

    [Fact]
    public async Task AVideoOrAChannelOpensOnceInTheBrowser()
    {
        var code = (await Account(channels: 2, videos: 1)).Code;
        await OpenYouTube();
        Link("code=" + code);

        var video = Phone.Do("item lstVideos 0");
        Assert.Single(Regex.Matches(video, Regex.Escape("[browser] https://www.youtube.com/watch?v=v1")));
        Assert.Contains("[browser] https://www.youtube.com/channel/UC2", Phone.Do("tab 1", "item lstSubscribers 1"));
    }

    [Fact]
    public async Task TheFeedbackLinkOpensFeatureFeedbackAndLeavingALinkedPageAsksOnce()
    {
        var code = (await Account(channels: 1, videos: 1)).Code;
        await OpenYouTube();
        Assert.Contains("== FeatureFeedback (modal)", Phone.Do("tap \"Avaliar\""));

        Phone.Do("back");
        Link("code=" + code);
        Assert.Contains("== FeatureFeedback (modal)", Phone.Do("back"));
        Assert.Contains("== NewHome", Phone.Do("back", "item lstChildren 0", "tap btnYouTube", "back"));
    }

    [Fact]
    public async Task ACancelledOrRefusedLinkingShowsTheErrorAndCanBeDoneAgain()
    {
        var code = (await Account(channels: 1, videos: 1)).Code;
        await OpenYouTube();

        var cancelled = Link("error=access_denied");
        Assert.Contains($"ALERT: {AppResources.YouTubeOps} / {AppResources.YouTubeError}", cancelled);
        Assert.Contains($"ALERT: {AppResources.YouTubeOps} / {AppResources.YouTubeError}", Phone.Do("answer OK", "tap BtnAskPermission", $"{Redirect}?code=unknown"));
        Assert.Null(SessionManager.Get<YouTubeAccessModel>(SessionKey.YoutubeAccessModel));

        Assert.Contains("[lstVideos] ListView: 1 items", Phone.Do("answer OK", "tap BtnAskPermission", $"{Redirect}?code={code}"));
    }

    [Fact]
    public async Task AnAccountWithoutChannelsOrVideosSaysSo()
    {
        var code = (await Account(channels: 0, videos: 0)).Code;
        await OpenYouTube();

        Assert.Contains($"ALERT: {AppResources.YouTubeOps} / {AppResources.YouTubeInscriteChannels}", Link("code=" + code));
        Assert.Contains($"ALERT: {AppResources.YouTubeOps} / {AppResources.YouTubeUnableChilds}", Phone.Do("answer OK"));
        Assert.Contains($"[lblNoVideos] Label: {AppResources.YouTubeUnableChilds}", Phone.Do("answer OK"));
        Assert.Contains($"[lblNoChannels] Label: {AppResources.YouTubeInscriteChannels}", Phone.Do("tab 1"));
    }

    [Fact]
    public async Task AStoredTokenThatExpiredAsksToLinkAgainAndOneTheApiRefusesSaysSo()
    {
        void Stored(int minutesLeft) => SessionManager.Set(SessionKey.YoutubeListModel, new List<YouTubeModel>
        {
            new YouTubeModel { ChildId = childId, Access = new YouTubeAccessModel { AccessToken = "ya29.revoked", ExpiresAt = DateTime.Now.AddMinutes(minutesLeft) } }
        });

        Assert.Contains(AppResources.GostariVoceVejaYoutube, await OpenYouTube(() => Stored(-5)));
        Assert.Empty(SessionManager.Get<List<YouTubeModel>>(SessionKey.YoutubeListModel));

        await OpenYouTube(() => Stored(30));
        Assert.Contains($"ALERT: {AppResources.YouTubeOps} / {AppResources.YouTubeInscriteChannels}", Phone.Do("show"));
    }
}
