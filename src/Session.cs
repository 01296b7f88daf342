/*
 * Stored session data for the user. App.purchaseExpire parses trial_end_date with
 * Convert.ToDateTime.
 */
using Xamarin.Forms;

namespace footprint
{
    public class Session
    {
        public string fp_user_id { get; set; }
        public string user_name { get; set; }
        public string user_email { get; set; }
        public string avatar_url { get; set; }

        public string trial_end_date { get; set; }
    }
}
