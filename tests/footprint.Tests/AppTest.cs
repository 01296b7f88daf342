using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Phone;
using Server;
using Xunit;

namespace footprint.Tests
{
    /// <summary>
    /// Each test: the server stand-in in-process (one per run, on a free port), a fresh phone data
    /// folder, and the app started on the phone stand-in when the test asks; it fails when an
    /// exception escaped the app's UI thread while it ran.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly object gate = new object();
        static WebApplication serverApp;
        protected static FootprintServer server;
        protected static readonly System.Collections.Concurrent.ConcurrentQueue<string> mails = new System.Collections.Concurrent.ConcurrentQueue<string>();
        protected readonly System.Collections.Concurrent.ConcurrentQueue<string> printed = new System.Collections.Concurrent.ConcurrentQueue<string>();
        protected Screen phone;
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "footprint-test-" + Guid.NewGuid().ToString("N"));
        Exception escaped;

        protected AppTest()
        {
            lock (gate)
            {
                if (serverApp == null)
                {
                    server = new FootprintServer(Path.Combine(AppContext.BaseDirectory, "data")) { Mail = mails.Enqueue };
                    serverApp = FootprintServer.Create("http://127.0.0.1:0", server);
                    serverApp.StartAsync().GetAwaiter().GetResult();
                    Environment.SetEnvironmentVariable("FOOTPRINT_API_URL", serverApp.Urls.First() + "/fpv2/");
                }
            }
            Environment.SetEnvironmentVariable("FOOTPRINT_DATA_DIR", dataDir);
            Platform.Output = printed.Enqueue;
            Platform.Init();
            Platform.Ui.Crashed = e => escaped = escaped ?? e;
        }

        protected Screen start()
        {
            return phone = new Screen();
        }

        /// <summary>
        /// A new account on the server, made through the app's own API call.
        /// </summary>
        protected static Session signedUp(string name = "Ann Lee", string password = "secret1")
        {
            APIServices.initAPIServices();
            return APIServices.createUser(name, uniqueEmail(), password).GetAwaiter().GetResult().Item1;
        }

        /// <summary>
        /// A new account whose session the phone has saved, as after a log in.
        /// </summary>
        protected static Session loggedIn(Action<Session> change = null)
        {
            var session = signedUp();
            change?.Invoke(session);
            Storage.saveSession(session);
            return session;
        }

        /// <summary>
        /// Links the account's twitter handle on the server, as the social accounts panel does.
        /// </summary>
        protected static void linkTwitter(Session session, string handle = "alice")
        {
            APIServices.SetSocialAccounts(session.fp_user_id, new System.Collections.Generic.List<footprint.DataModels.SocialAccountData>
            {
                new footprint.DataModels.SocialAccountData { social_platform = "0", user_handle = handle, user_token = "token", account_status = 1 }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A logged-in user whose trial ends too far ahead for the reminder.
        /// </summary>
        protected static Session loggedInOutOfReminder() => loggedIn(s => s.trial_end_date = System.DateTime.Now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss"));

        /// <summary>
        /// A user with interests but no linked account, on MainPage past the server's warning.
        /// </summary>
        protected Session onMainPageWithoutAccount()
        {
            var session = loggedInOutOfReminder();
            pickInterests(session, "1", "2", "3");
            start();
            seen("Link a social account in your profile");
            phone.Tap("popup_accept");
            return session;
        }

        protected static void pickInterests(Session session, params string[] ids)
        {
            APIServices.setCategories(session.fp_user_id, ids).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A user with a linked twitter account (sample posts) and three interests, on MainPage,
        /// with the phone holding what a log in stores.
        /// </summary>
        protected Session onMainPage()
        {
            var session = loggedInOutOfReminder();
            linkTwitter(session);
            pickInterests(session, "1", "2", "3");
            Core.checkSocialAccounts(false).GetAwaiter().GetResult();
            start();
            seen("GOLD");
            return session;
        }

        /// <summary>
        /// The screen number of the matching element (the skip-th one), for the finger commands.
        /// </summary>
        protected string number(System.Func<Screen.Item, bool> match, int skip = 0)
        {
            var items = phone.Items();
            return (items.IndexOf(items.Where(match).Skip(skip).First()) + 1).ToString();
        }

        protected void skipOnboarding()
        {
            phone.Swipe("SOCIAL MEDIA", "left");
            phone.Swipe("STATISTICS", "left");
            phone.Tap("GO");
            phone.settle();
        }

        protected void menu(string item)
        {
            phone.Tap("menu_icon");
            phone.Tap(item);
        }

        protected static string uniqueEmail() => "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.example";

        /// <summary>
        /// Waits until the phone has printed a line holding TEXT.
        /// </summary>
        protected string waitPrinted(string text, int milliseconds = 10000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds)
            {
                var line = printed.FirstOrDefault(l => l.Contains(text));
                if (line != null)
                    return line;
                Thread.Sleep(50);
            }
            return null;
        }

        protected void seen(string text) => Assert.True(phone.Wait(text) != null, "not on screen: " + text + "\n" + string.Join("\n", phone.Lines()));

        protected void notSeen(string text) => Assert.DoesNotContain(phone.Lines(), l => l.Contains(text));

        public void Dispose()
        {
            phone?.Dispose();
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
            Assert.True(escaped == null, "escaped the app's UI thread: " + escaped);
        }
    }
}
