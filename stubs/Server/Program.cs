// The server stand-in: the app's fpv2 endpoints (the ones APIServices calls), doing the real work
// in memory for the process's life. The social networks behind it are stood in for by
// data/posts.json, the interest catalogue by data/interests.json, and the stores' receipt
// servers by fp3-2.php, which always refuses. Mails are printed to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Server
{
    public class User
    {
        public string Id, Name, Email, Password, TrialEnd, AvatarUrl = "", PlayerId;
        public List<JsonObject> SocialAccounts = new List<JsonObject>();
        public List<string> Interests = new List<string>();
        public int? LastLevel;
    }

    public class Post
    {
        public int network { get; set; }
        public string handle { get; set; }
        public int days_ago { get; set; }
        public string text { get; set; }
        public string link { get; set; }
        public int likes { get; set; }
        public int shares { get; set; }
    }

    public class FootprintServer
    {
        static readonly string[] platformNames = { "Twitter", "Facebook", "Instagram" };
        // Chart index of each network code: 1 twitter, 2 facebook, 3 instagram.
        const int days = 30, weeks = 4, months = 3;

        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, byte[]> Avatars = new Dictionary<string, byte[]>();
        public readonly List<JsonObject> Interests;
        public readonly List<Post> Posts;
        public Action<string> Mail = Console.WriteLine;
        int nextId = 1;
        readonly object gate = new object();

        public FootprintServer(string dataDir)
        {
            Interests = JsonSerializer.Deserialize<List<JsonObject>>(File.ReadAllText(Path.Combine(dataDir, "interests.json")));
            Posts = JsonSerializer.Deserialize<List<Post>>(File.ReadAllText(Path.Combine(dataDir, "posts.json")));
        }

        public static WebApplication Create(string url, FootprintServer server = null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            server ??= new FootprintServer(Path.Combine(AppContext.BaseDirectory, "data"));
            app.MapPost("/fpv2/{endpoint}", async (string endpoint, HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                object reply;
                lock (server.gate)
                    reply = server.handle(endpoint, form, $"{request.Scheme}://{request.Host}");
                return Results.Json(reply);
            });
            app.MapGet("/fpv2/avatars/{name}", (string name) =>
            {
                lock (server.gate)
                    return server.Avatars.TryGetValue(name, out var image) ? Results.File(image, "image/jpeg") : Results.NotFound();
            });
            return app;
        }

        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            int at = Array.IndexOf(args, "--urls");
            if (at >= 0 && at + 1 < args.Length)
                url = args[at + 1];
            var app = Create(url);
            Console.WriteLine("footprint server stand-in on " + url + "/fpv2/");
            app.Run();
        }

        static object ok(object data, string message = "") => new Dictionary<string, object> { ["success"] = 1, ["message"] = message, ["responseCode"] = "200", ["data"] = data };
        static object fail(string message, string code = "400") => new Dictionary<string, object> { ["success"] = 0, ["message"] = message, ["responseCode"] = code, ["data"] = null };

        static string field(IFormCollection form, string name) => form.TryGetValue(name, out var v) ? v.ToString() : "";

        static object session(User u) => new Dictionary<string, object>
        {
            ["fp_user_id"] = u.Id, ["user_name"] = u.Name, ["user_email"] = u.Email, ["avatar_url"] = u.AvatarUrl, ["trial_end_date"] = u.TrialEnd
        };

        User byEmail(string email) => Users.Values.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        object handle(string endpoint, IFormCollection form, string host)
        {
            switch (endpoint)
            {
                case "fp0-1.php": return createUser(field(form, "user_name"), field(form, "user_email"), field(form, "user_password"));
                case "fp0-3.php":
                    {
                        var u = byEmail(field(form, "user_email"));
                        return u != null && u.Password == field(form, "user_password") ? ok(session(u)) : fail("Wrong email or password.");
                    }
                case "fp0-2.php": return resetPassword(field(form, "user_email"));
                case "fp1-0.php": return ok(Interests);
            }
            if (!Users.TryGetValue(field(form, "fp_user_id"), out var user))
                return fail("User not found.", "404");
            switch (endpoint)
            {
                case "fp0-4.php":
                    user.PlayerId = field(form, "player_id");
                    return ok(null);
                case "fp3-1_2_0.php": return setProfile(user, form, host);
                case "fp3-3.php":
                    if (user.Password != field(form, "user_password"))
                        return fail("Wrong password.");
                    Users.Remove(user.Id);
                    return ok(null, "Your account has been deleted.");
                case "fp3-0_2_0.php": return ok(socialAccounts(user));
                case "fp0-5_2_0.php":
                    try
                    {
                        user.SocialAccounts = JsonSerializer.Deserialize<List<JsonObject>>(field(form, "social_networks")) ?? new List<JsonObject>();
                    }
                    catch (JsonException)
                    {
                        return fail("Invalid social accounts.");
                    }
                    return ok(socialAccounts(user));
                case "fp1-2.php": return setInterests(user, field(form, "interests_id"));
                case "fp2-0_2_0.php": return ok(chartData(user));
                case "fp2-1_2_0.php": return ok(summaryData(user));
                case "fp3-2.php": return fail("The purchase could not be verified.");
                default: return fail("Unknown endpoint.", "404");
            }
        }

        object createUser(string name, string email, string password)
        {
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
                return fail("Name, email and password are required.");
            if (byEmail(email) != null)
                return fail("This email is already registered.");
            var user = new User
            {
                Id = (nextId++).ToString(), Name = name.Trim(), Email = email.Trim(), Password = password,
                TrialEnd = DateTime.Now.AddDays(10).ToString("yyyy-MM-dd HH:mm:ss")
            };
            Users[user.Id] = user;
            return ok(session(user), "Account created.");
        }

        object resetPassword(string email)
        {
            var user = byEmail(email);
            if (user == null)
                return fail("There is no account with this email.");
            user.Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
            Mail($"[mail] to {user.Email}: Your temporary FootPrint password is {user.Password}");
            return ok(null, "Temporary password has been sent to your email.");
        }

        object setProfile(User user, IFormCollection form, string host)
        {
            string name = field(form, "user_name"), email = field(form, "user_email"), password = field(form, "user_password");
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email))
                return fail("Name and email are required.");
            var other = byEmail(email);
            if (other != null && other != user)
                return fail("This email is already registered.");
            user.Name = name.Trim();
            user.Email = email.Trim();
            if (!string.IsNullOrEmpty(password))
                user.Password = password;
            var avatar = form.Files.GetFile("user_avatar");
            if (avatar != null)
            {
                var image = new MemoryStream();
                avatar.CopyTo(image);
                string file = $"{user.Id}_{Avatars.Count + 1}.jpg";
                Avatars[file] = image.ToArray();
                user.AvatarUrl = $"{host}/fpv2/avatars/{file}";
            }
            return ok(session(user), "Profile updated.");
        }

        /// <summary>
        /// Status 1 for an account with a token, 0 without, -2 once its token has expired.
        /// </summary>
        List<JsonObject> socialAccounts(User user)
        {
            foreach (var account in user.SocialAccounts)
            {
                string token = account["user_token"]?.GetValue<string>();
                string expires = account["token_expire_date"]?.GetValue<string>();
                int status = string.IsNullOrEmpty(token) ? 0 : 1;
                account["error_message"] = "";
                if (status == 1 && DateTime.TryParse(expires, out var expiry) && expiry < DateTime.UtcNow)
                {
                    status = -2;
                    account["error_message"] = "Your access has expired, please sign in again.";
                }
                account["account_status"] = status;
            }
            return user.SocialAccounts;
        }

        object setInterests(User user, string idsJson)
        {
            List<string> ids;
            try
            {
                ids = JsonSerializer.Deserialize<List<string>>(idsJson);
            }
            catch (JsonException)
            {
                return fail("Invalid interests.");
            }
            if (ids == null || ids.Count < 3 || ids.Count > 5 || ids.Distinct().Count() != ids.Count)
                return fail("Pick between 3 and 5 interests.");
            if (ids.Any(id => !Interests.Any(i => i["interest_id"].GetValue<string>() == id)))
                return fail("Unknown interest.");
            user.Interests = ids;
            return ok(picks(user));
        }

        List<JsonObject> picks(User user) => user.Interests.Select(id => Interests.First(i => i["interest_id"].GetValue<string>() == id)).ToList();

        /// <summary>
        /// The linked accounts' posts per network code (twitter 0, facebook 1, instagram 2).
        /// </summary>
        List<Post>[] linkedPosts(User user)
        {
            var posts = new List<Post>[3];
            var accounts = socialAccounts(user);
            for (int network = 0; network < 3; network++)
            {
                var account = accounts.FirstOrDefault(a => a["social_platform"]?.GetValue<string>() == network.ToString() && a["account_status"].GetValue<int>() == 1);
                string handle = account?["user_handle"]?.GetValue<string>();
                posts[network] = handle == null ? new List<Post>()
                    : Posts.Where(p => p.network == network && string.Equals(p.handle, handle, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            return posts;
        }

        static double score(IEnumerable<Post> posts, int fromDaysAgo, int toDaysAgo) =>
            posts.Where(p => p.days_ago >= toDaysAgo && p.days_ago < fromDaysAgo).Sum(p => p.likes + 2.0 * p.shares);

        /// <summary>
        /// 1 to 5 by the score a day over a period.
        /// </summary>
        public static int level(double score, int periodDays)
        {
            double perDay = score / periodDays;
            return perDay < 5 ? 1 : perDay < 15 ? 2 : perDay < 40 ? 3 : perDay < 100 ? 4 : 5;
        }

        static string usd(double score) => "$" + (score * 0.05).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Scores of `count` periods of `length` days, oldest first.
        /// </summary>
        static double[] series(List<Post> posts, int count, int length) =>
            Enumerable.Range(0, count).Select(i => score(posts, (count - i) * length, (count - i - 1) * length)).ToArray();

        List<Post>[] chartSets(User user)
        {
            var byNetwork = linkedPosts(user);
            return new[] { byNetwork.SelectMany(p => p).ToList(), byNetwork[0], byNetwork[1], byNetwork[2] };
        }

        List<object> chartData(User user)
        {
            var sets = chartSets(user);
            int current = level(score(sets[0], days, 0), days);
            bool levelUp = user.LastLevel != null && current > user.LastLevel;
            user.LastLevel = current;
            var accounts = socialAccounts(user);
            string twitterHandle = accounts.FirstOrDefault(a => a["social_platform"]?.GetValue<string>() == "0")?["user_handle"]?.GetValue<string>();
            var result = new List<object>();
            for (int index = 0; index < sets.Length; index++)
            {
                var posts = sets[index];
                var newest = posts.OrderBy(p => p.days_ago).FirstOrDefault();
                var entry = new Dictionary<string, object>
                {
                    ["current_level"] = level(score(posts, days, 0), days),
                    ["usd"] = usd(score(posts, days, 0)),
                    ["categories"] = picks(user),
                    ["chart_values_set"] = new Dictionary<string, object>
                    {
                        ["chart_days"] = series(posts, days, 1).Select(s => (double)level(s, 1)),
                        ["chart_weeks"] = series(posts, weeks, 7).Select(s => (double)level(s, 7)),
                        ["chart_months"] = series(posts, months, 30).Select(s => (double)level(s, 30))
                    },
                    ["last_post"] = newest == null ? new object[0] : new object[]
                    {
                        new Dictionary<string, object>
                        {
                            ["date_time"] = DateTime.UtcNow.Date.AddDays(-newest.days_ago).AddHours(12).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                            ["text_content"] = newest.text, ["post_url"] = newest.link, ["platformString"] = platformNames[newest.network]
                        }
                    },
                    ["level_up"] = index == 0 && levelUp,
                    ["user_handle"] = twitterHandle,
                    ["avatar_url"] = user.AvatarUrl
                };
                if (index == 0 && !accounts.Any(a => a["account_status"].GetValue<int>() == 1))
                    entry["warning"] = "Link a social account in your profile to get your FootPrint score.";
                result.Add(entry);
            }
            return result;
        }

        static List<object> rows(List<Post> posts, int count, int length, string format)
        {
            var scores = series(posts, count + 1, length);
            var list = new List<object>();
            for (int i = count; i >= 1; i--)
            {
                double now = scores[i], before = scores[i - 1];
                double change = before == 0 ? (now == 0 ? 0 : 100) : (now - before) * 100 / before;
                list.Add(new Dictionary<string, object>
                {
                    ["date"] = DateTime.Now.Date.AddDays(-(count - i) * length).ToString(format),
                    ["Value"] = usd(now),
                    ["Variation"] = change.ToString("+0;-0;0", System.Globalization.CultureInfo.InvariantCulture) + "%",
                    ["Trend"] = Math.Sign(Math.Round(change)),
                    ["current_level"] = level(now, length)
                });
            }
            return list;
        }

        List<object> summaryData(User user) => chartSets(user).Select(posts => (object)new Dictionary<string, object>
        {
            ["dollar_values"] = new Dictionary<string, object>
            {
                ["list_days"] = rows(posts, days, 1, "MMM dd"),
                ["list_weeks"] = rows(posts, weeks, 7, "MMM dd"),
                ["list_months"] = rows(posts, months, 30, "MMMM")
            }
        }).ToList();
    }
}
