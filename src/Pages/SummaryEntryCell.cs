/*
 * Builds a list cell with one row of date, value and variation labels and a medal image, and a
 * faint separator line below them. All shown data comes from bindings to the item in the cell's
 * binding context.
 */
using Xamarin.Forms;
using SkiaSharp;

namespace footprint.Pages

{
    public class SummaryEntryCell : ViewCell
    {
        StackLayout elementContainer;
        StackLayout labelContainer;
        Label date;
        Label value;
        Label variation;
        BoxView line;
        Image medal;
        public SummaryEntryCell()
        {
            line = new BoxView() 
            { 
                BackgroundColor = Color.FromHex("#CDCDCD"), 
                HeightRequest = 1, 
                Opacity = 0.2,
                WidthRequest = 10
            };
            date = new Label()
            {
                TextColor = Color.FromHex("#A1A1A1"),
                WidthRequest = 100,
                Text = "",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = LayoutTools._h(10),
                FontFamily = gb.regularFont
            };
            value = new Label()
            {
                TextColor = Color.FromHex("#000000"),
                WidthRequest = 100,
                Text = "",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = LayoutTools._h(10),
                FontFamily = gb.regularFont
            };
            // This placeholder text and colour are replaced by the Variation and textColor
            // bindings once the cell has a binding context.
            variation = new Label()
            {
                TextColor = Color.FromHex("#548EC7"),
                Text = "-$00.00 ▲",
                WidthRequest = 100,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = LayoutTools._h(10),
                FontFamily = gb.regularFont
            };

            medal = new Image()
            {
                Source = "",
                WidthRequest = 35,
                HeightRequest = 35
            };

            labelContainer = new StackLayout
            {
                Children = { date, value, variation, medal },
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20,10)
            };
            elementContainer = new StackLayout()
            {
                Children = { labelContainer, line },
                Orientation = StackOrientation.Vertical
            };
            // The property names are case-sensitive and mixed in style, so they must match the
            // bound item's property names exactly. A name that doesn't match leaves the label's
            // default in place rather than throwing.
            date.SetBinding(Label.TextProperty, "date");
            value.SetBinding(Label.TextProperty, "Value");
            variation.SetBinding(Label.TextProperty, "Variation");
            // The colour is bound too, so the item decides the variation colour in place of the
            // default set above.
            variation.SetBinding(Label.TextColorProperty, "textColor");
            medal.SetBinding(Image.SourceProperty, "medalIcoSource");
            // elementContainer becomes the cell's root view, with the label row stacked above the
            // separator line.
            View = elementContainer;
        }
    }
}
