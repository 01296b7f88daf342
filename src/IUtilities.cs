/*
 * Declares device services: logging, version strings, screen size, status bar control, dp and
 * pixel conversion, a base URL and clipboard copy. TermsView obtains it through DependencyService
 * to read bundleVersion.
 */
using Xamarin.Forms;

namespace footprint
{
	public interface IUtilities
	{
		void WriteLine(string str);
		
		string bundleVersion();
        double screenWidth();
        double screenHeight();

        void hideStatusBar(bool hide);
		double getStatusBarHeight();

		double nonStaticConvertDpToPixels(double dp);
		double nonStaticConvertPixelsToDp(double pixels);
		string getHardwareVersion();
		string baseAppUrl();

        void CopyToClipboard(string text);
    }
}
