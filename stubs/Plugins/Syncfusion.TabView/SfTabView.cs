// Stands in for Syncfusion.XForms.TabView (Syncfusion's Xamarin.Forms tab view, which can't be had here):
// SfTabView shows the Content of its selected SfTabItem under a row of tab headers. On the console screen
// it shows as "*0 Alerts | 1 Notifications" followed by the selected tab; `tab N` selects tab N.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode
    {
        Text,
        ImageOnly
    }

    [ContentProperty("Content")]
    public class SfTabItem : Element
    {
        View content;

        public string Title { get; set; }
        public double ImageWidth { get; set; }
        public double ImageHeight { get; set; }
        public string ExpandedIcon { get; set; }

        public View Content
        {
            get => content;
            set
            {
                content = value;
                if (value != null)
                    value.Parent = this;
            }
        }
    }

    [ContentProperty("Items")]
    public class SfTabView : View, IScreenElement
    {
        public IList<SfTabItem> Items { get; } = new List<SfTabItem>();
        public TabDisplayMode DisplayMode { get; set; }
        public int VisibleHeaderCount { get; set; }
        public bool EnableSwiping { get; set; } = true;
        public int SelectedIndex { get; set; }

        string IScreenElement.ScreenText =>
            string.Join(" | ", Items.Select((item, i) => (i == SelectedIndex ? "*" : "") + i + " " + (item.Title ?? item.ExpandedIcon)));

        IEnumerable<Element> IScreenElement.ScreenChildren =>
            SelectedIndex < Items.Count && Items[SelectedIndex].Content != null ? new Element[] { Items[SelectedIndex].Content } : Enumerable.Empty<Element>();

        bool IScreenElement.ScreenCommand(string verb, string argument)
        {
            if (verb != "tab" || !IsEnabled || !int.TryParse(argument, out var index) || index < 0 || index >= Items.Count)
                return false;
            SelectedIndex = index;
            return true;
        }
    }
}
