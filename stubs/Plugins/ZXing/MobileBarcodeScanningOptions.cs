// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanningOptions (ZXing.Net.Mobile is not served here;
// ZXing.Net core supplies Result and BarcodeFormat): what the camera scanner looks for.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>Whether the camera preview follows the device rotation; null = the platform default.</summary>
        public bool? AutoRotate { get; set; }

        /// <summary>Formats that are reported; an empty list means every format.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}
