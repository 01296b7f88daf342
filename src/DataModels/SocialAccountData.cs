/*
 * Holds one linked social account's handle, tokens, secrets, expiry string, error text and an
 * integer status, as public fields.
 */
using Newtonsoft.Json;

namespace footprint.DataModels
{
    public class SocialAccountData
    {
        /// <summary>
        /// In this multi-field declaration the initializer binds only to error_message, so it
        /// starts as an empty string while every other field starts null.
        /// </summary>
        public string
            social_platform,
            social_network_user_id,
            user_handle,
            user_token,
            user_secret,
            oauth_token,
            oauth_secret,
            token_expire_date,
            error_message = "";
        public int account_status = 0;
    }
}
