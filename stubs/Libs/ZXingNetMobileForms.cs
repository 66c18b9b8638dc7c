// Stands in for ZXing.Net.Mobile.Forms (camera scanner page and barcode image view). There is no
// camera: the launcher or a test hands the scanned text to Deliver. The image view encodes with
// the served ZXing.Net and shows the result as a bitmap.
using System.IO;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public string DefaultOverlayTopText { get; set; }

        public string DefaultOverlayBottomText { get; set; }

        public bool DefaultOverlayShowFlashButton { get; set; }

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        // The camera read this text; only a scanning, analyzing page reports it.
        public void Deliver(string text)
        {
            if (IsScanning && IsAnalyzing)
                OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.CODE_128));
        }
    }

    public class ZXingBarcodeImageView : Image
    {
        BarcodeFormat format;
        EncodingOptions options;
        string value;

        public BarcodeFormat BarcodeFormat { get => format; set { format = value; Encode(); } }

        public EncodingOptions BarcodeOptions { get => options; set { options = value; Encode(); } }

        public string BarcodeValue { get => value; set { this.value = value; Encode(); } }

        void Encode()
        {
            if (string.IsNullOrEmpty(value))
                return;
            var writer = new BarcodeWriterPixelData { Format = format, Options = options ?? new EncodingOptions() };
            var pixels = writer.Write(value);
            // 32-bit top-down BMP of the BGRA pixels.
            var bmp = new MemoryStream();
            var w = new BinaryWriter(bmp);
            w.Write((byte)'B');
            w.Write((byte)'M');
            w.Write(54 + pixels.Pixels.Length);
            w.Write(0);
            w.Write(54);
            w.Write(40);
            w.Write(pixels.Width);
            w.Write(-pixels.Height);
            w.Write((short)1);
            w.Write((short)32);
            w.Write(0);
            w.Write(pixels.Pixels.Length);
            w.Write(new byte[16]);
            w.Write(pixels.Pixels);
            var data = bmp.ToArray();
            Source = ImageSource.FromStream(() => new MemoryStream(data));
        }
    }
}
