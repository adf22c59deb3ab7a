// Stands in for Syncfusion.XForms.PopupLayout (Syncfusion's Xamarin.Forms popup, which can't be had here):
// SfPopupLayout, a popup holding one view (its PopupView) over the page, open while it is visible. On the console
// screen it shows as "popup" followed by its view when open, and nothing when closed.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    [ContentProperty("PopupView")]
    public class SfPopupLayout : View, IScreenElement
    {
        View popupView;

        public View PopupView
        {
            get => popupView;
            set
            {
                popupView = value;
                if (value != null)
                    value.Parent = this;
            }
        }

        string IScreenElement.ScreenText => "popup";

        IEnumerable<Element> IScreenElement.ScreenChildren => popupView == null ? Enumerable.Empty<Element>() : new Element[] { popupView };

        bool IScreenElement.ScreenCommand(string verb, string argument) => false;
    }
}
