/*
 * Tests how APIServices builds its requests and reads the replies, without a network. `send` swaps
 * the app's `IHttpManager` for a `Recorder` for the length of one call and then restores the
 * phone's own. The recorder's client routes every request into `SendAsync`, which records each
 * multipart part and answers with `Body`, or throws `Failure` instead. Each test then compares the
 * recorded fields, or the parsed `Response`, with what the app should have sent or shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using footprint.DataModels;
using Xamarin.Forms;
using Xunit;

namespace footprint.Tests
{
    /// <summary>
    /// APIServices' request building and reply reading, against a handler that records the form.
    /// </summary>
    public class ApiTests : AppTest
    {
        /// <summary>
        /// Acts as both the HTTP manager the app asks for a client and the handler that client
        /// sends through.
        /// </summary>
        class Recorder : DelegatingHandler, IHttpManager
        {
            /// <summary>
            /// Default reply is a success with data {"a": 1}; tests replace it to try failures and
            /// malformed text.
            /// </summary>
            public string Body = "{\"success\": 1, \"message\": \"ok\", \"responseCode\": \"200\", \"data\": {\"a\": 1}}";
            public Exception Failure;
            public List<(string name, string fileName, string value)> Fields = new List<(string, string, string)>();

            /// <summary>
            /// Ignores BaseUrl. The address is never contacted because SendAsync answers without
            /// calling on. Passing false keeps the recorder from being disposed along with the
            /// client.
            /// </summary>
            public HttpClient createClient(string BaseUrl) => new HttpClient(this, false) { BaseAddress = new Uri("http://127.0.0.1:9/") };

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (Failure != null)
                    throw Failure;
                // The cast throws unless the app sent multipart form data, so each request must be
                // multipart. Part names and file names arrive quoted, which is why the tests trim
                // '"'.
                foreach (var part in (MultipartFormDataContent)request.Content)
                    Fields.Add((part.Headers.ContentDisposition.Name, part.Headers.ContentDisposition.FileName, await part.ReadAsStringAsync()));
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Body) };
            }
        }

        Response send(Recorder recorder, Func<Task<Response>> call)
        {
            var phoneHttp = DependencyService.Get<IHttpManager>();
            DependencyService.RegisterSingleton<IHttpManager>(recorder);
            try
            {
                // Runs the async call to completion synchronously so the original manager can be
                // restored right after.
                return call().GetAwaiter().GetResult();
            }
            finally
            {
                // Restored in finally so a throwing call does not leave the recorder in place for
                // later tests.
                DependencyService.RegisterSingleton(phoneHttp);
            }
        }

        Response post(Recorder recorder, object[,] rows) => send(recorder, () => APIServices.postAsyncData("test.php", rows));

        [Fact]
        public void form_rows_send_strings_and_numbers_and_skip_the_rest()
        {
            var recorder = new Recorder();
            // Each row is {value, name}. Expected fields are s, i and d only: the null value, the
            // null and empty names, and the bool are all dropped. Numbers are sent as their text,
            // "7" and "2.5".
            var response = post(recorder, new object[,]
            {
                { "text", "s" }, { 7, "i" }, { 2.5, "d" }, { null, "skipped" }, { "x", null }, { "x", "" }, { true, "b" }
            });
            Assert.Equal(new[] { "s", "i", "d" }, recorder.Fields.Select(f => f.name.Trim('"')));
            Assert.Equal(new[] { "text", "7", "2.5" }, recorder.Fields.Select(f => f.value));
            Assert.True(response.success);
            Assert.Equal("ok", response.message);
            Assert.Equal("200", response.responseCode);
            Assert.Equal(1, (int)response.data["a"]);
        }

        [Fact]
        public void a_profile_photo_goes_as_a_file_named_for_the_user_and_none_is_left_out()
        {
            var session = loggedIn();
            var withPhoto = new Recorder();
            // The user id argument is "9", but the file name must start with the logged-in
            // session's id, so the name comes from the session. The bytes 65 and 66 read back as
            // "AB".
            send(withPhoto, async () => (await APIServices.SetProfile("9", "Ann", "a@mail.example", "", new MemoryStream(new byte[] { 65, 66 }))).Item1);
            var photo = withPhoto.Fields.Single(f => f.name.Trim('"') == "user_avatar");
            Assert.Equal("AB", photo.value);
            Assert.StartsWith(session.fp_user_id + "_", photo.fileName.Trim('"'));

            var without = new Recorder();
            send(without, async () => (await APIServices.SetProfile("9", "Ann", "a@mail.example", "", null)).Item1);
            // Without a photo exactly these four fields are sent, in this order, and no
            // user_avatar part.
            Assert.Equal(new[] { "fp_user_id", "user_name", "user_email", "user_password" }, without.Fields.Select(f => f.name.Trim('"')));
        }

        [Theory]
        [InlineData("not json")]
        [InlineData(null)]
        public void a_bad_reply_or_no_connection_gives_the_generic_message(string body)
        {
            // "not json" gives an unreadable reply. A null body stands for a refused connection,
            // made by throwing HttpRequestException from SendAsync.
            var recorder = new Recorder { Body = body, Failure = body == null ? new HttpRequestException("refused") : null };
            var response = post(recorder, new object[,] { { "x", "y" } });
            Assert.False(response.success);
            Assert.Null(response.data);
            Assert.Equal("There was an unexpected error connecting to the server", response.message);
        }

        [Fact]
        public void a_failed_reply_keeps_the_servers_message_and_code()
        {
            var response = post(new Recorder { Body = "{\"success\": 0, \"message\": \"Nope\", \"responseCode\": \"404\", \"data\": null}" }, new object[,] { { "x", "y" } });
            Assert.False(response.success);
            Assert.Equal("Nope", response.message);
            Assert.Equal("404", response.responseCode);

            // This reply has no data field at all; login and createUser must still pass the
            // server's message back in their Response.
            var refused = new Recorder { Body = "{\"success\": 0, \"message\": \"Wrong email or password.\", \"responseCode\": \"401\"}" };
            Assert.Equal("Wrong email or password.", send(refused, async () => (await APIServices.login("a@mail.example", "x")).Item2).message);
            Assert.Equal("Wrong email or password.", send(refused, async () => (await APIServices.createUser("Ann", "a@mail.example", "x")).Item2).message);
        }

        [Fact]
        public void storage_keeps_the_session_and_social_accounts_until_cleared()
        {
            Assert.Null(Storage.getSession());
            Assert.Empty(Storage.getSocialAccountsData());
            Storage.saveSession(new Session { fp_user_id = "9", user_name = "Ann" });
            Storage.saveSocialAccountsData(new List<SocialAccountData> { new SocialAccountData { social_platform = "1", account_status = 1 } });
            Assert.Equal("Ann", Storage.getSession().user_name);
            Assert.Equal(1, Storage.getSocialAccountsData().Single().account_status);
            // Saving null clears both; the accounts list then comes back empty rather than null.
            Storage.saveSession(null);
            Storage.saveSocialAccountsData(null);
            Assert.Null(Storage.getSession());
            Assert.Empty(Storage.getSocialAccountsData());
        }
    }
}
