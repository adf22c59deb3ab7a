using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Guardian.Shared.Interfaces;

namespace Guardian.Droid
{
    // The gallery's picture as a stream: the chooser's answer comes back through MainActivity.OnActivityResult
    public class PicturePickerImplementation : IPicturePicker
    {
        public Task<Stream> GetImageStreamAsync()
        {
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);

            var activity = (MainActivity)Xamarin.Forms.Forms.Context;
            activity.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            activity.StartActivityForResult(Intent.CreateChooser(intent, "Selecione uma foto"), MainActivity.PickImageId);

            return activity.PickImageTaskCompletionSource.Task;
        }
    }
}
