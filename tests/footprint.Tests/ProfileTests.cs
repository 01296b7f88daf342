/*
 * Exercises the profile page's edit form against the in-process server. The form's entries are
 * addressed by their order on screen: name, email, new password and confirm password. Field checks
 * raise popups before anything is sent. A valid save must update both the server's user and the
 * session stored on the phone, and an avatar chosen from the library or the camera is uploaded. It
 * also covers a denied camera, which must not let an exception escape, and the subscription link,
 * which only opens after the user confirms.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using footprint.Pages;
using Xamarin.Forms;
using Xunit;

namespace footprint.Tests
{
    public class ProfileTests : AppTest
    {
        /// <summary>
        /// Screen number of the K-th Entry on the page: 0 is name, 1 email, 2 new password, 3
        /// confirm password.
        /// </summary>
        string field(int k) => number(i => i.Element is Entry, k);

        /// <summary>
        /// Writes a small temporary image whose first byte is FIRST, so the avatar downloaded from
        /// the server can be matched to the file that was picked.
        /// </summary>
        string imageFile(byte first)
        {
            string path = Path.Combine(Path.GetTempPath(), "footprint-photo-" + System.Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(path, new byte[] { first, 0xD8, 0xFF, 0xE0 });
            return path;
        }

        [Fact]
        public void edit_checks_the_fields_saves_on_the_server_and_in_the_session_and_cancel_restores()
        {
            var session = onMainPage();
            menu("profile");
            seen("\"Ann Lee\"");
            phone.Tap("Edit");
            seen(session.user_email);
            phone.Type("Ann Lee", "Someone Else");
            // Cancel must throw away the typed name and show the saved one again.
            phone.Tap("Cancel");
            phone.settle();
            seen("Label \"Ann Lee\"");

            phone.Tap("Edit");
            // A name of only a space is refused before anything is sent.
            phone.Type("Ann Lee", " ");
            phone.Tap("accept");
            seen("Check name field and try again.");
            phone.Tap("popup_accept");

            string email = uniqueEmail();
            phone.Type(field(0), "Ann Smith");
            phone.Type(field(1), email);
            phone.Type(field(2), "newpass");
            // A confirm password that differs from the new one is refused.
            phone.Type(field(3), "other");
            phone.Tap("accept");
            seen("Passwords do not match.");
            phone.Tap("popup_accept");

            phone.Type(field(3), "newpass");
            phone.Tap("profileImage");
            Assert.Contains("Upload profile photo", phone.OpenDialog);
            phone.Answer("Photo library");
            // The photo library choice is followed by a dialog asking for the image file's path.
            Assert.Contains("Image file", phone.OpenDialog);
            phone.Answer(imageFile(0x11));
            phone.Tap("accept");
            seen("Changes to your profile have been applied.");
            phone.Tap("popup_accept");

            var user = server.Users[session.fp_user_id];
            Assert.Equal("Ann Smith", user.Name);
            Assert.Equal(email, user.Email);
            Assert.Equal("newpass", user.Password);
            // The stored session must follow the server: the new email and the uploaded avatar's
            // URL.
            Assert.Equal(email, Storage.getSession().user_email);
            Assert.Equal(user.AvatarUrl, Storage.getSession().avatar_url);
            seen(user.AvatarUrl);
            using (var client = new HttpClient())
                Assert.Equal(0x11, client.GetByteArrayAsync(user.AvatarUrl).GetAwaiter().GetResult()[0]);
            // Logging in with the new email and password proves the server saved both.
            Assert.True(APIServices.login(email, "newpass").GetAwaiter().GetResult().Item2.success);
        }

        /// <summary>
        /// Media manager whose camera and library calls both throw, standing in for denied
        /// permissions.
        /// </summary>
        class NoCamera : IMediaManager
        {
            public Task<MediaResult> takePictureAsync(bool onlyPhoto = false, bool original = false, bool editing = false) => throw new UnauthorizedAccessException("camera denied");
            public Task<MediaResult> selectPictureAsync(bool onlyPhoto = false, bool original = false, bool editing = false) => throw new UnauthorizedAccessException("photos denied");
        }

        [Fact]
        public void a_photo_from_the_camera_is_uploaded_with_the_profile_and_saved_again()
        {
            var session = onMainPage();
            menu("profile");
            phone.Tap("Edit");
            var camera = DependencyService.Get<IMediaManager>();
            // With the camera denied, taking a photo must fail quietly; Dispose fails the test if
            // the exception reached the UI thread.
            DependencyService.RegisterSingleton<IMediaManager>(new NoCamera());
            try
            {
                phone.Tap("profileImage");
                phone.Answer("Take Photo");
                phone.settle();
            }
            finally
            {
                // Restores the real media manager even if the taps above fail, so later steps and
                // tests use it.
                DependencyService.RegisterSingleton(camera);
            }
            phone.Tap("profileImage");
            phone.Answer("Take Photo");
            Assert.Contains("Camera", phone.OpenDialog);
            phone.Answer(imageFile(0x22));
            phone.Tap("accept");
            seen("Changes to your profile have been applied.");
            var user = server.Users[session.fp_user_id];
            using (var client = new HttpClient())
                Assert.Equal(0x22, client.GetByteArrayAsync(user.AvatarUrl).GetAwaiter().GetResult()[0]);
            phone.Tap("popup_accept");
            phone.settle();
            // A second save without a new photo must still go through and update the name.
            phone.Tap("Edit");
            phone.Type(field(0), "Ann Again");
            phone.Tap("accept");
            seen("Changes to your profile have been applied.");
            Assert.Equal("Ann Again", server.Users[session.fp_user_id].Name);
        }

        [Fact]
        public void manage_subscription_asks_then_opens_the_stores_page()
        {
            onMainPage();
            menu("profile");
            phone.Tap("Subscription");
            Assert.Contains("Manage Subscription", phone.OpenDialog);
            phone.Answer("Cancel");
            // After Cancel nothing is printed for the browser within half a second.
            Assert.Null(waitPrinted("[browser]", 500));
            phone.Tap("Subscription");
            phone.Answer("Continue");
            // Continue prints a browser line with the store's subscriptions address.
            Assert.NotNull(waitPrinted("[browser] https://apps.apple.com/account/subscriptions"));
        }
    
        [Fact]
        public void edit_refuses_a_bad_email_and_a_half_filled_password()
        {
            var session = onMainPage();
            menu("profile");
            phone.Tap("Edit");
            phone.Type(field(1), "not-an-email");
            phone.Tap("accept");
            seen("Check email field and try again.");
            phone.Tap("popup_accept");
            phone.Type(field(1), session.user_email);
            // Filling only the confirm field is refused as a missing new password.
            phone.Type(field(3), "secret2");
            phone.Tap("accept");
            seen("Check new password field and try again.");
            phone.Tap("popup_accept");
            phone.Type(field(2), "secret2");
            // A new password with a blank confirm is refused too.
            phone.Type(field(3), " ");
            phone.Tap("accept");
            seen("Check Confirm password field and try again.");
            // None of the refused saves reached the server, so the signup password is still there.
            Assert.Equal("secret1", server.Users[session.fp_user_id].Password);
        }
    }
}
