// Stands in for Xamarin.Essentials (the real library can't be had here): what the phone does when the app
// opens a page in the browser, hands a URI to the system, or copies text, shown on the console screen.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred }

    public enum BrowserTitleMode { Show }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color? PreferredToolbarColor { get; set; }
        public System.Drawing.Color? PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, new BrowserLaunchOptions());

        public static Task<bool> OpenAsync(string uri, BrowserLaunchOptions options)
        {
            ConsoleScreen.Print($"[browser] {new Uri(uri).AbsoluteUri}");
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            ConsoleScreen.Print($"[launcher] {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            ConsoleScreen.Print($"[clipboard] {text}");
            return Task.CompletedTask;
        }
    }
}
