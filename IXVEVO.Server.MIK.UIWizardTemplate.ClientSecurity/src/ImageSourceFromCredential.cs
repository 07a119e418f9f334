/*
 * WPF value converter that maps a factor name to its icon, for one-way bindings. Each known name
 * is matched exactly, case included, and gets a BitmapImage from a relative path under Images/.
 * Unknown names, the "No credential at all" placeholder, non-string values and null give null, so
 * no image is shown. The names covered are the same fifteen as in the converter's Intel-enabled
 * table. ConvertBack throws, so two-way bindings cannot use this converter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties;
namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public class ImageSourceFromCredential : IValueConverter
    {
        public object Convert(object value,
            Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value becomes null here, and a null string falls through to the default
            // case.
            string credentialName = value as string;
            ImageSource source = null;

            switch (credentialName)
            {
                case "Bluetooth":
                    source = new BitmapImage(new Uri(@"Images/CI_Bluetooth.png", UriKind.Relative));
                    break;
                case "Contactless Card":
                    source = new BitmapImage(new Uri(@"Images/CI_ContactlessCard.png", UriKind.Relative));
                    break;
                case "Fingerprint":
                    source = new BitmapImage(new Uri(@"Images/CI_Fingerprint.png", UriKind.Relative));
                    break;
                case "Intel Bluetooth":
                    source = new BitmapImage(new Uri(@"Images/CI_IntelBluetooth.png", UriKind.Relative));
                    break;
                case "Intel Fingerprint":
                    source = new BitmapImage(new Uri(@"Images/CI_IntelFingerprint.png", UriKind.Relative));
                    break;
                case "Intel PIN":
                    source = new BitmapImage(new Uri(@"Images/CI_IntelPin.png", UriKind.Relative));
                    break;
                case "Password":
                    source = new BitmapImage(new Uri(@"Images/CI_Password.png", UriKind.Relative));
                    break;
                case "PIN":
                    source = new BitmapImage(new Uri(@"Images/CI_PIN.png", UriKind.Relative));
                    break;
                case "Proximity Card":
                    source = new BitmapImage(new Uri(@"Images/CI_ProximityCard.png", UriKind.Relative));
                    break;
                case "RSA SecureID":
                    source = new BitmapImage(new Uri(@"Images/CI_RSA.png", UriKind.Relative));
                    break;
                case "Smart Card":
                    source = new BitmapImage(new Uri(@"Images/CI_Smartcard.png", UriKind.Relative));
                    break;
                case "Spare Key":
                    source = new BitmapImage(new Uri(@"Images/CI_SpareKey.png", UriKind.Relative));
                    break;
                case "Virtual Smart Card":
                    source = new BitmapImage(new Uri(@"Images/CI_VirtualSmartCard.png", UriKind.Relative));
                    break;
                case "Intel Face":
                    source = new BitmapImage(new Uri(@"Images/CI_IntelFace.png", UriKind.Relative));
                    break;
                case "Face":
                    source = new BitmapImage(new Uri(@"Images/CI_Face.png", UriKind.Relative));
                    break;
                default:
                    // Returns null directly; the shared return below only handles matched names.
                    return null;
            }


            return source;

        }

        /// <summary>
        /// Images cannot be turned back into names, so any call here throws.
        /// </summary>
        public object ConvertBack(object value,
            Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
