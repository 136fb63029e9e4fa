// Stand-in for ZXing.Mobile.MobileBarcodeScanner (package ZXing.Net.Mobile, not served here): the
// full-screen camera scanner. The device has no camera here, so the scan is the code the person
// gives the device as an input of kind "scan" ("cancel" backs out of the scanner).
using System.Threading.Tasks;
using DeviceHub;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>Opens the scanner and waits for a code: its result, or null when the scan is cancelled.</summary>
        public async Task<Result> Scan()
        {
            string lstrCode = await StandInDevice.RequestInput("scan", "point the camera at a barcode");
            return lstrCode == null ? null : new Result(lstrCode);
        }
    }
}
