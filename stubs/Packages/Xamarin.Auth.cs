// Stand-in for the Xamarin.Auth package (a sign-in service; not served here). No network: the
// presenter asks the user, through a prompt on the current page, which account to sign in as,
// and completes with that account and fresh random tokens; Cancel completes unauthenticated.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal abstract Dictionary<string, string> newTokens(string username);

        internal void OnSucceeded(string username)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(new Account(username, newTokens(username))));
        }

        internal void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }

        internal void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        }

        internal static string randomToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public class OAuth1Authenticator : Authenticator
    {
        /// <summary>
        /// This stub ignores every argument, whereas the real authenticator uses the keys and URLs
        /// to run the token exchange with the provider.
        /// </summary>
        public OAuth1Authenticator(string consumerKey, string consumerSecret, Uri requestTokenUrl, Uri authorizeUrl,
            Uri accessTokenUrl, Uri callbackUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
        }

        internal override Dictionary<string, string> newTokens(string username)
        {
            return new Dictionary<string, string>
            {
                ["oauth_token"] = randomToken(),
                ["oauth_token_secret"] = randomToken(),
                ["user_id"] = Math.Abs(username.GetHashCode()).ToString(),
                ["screen_name"] = username
            };
        }
    }

    public class OAuth2Authenticator : Authenticator
    {
        /// <summary>
        /// Every argument is ignored here as well, unlike the real OAuth2Authenticator, which
        /// builds its authorize request from them.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
        }

        internal override Dictionary<string, string> newTokens(string username)
        {
            // expires_in is always the same fixed text here, whereas the real value comes from the
            // provider's token reply.
            return new Dictionary<string, string>
            {
                ["access_token"] = randomToken(),
                ["expires_in"] = "5184000"
            };
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public async void Login(Authenticator authenticator)
        {
            string username;
            try
            {
                username = await Application.Current.MainPage.DisplayPromptAsync("Sign in", "Which account do you sign in as?", "Sign in", "Cancel");
            }
            catch (Exception e)
            {
                authenticator.OnError(e.Message);
                return;
            }
            if (string.IsNullOrWhiteSpace(username))
                authenticator.OnCancelled();
            else
                authenticator.OnSucceeded(username.Trim());
        }
    }
}
