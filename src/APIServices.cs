/*
 * Sends the app's server requests as multipart form posts to PHP scripts and turns each JSON reply
 * into a Response. Endpoint methods build a two-column object array of {value, form field name}
 * rows, hand it with a script name to postAsyncData, and wrap the Response in a Tuple, sometimes
 * next to an object deserialized from its data token. postAsyncData opens a new client per call
 * through createClient, which uses whatever BaseUrl holds, so initAPIServices has to run before
 * the first request. Exceptions while building, sending or parsing a request become an
 * unsuccessful Response with a fixed message instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using footprint.DataModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace footprint
{
    public static class APIServices
    {
        /// <summary>
        /// Base address handed to each new client; it stays empty until initAPIServices assigns it.
        /// </summary>
        public static string BaseUrl = "";
        /// <summary>
        /// Suffix spliced into some script names, e.g. "fp3-1" + APIVNum + ".php" gives
        /// "fp3-1_2_0.php"; other calls write the same suffix literally.
        /// </summary>
        public static string APIVNum = "_2_0";

        public static int testDelay = 0;

        private enum ServerEnvironment
        {
            development,
            production
        }


        /// <summary>
        /// Reads the base address from an environment variable, falling back to a fixed default; it
        /// must run before any request because every createClient call passes the BaseUrl current
        /// at that moment.
        /// </summary>
        public static void initAPIServices()
        {
            BaseUrl = Environment.GetEnvironmentVariable("FOOTPRINT_API_URL") ?? "https://app.sample-host.example/fpv2/";
            createClient().Dispose();
            createClient().Dispose();
        }

        //used to check if the only error is the internet connection is down
        public static bool checkInternetError(Exception e)
        {
            // True only for an inner WebException whose status is ConnectFailure; a timeout, a
            // name-resolution failure or an exception with no inner exception all return false, so
            // the caller falls back to the generic message.
            if (e.InnerException != null && e.InnerException is WebException webEx && webEx.Status == WebExceptionStatus.ConnectFailure)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the platform's client from the IHttpManager registered with DependencyService and
        /// resets the Accept header to JSON only; the caller owns the client and must dispose it,
        /// as postAsyncData does with using.
        /// </summary>
        public static HttpClient createClient()
        {
            HttpClient httpClient = DependencyService.Get<IHttpManager>().createClient(BaseUrl);
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }

        /// <summary>
        /// Same test postAsyncData applies inline: the success token, read as a string, must equal
        /// "1", so numeric 1 and string "1" both pass while 0, "true" or a missing token fail.
        /// </summary>
        public static bool checkSuccess(JObject jsonObj)
        {
            if (jsonObj.TryGetValue("success", out var successToken) && successToken.Value<string>().ToString() == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Content types for FileEntry uploads; only image is used in this class, for the avatar in
        /// SetProfile.
        /// </summary>
        public static class MimeType
        {
            public static readonly string image = "image/jpeg";
            public static readonly string video = "video/mp4";
            public static readonly string audio = "audio/x-wav";
        }


        //GENERAL PURPOSE REQUEST//
        public static async Task<Response> postAsyncData(string url, object[,] data)
        {
            // Each row of data is {value, form field name}; rows with a null value, a null or
            // empty name, or a name that is not a string are left out of the form. The session is
            // read only to build upload file names.
            Session session = Storage.getSession();
            try
            {
                using (HttpClient httpClient = createClient())
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        for (int i = 0; i < data.GetLength(0); ++i)
                        {
                            if (data[i, 0] != null && data[i, 1] != null)
                            {
                                if (data[i, 1] is string && !string.IsNullOrEmpty(data[i, 1] as string))
                                {
                                    string field;//support for string, int and double on request
                                    field = data[i, 1] as string;

                                    // Only the exact types string, int and double become text
                                    // parts, via ToString; a bool, long or decimal value is
                                    // dropped without error, so callers pass such values as
                                    // strings.
                                    if (data[i, 0].GetType() == typeof(string) || data[i, 0].GetType() == typeof(int) || data[i, 0].GetType() == typeof(double))
                                    {
                                        var stringContent = new StringContent(data[i, 0].ToString());
                                        formData.Add(stringContent, field);
                                    }


                                    //support for file entries on mobile environment
                                    if (data[i, 0].GetType() == typeof(FileEntry))
                                    {
                                        // A FileEntry with a null stream or an empty MIME type is
                                        // skipped. Sent files are named with the user id, an
                                        // underscore and the local time in sortable format
                                        // (yyyy-MM-ddTHH:mm:ss).
                                        FileEntry fileEntry = (FileEntry)data[i, 0];
                                        if ((fileEntry.stream != null) && (!string.IsNullOrEmpty(fileEntry.mimeType)))
                                        {
                                            HttpContent content = new StreamContent(fileEntry.stream);
                                            content.Headers.ContentType = new MediaTypeHeaderValue(fileEntry.mimeType);
                                            formData.Add(content, field, session.fp_user_id + "_" + DateTime.Now.ToString("s"));
                                        }
                                    }
                                }
                            }
                        }

                        //readAsStringAsync returns the POST result as a string, since it is a JSON object it converts it to a JObject first using JsonConvert.DeserializeObject 
                        var apiResponse = await (await httpClient.PostAsync(url, formData)).Content.ReadAsStringAsync();

                        // The body is parsed whatever the HTTP status; a body that is not a JSON
                        // object ends in the catch below.
                        JObject jsonObj = JsonConvert.DeserializeObject<JObject>(apiResponse);
                        bool success = false, checkSuccessStatus;
                        // Missing responseCode or message tokens leave these as empty strings
                        // rather than null.
                        string responseCode = "", message = "";

                        //checks success  status
                        checkSuccessStatus = (jsonObj.TryGetValue("success", out var successToken) && successToken.Value<string>().ToString() == "1");
                        if (checkSuccessStatus)
                        {
                            success = true;
                        }

                        //gets the reponsecode token from the structure
                        if (jsonObj.TryGetValue("responseCode", out var responseCodeToken))
                        {
                            responseCode = responseCodeToken.Value<string>();
                        }

                        //gets the message token from the structure
                        if (jsonObj.TryGetValue("message", out var messageToken))
                        {
                            message = messageToken.Value<string>();
                        }

                        //returns a response object containing all the tokens in the structure
                        JToken callbackToken = null;
                        // A missing data token leaves callbackToken null, which the endpoint
                        // methods treat as no result.
                        jsonObj.TryGetValue("data", out callbackToken);
                        return new Response(success, callbackToken, message, responseCode);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from building, sending or parsing lands here; only a connection
                // failure gets its own message, and everything else falls through to the generic
                // one below. Both carry null data and an empty response code.
                if (APIServices.checkInternetError(e))
                {
                    return new Response(false, null, "There was an unexpected error connecting to the server, check your internet connection and try again.", "");
                }
            }
            return new Response(false, null, "There was an unexpected error connecting to the server", "");
        }

        #region Account Management API Call

        /// <summary>
        /// Each endpoint follows this shape: rows of {value, field name}, a fixed script name, and
        /// the Response wrapped in a one-item Tuple.
        /// </summary>
        public static async Task<Tuple<Response>> deleteAccount(string fp_user_id, string password)
        {
            object[,] data =
            {
                { fp_user_id, "fp_user_id" },
                { password, "user_password" },
            };

            Response r;
            r = await postAsyncData("fp3-3.php", data);
            return new Tuple<Response>(r);
        }

        #endregion

        #region Anonymous User Account API Calls

        public static async Task<Tuple<Session, Response>> login(string email, string password)
        {
            Response r;
            Session loginResult;

            // Field names must match what the server script expects; a null email or password
            // drops that row from the form rather than sending an empty field.
            object[,] data =
            { { email , "user_email"}, { password, "user_password" }
            };


            r = await postAsyncData("fp0-3.php", data);
            try
            {
                // If r.data is null (including after a network failure), ToString() throws and the
                // catch returns a null Session; a failed reply keeps its own message.
                loginResult = JsonConvert.DeserializeObject<Session>(r.data.ToString(), new JsonSerializerSettings { });
            }
            catch (System.Exception)
            {
                loginResult = null;
                if (r.success) r.message = "There was an unexpected error connecting to the server";
            }
            return new Tuple<Session, Response>(loginResult, r);
        }

        /// <summary>
        /// Parses the reply into a Session exactly as login does, so a failed or dataless reply
        /// yields a null Session next to the server's Response.
        /// </summary>
        public static async Task<Tuple<Session, Response>> createUser(string userName, string email, string password)
        {
            Response r;
            Session createUserResult;
            object[,] data =
            {
                {userName, "user_name"},
                {email, "user_email" },
                {password , "user_password"}
            };


            r = await postAsyncData("fp0-1.php", data);
            try
            {
                createUserResult = JsonConvert.DeserializeObject<Session>(r.data.ToString(), new JsonSerializerSettings { });
            }
            catch (System.Exception)
            {
                createUserResult = null;
                if (r.success) r.message = "There was an unexpected error connecting to the server";
            }
            return new Tuple<Session, Response>(createUserResult, r);
        }

        public static async Task<Tuple<Response>> resetPassword(string email)
        {

            object[,] data =
            {
                { email , "user_email"}
            };

            Response r;
            r = await postAsyncData("fp0-2.php", data);
            return new Tuple<Response>(r);
        }

        #endregion

        #region Account Settings API Calls

        public static async Task<Tuple<List<SocialAccountData>, Response>> getSocialAccounts(string fp_user_id)
        {
            Response r;
            List<SocialAccountData> getSocialAccountsResult;
            object[,] data =
            {
                { fp_user_id, "fp_user_id" },
            };

            // The reply's data is expected to be a JSON array of SocialAccountData; anything that
            // fails to deserialize gives a null list with the Response kept.
            r = await postAsyncData("fp3-0_2_0.php", data);
            try
            {
                getSocialAccountsResult = JsonConvert.DeserializeObject<List<SocialAccountData>>(r.data.ToString(), new JsonSerializerSettings { });
            }
            catch (System.Exception)
            {
                getSocialAccountsResult = null;
                if (r.success) r.message = "There was an unexpected error connecting to the server";
            }
            return new Tuple<List<SocialAccountData>, Response>(getSocialAccountsResult, r);
        }

        public static async Task<Tuple<Response>> SetSocialAccounts(string fp_user_id, List<SocialAccountData> socialAccountData)
        {
            Response r;
            // The whole list travels as one JSON string in social_networks; a null list serializes
            // to the text null, which is non-empty and so is still sent.
            object[,] data =
            {
                { fp_user_id, "fp_user_id" },
                { JsonConvert.SerializeObject(socialAccountData) , "social_networks"},
            };

            r = await postAsyncData("fp0-5_2_0.php", data);
            return new Tuple<Response>(r);
        }

        /// <summary>
        /// imageStream must be seekable, since its Position is set back to 0 after copying; the
        /// copy starts from its current position.
        /// </summary>
        public static async Task<Tuple<Response>> SetProfile(string fp_user_id, string user_name, string user_email, string password, Stream imageStream)
        {
            Response r;
            MemoryStream copy = null;
            if (imageStream != null)
            {
                copy = new MemoryStream();
                // The copy is uploaded (the form disposes what it sends), so the caller's stream
                // stays open for a later save; both positions are reset to 0.
                imageStream.CopyTo(copy);
                copy.Position = imageStream.Position = 0;
            }



            // Null text fields drop out of the form, so the server sees only the values supplied;
            // with no image, the FileEntry holds a null stream and user_avatar is omitted.
            object[,] data =
            {
                { fp_user_id, "fp_user_id" },
                { user_name, "user_name" },
                { user_email, "user_email" },
                { password, "user_password" },
                { new FileEntry(copy, MimeType.image), "user_avatar"}
            };

            r = await postAsyncData("fp3-1" + APIVNum + ".php", data);
            return new Tuple<Response>(r);
        }
        #endregion

        #region Interest Categories Management API Calls

        public static async Task<Tuple<Response>> getChartData(string fp_user_id)
        {
            object[,] data =
            {
                { fp_user_id , "fp_user_id"}
            };
            Response r;
            r = await postAsyncData("fp2-0" + APIVNum + ".php", data);
            return new Tuple<Response>(r);
        }

        public static async Task<Tuple<Response>> getSummaryData(string fp_user_id)
        {
            // The second row is a placeholder filled below, so platform_id is "1" on Android and
            // "2" on every other platform.
            object[,] data =
            {
                { fp_user_id , "fp_user_id"},
                { null , null},
            };
            data[1, 0] = Device.RuntimePlatform == Device.Android ? "1" : "2";
            data[1, 1] = "platform_id";
            Response r;
            r = await postAsyncData("fp2-1_2_0.php", data);
            return new Tuple<Response>(r);
        }

        public static async Task<Tuple<List<CategoryData>, Response>> getAllCategories(string fp_user_id)
        {
            object[,] data =
            {
                { fp_user_id, "fp_user_id"}
            };
            Response r;
            r = await postAsyncData("fp1-0.php", data);


            List<CategoryData> catResult;

            // The data token is converted directly with ToObject; a reply without data gives a
            // null list alongside the Response.
            if (r.data != null)
            {
                catResult = r.data.ToObject<List<CategoryData>>();
            }
            else
            {
                catResult = null;
            }

            return new Tuple<List<CategoryData>, Response>(catResult, r);
        }

        public static async Task<Tuple<Response>> setCategories(string fp_user_id, string[] categories_id)
        {
            // The ids go as one JSON array string, e.g. {"3","7"} becomes ["3","7"] in
            // interests_id.
            string categories_id_json = JsonConvert.SerializeObject(categories_id);

            object[,] data =
            {
                { fp_user_id, "fp_user_id"},
            { categories_id_json, "interests_id"}
            };
            Response r;
            r = await postAsyncData("fp1-2.php", data);


            if (r.data != null)
            {
                r.data.ToObject<List<CategoryData>>();
            }

            return new Tuple<Response>(r);
        }

        #endregion

        #region Premium Subscription API Calls

        public static async Task<Tuple<Response>> checkReceitp(string fp_user_id, string PurchaseToken)
        {
            object[,] data =
                {
                {fp_user_id,"fp_user_id"},
                {PurchaseToken,"purchase_token" },
                {null,null}
                };

            // Fills the reserved third row with the same platform code as getSummaryData: "1" for
            // Android, "2" otherwise.
            data[2, 0] = Device.RuntimePlatform == Device.Android ? "1" : "2";
            data[2, 1] = "platform_id";

            Response r;
            r = await postAsyncData("fp3-2.php", data);

            return new Tuple<Response>(r);
        }

        #endregion

        #region System API Calls

        public static async Task<bool> updatePlayerId(string fp_user_id, string playerid)
        {
            object[,] data =
                {
                {fp_user_id, "fp_user_id"},
                {playerid, "player_id" }
                };
            Response r;
            r = await postAsyncData("fp0-4.php", data);
            // Only the success flag reaches the caller; the server's message and any data are
            // dropped.
            return r.success;
        }

        #endregion
    }
}
