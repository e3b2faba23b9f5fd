// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView (ZXing.Net.Mobile is not served here): the
// camera view. The camera is the phone: it hands each decoded code to RaiseScanResult, which
// reports it through OnScanResult while the view scans and analyses and the format is wanted.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), null);

        /// <summary>Whether the camera is on.</summary>
        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        /// <summary>Whether camera frames are decoded (the camera can stay on while this is off).</summary>
        public bool IsAnalyzing
        {
            get { return (bool)GetValue(IsAnalyzingProperty); }
            set { SetValue(IsAnalyzingProperty, value); }
        }

        public MobileBarcodeScanningOptions Options
        {
            get { return (MobileBarcodeScanningOptions)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        /// <summary>
        /// The camera decoded a code: raises OnScanResult only while IsScanning and IsAnalyzing and
        /// when the format is in Options.PossibleFormats (no options or an empty list = any format).
        /// Returns whether the result was delivered.
        /// </summary>
        public bool RaiseScanResult(Result result)
        {
            if (result == null || !IsScanning || !IsAnalyzing)
                return false;

            var formats = Options?.PossibleFormats;
            if (formats != null && formats.Count > 0 && !formats.Contains(result.BarcodeFormat))
                return false;

            OnScanResult?.Invoke(result);
            return true;
        }
    }
}
