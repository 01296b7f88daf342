/*
 * A WebView subtype whose constructor adds no behaviour of its own.
 */
using Xamarin.Forms;


namespace footprint
{
    public class MyWebView : WebView
    {
        public MyWebView()
        {
        }
    }
}
