using Xamarin.Forms;

namespace footprint
{
    /// <summary>
    /// App-wide settings and state: screen size (set by Core.init), colours, fonts, push id and
    /// the store's subscription ids.
    /// </summary>
    public static class gb
    {
        public static double screenWidth;
        public static double screenHeight;

        public static Color mainColor = Color.FromHex("#6F86D6");
        public static Color secondaryColor = Color.FromHex("#48C6EF");
        public static Color entryErrorColor = Color.FromHex("#E85D75");
        public static Color entryPlaceHolderColor = Color.FromHex("#D8D8D8");

        public static double borderRadius = 10;
        public static double shadowStrokeThickness = 4;
        public static double titleFontSize = 20;

        public static string regularFont = "Montserrat-Regular";
        public static string mediumFont = "Montserrat-Medium";
        public static string semiBoldFont = "Montserrat-SemiBold";
        public static string boldFont = "Montserrat-Bold";
        public static string blackFont = "Montserrat-Black";

        public static string playerId = "";
        public static bool processingAPurchaseRequest;

        public static string subscriptionItemIdAndroid = "footprint_monthly_subscription";
        public static string subscriptionItemIdiOS = "footprint_6_months_subscription";
    }

    /// <summary>
    /// The server's social_platform codes: "0" twitter, "1" facebook, "2" instagram.
    /// </summary>
    public enum socialPlatforms { twitter = 0, facebook = 1, instagram = 2 }
}
