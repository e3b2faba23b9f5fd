/*
 * Starts turn-by-turn navigation to a coordinate by opening a navigation app's URL scheme, and
 * opens that app's store listing so the user can install it. Both report failure without throwing:
 * the first returns false and the second writes the exception to the console.
 */
using System;
using Android.Content;
using Android.Net;
using MimeRel.Utils;
using Xamarin.Forms;

namespace MimeRel.Droid
{
    public class ExternalActions : IExternalActions
    {
        public bool OpenNavigation(double latitude, double longitude)
        {
            // Uses a dot as the decimal separator and no group separator, so a latitude of 40.5
            // prints as "40.5" even on devices whose culture uses a comma.
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberDecimalDigits = 6, NumberGroupSeparator = "" };
            string wazeUrl = "waze://?ll=" + latitude.ToString(provider) + "," + longitude.ToString(provider) + "&navigate=yes";
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(wazeUrl));
            var pm = MainActivity.Instance.PackageManager;
            var name = intent.ResolveActivity(pm);
            try
            {
                // Any exception while opening the URL becomes a false result.
                Device.OpenUri(new System.Uri(wazeUrl));                
                return true;
            }
            catch
            {
                return false;
            }
        }

        void IExternalActions.OpenNavigationInstaller()
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.waze"));
                MainActivity.Instance.StartActivity(intent);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }
    }
}
