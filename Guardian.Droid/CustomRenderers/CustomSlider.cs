using Android.Content.Res;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XF= Xamarin.Forms;
using Guardian.CustomRenderers;

namespace Guardian.Droid.CustomRenderers
{
    public class CustomSlider : SliderRenderer
    {
        private Guardian.CustomRenderers.CustomSlider view;
         
        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);
 
            if (e.OldElement == null && e.NewElement != null)
            {
                view = (Guardian.CustomRenderers.CustomSlider)Element;
                if (!string.IsNullOrEmpty(view.ThumbImage))
                {
                    Control.SetThumb(ResourceManager.GetDrawable(Resources, view.ThumbImage));
                }
                else if (view.ThumbColor != XF.Color.Default || view.MaxColor != XF.Color.Default || view.MinColor != XF.Color.Default)
                {
                    Control.Thumb.SetColorFilter(view.ThumbColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                }

                Control.ProgressTintList = ColorStateList.ValueOf(view.MinColor.ToAndroid());
                Control.ProgressTintMode = PorterDuff.Mode.SrcIn;

                Control.ProgressBackgroundTintList = ColorStateList.ValueOf(view.MaxColor.ToAndroid());
                Control.ProgressBackgroundTintMode = PorterDuff.Mode.SrcIn;
            }
        } 
        // Note: This part is necessary to make the thumb caddy look like iOS one.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            if ((int)Android.OS.Build.VERSION.SdkInt < 16)
            {
                return;
            }
             
            if (Control == null)
            {
                return;
            }

            var seekBar = Control;
            var thumb = seekBar.Thumb;

            var thumbTop = seekBar.Height / 2 - thumb.IntrinsicHeight / 2;
            thumb.SetBounds(thumb.Bounds.Left, thumbTop, thumb.Bounds.Left + thumb.IntrinsicWidth, thumbTop + thumb.IntrinsicHeight);
        }
    }
}
