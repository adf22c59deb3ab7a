// Stands in for ZXing.Net.Mobile.Forms (the real one can't be had here): the scanner page shows the camera, and what
// the camera reads comes from the console command `scan TEXT`, delivered to the scanner page on top while it scans.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZXing
{
    public class Result
    {
        public Result(string text) => Text = text;

        public string Text { get; }

        public override string ToString() => Text;
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        static ZXingScannerPage shown;

        static ZXingScannerPage() => ConsoleScreen.AddCommand("scan", text =>
        {
            if (shown?.IsScanning == true)
                shown.OnScanResult?.Invoke(new Result(text.Trim()));
            else
                ConsoleScreen.Print("[câmera] nenhum leitor de código aberto");
            return Task.CompletedTask;
        });

        public ZXingScannerPage()
        {
            Title = "Scanner";
            Content = new Label { Text = "[câmera] aponte para o código QR (scan TEXTO)" };
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            shown = this;
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsScanning = false;
            if (shown == this)
                shown = null;
        }
    }
}
