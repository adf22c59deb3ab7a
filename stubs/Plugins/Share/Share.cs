// Stands in for Plugin.Share (the real one can't be had here): the phone's share sheet, which prints what is shared.
using System.Threading.Tasks;
using Plugin.Share.Abstractions;
using Xamarin.Forms;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Text { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareImplementation();
    }

    public class ShareImplementation : IShare
    {
        public Task<bool> Share(ShareMessage message)
        {
            ConsoleScreen.Print("[share] " + message.Text?.Replace("\n", " "));
            return Task.FromResult(true);
        }
    }
}
