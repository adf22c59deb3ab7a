// Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Graphics(.Drawables): views found by id,
// the layout inflater, toasts (printed on the console screen as `[toast] text`), the seek bar and its drawables (the
// colours set on them show on the slider's line as #RRGGBB).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;

namespace Android.Views
{
    public enum GravityFlags { Center = 17 }

    public class View : Java.Lang.Object
    {
        public int Id { get; set; }
        public int Height { get; }
        public Resources Resources { get; } = new Resources();

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        // what the view shows as text, in order; and, on the console screen, beyond its element and the commands it takes
        internal virtual IEnumerable<string> Texts => Enumerable.Empty<string>();
        internal virtual string ScreenText => null;
        internal virtual bool ScreenCommand(string verb, string argument) => false;

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override IEnumerable<string> Texts => Children.SelectMany(c => c.Texts);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public View Inflate(int resource, ViewGroup root) => AndroidDevice.Inflate(resource);
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

        public void Show() => Xamarin.Forms.ConsoleScreen.Print("[toast] " + text);
    }

    public class TextView : View
    {
        public string Text { get; set; }

        internal override IEnumerable<string> Texts => new[] { Text };
    }

    public class SeekBar : View
    {
        public Drawable Thumb { get; private set; } = new Drawable();
        public ColorStateList ProgressTintList { get; set; }
        public PorterDuff.Mode ProgressTintMode { get; set; }
        public ColorStateList ProgressBackgroundTintList { get; set; }
        public PorterDuff.Mode ProgressBackgroundTintMode { get; set; }

        public void SetThumb(Drawable thumb) => Thumb = thumb;

        internal override string ScreenText => Thumb.Filter == null && ProgressTintList == null && ProgressBackgroundTintList == null ? null
            : $"(thumb {Thumb.Filter}, progress {ProgressTintList}, background {ProgressBackgroundTintList})";
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        internal int Argb;

        public override string ToString() => $"#{Argb & 0xFFFFFF:X6}";
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcIn = 5 }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int IntrinsicWidth => 48;
        public int IntrinsicHeight => 48;
        public Rect Bounds { get; } = new Rect();

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds.Left = left;
            Bounds.Top = top;
            Bounds.Right = right;
            Bounds.Bottom = bottom;
        }

        internal Color? Filter { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => Filter = color;
    }
}
