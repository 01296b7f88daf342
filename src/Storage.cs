/*
 * Saves and loads the session and the social accounts as JSON text through the platform's
 * IFileManager. A missing file loads as null, except the account list, which loads as an empty
 * list.
 */
using System.Collections.Generic;
using footprint.DataModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace footprint
{
    /// <summary>
    /// The saved session and social accounts, as JSON files through the platform's IFileManager.
    /// </summary>
    public static class Storage
    {
        const string sessionFile = "session.json";
        const string socialAccountsFile = "social_accounts.json";

        static T load<T>(string filename) where T : class
        {
            var files = DependencyService.Get<IFileManager>();
            // A missing file gives null without parsing anything.
            if (!files.exist(filename))
                return null;
            return JsonConvert.DeserializeObject<T>(files.LoadText(filename));
        }

        static void save(string filename, object value)
        {
            // Each save replaces the whole file. Saving null writes the text null, which loads
            // back as null.
            DependencyService.Get<IFileManager>().SaveText(filename, JsonConvert.SerializeObject(value));
        }

        public static Session getSession()
        {
            return load<Session>(sessionFile);
        }

        public static void saveSession(Session session)
        {
            save(sessionFile, session);
        }

        public static List<SocialAccountData> getSocialAccountsData()
        {
            // Never returns null, so callers can add to the list directly.
            return load<List<SocialAccountData>>(socialAccountsFile) ?? new List<SocialAccountData>();
        }

        public static void saveSocialAccountsData(List<SocialAccountData> socialAccountsData)
        {
            save(socialAccountsFile, socialAccountsData);
        }
    }
}
