/*
 * Shows an image inside a WebView by placing imageSrc as the CSS background of a generated HTML
 * page, centered and scaled to fit over the given color. The page's base URL comes from
 * IUtilities.baseAppUrl, so relative image paths resolve against the app. The view starts disabled
 * and fully transparent. OnPropertyChanged fades it in once per instance: on Android after Height
 * first becomes positive plus 600 ms, and on iOS after Source becomes a UrlWebViewSource plus 100
 * ms. The loaded flag stops a second fade.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace footprint
{
    public class GifImage : WebView
    {
        public string imageSrc;
        public string color;
        bool loaded;

        public GifImage(string imageSrc,string color = "#3A3A3A")
        {
            this.imageSrc = imageSrc;

            var webSource = new HtmlWebViewSource();
            webSource.BaseUrl = DependencyService.Get<IUtilities>().baseAppUrl();

            this.color = color;
            this.BackgroundColor = Color.FromHex(color);

            webSource.Html = "<html><head>\n\t\t\t\t\t" +
                                "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no\"/>\n    \t\t\t\t" +
                            "</head>\n\t\t\t\t\t" +
                                "<body style=\"background:url(" + imageSrc + ");background-color:"+ color + "; background-repeat:no-repeat;background-size:contain;background-position: center;\">\n\t\t\t\t\t" +
                                "</body></html>";

            this.Source = webSource;

            // Disabled so the WebView does not take touches or scrolling.
            IsEnabled = false;

            this.Opacity = 0;
        }

        protected async override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (Device.RuntimePlatform)
            {
                case Device.Android:

                    if (!loaded && propertyName == "Height" && !loaded && this.Height > 0)
                    {
                        loaded = true;
                        Task.Delay(600).ContinueWith(arg =>
                        {
                            return this.FadeTo(1, Animations.duration);
                        });
                    }

                    break;

                case Device.iOS:

                    if (!loaded && propertyName == "Source" && !loaded && this.Source is UrlWebViewSource)
                    {
                        loaded = true;
                        Task.Delay(100).ContinueWith(arg =>
                        {
                            return this.FadeTo(1, Animations.duration);
                        });
                    }

                    break;

                default:
                    break;
            }
        }
    }
}
