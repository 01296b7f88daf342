/*
 * Shows a list row made of one bold, left-aligned label whose text is bound to element 0 of the
 * row's binding context, so each item must support an index of zero.
 */
using Xamarin.Forms;

namespace footprint.Pages
{
    public class CategoryCell : ViewCell
    {
        private StackLayout _layout;
        private Label text;
        public CategoryCell()
        {
            text = new Label()
            {
                FontFamily = gb.boldFont,
                TextColor = Color.FromHex("#6B6C67"),
                FontSize = LayoutTools._h(17),
                HorizontalTextAlignment = TextAlignment.Start,
            };
            _layout = new StackLayout()
            {
                Padding = new Thickness(LayoutTools._w(47f), 4f),
                Children = {
                    this.text
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // The ".[0]" path indexes the binding context itself, so an item like an array or list
            // shows its first entry.
            this.text.SetBinding(Label.TextProperty, ".[0]");
            View = _layout;
        }
    }
}
