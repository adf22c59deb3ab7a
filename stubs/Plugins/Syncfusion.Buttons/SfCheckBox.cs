// Stands in for Syncfusion.XForms.Buttons (Syncfusion's Xamarin.Forms buttons, which can't be had here):
// SfCheckBox, a check box with a caption whose IsChecked (bool?) raises StateChanged when it changes.
// On the console screen it shows as "[x] caption" / "[ ] caption"; `toggle` (or `tap`) checks or unchecks it.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    public class SfCheckBox : View, IScreenElement
    {
        bool? isChecked = false;
        string text;

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                OnPropertyChanged();
                StateChanged?.Invoke(this, new StateChangedEventArgs(value));
            }
        }

        public string Text
        {
            get => text;
            set
            {
                text = value;
                OnPropertyChanged();
            }
        }

        string IScreenElement.ScreenText => (IsChecked == true ? "[x]" : IsChecked == null ? "[-]" : "[ ]") + (string.IsNullOrEmpty(Text) ? "" : " " + Text);

        IEnumerable<Element> IScreenElement.ScreenChildren => Enumerable.Empty<Element>();

        bool IScreenElement.ScreenCommand(string verb, string argument)
        {
            if ((verb != "toggle" && verb != "tap") || !IsEnabled)
                return false;
            IsChecked = IsChecked != true;
            return true;
        }
    }
}
