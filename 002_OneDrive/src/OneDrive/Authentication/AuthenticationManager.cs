/*
 * Signs the user in to the drive and hands out request helpers with the access token. Sign-in uses
 * a valid access token it holds or finds in the token cache, else redeems the cached refresh token,
 * else shows the sign-in window and redeems the code it returns. Each new token is checked by
 * reading the account, which stores the user's e-mail and the drive's root folder id in the
 * preferences and tells whether the drive is a personal one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;

using Newtonsoft.Json.Linq;

using TechSmith.ExtensibilityFramework;

using OneDrive.Utilities;
using OutputWebUtils;

namespace OneDrive.Authentication
{
    class AuthenticationManager : IDisposable
    {
        public AuthenticationManager(IAppContextProvider pluginContext)
        {
            _pluginContext = pluginContext;
        }

        public bool IsOneDrivePersonalAccount { get; private set; }

        /// <summary>
        /// True once signed in; false when the user closes the sign-in window or a token is refused.
        /// </summary>
        public async Task<bool> SignIn()
        {
            await _signInLock.WaitAsync();
            try
            {
                if (_tokens != null && _tokens.ExpiresOn > DateTime.UtcNow)
                    return true;
                var cached = TokenCacheHelper.Load();
                if (cached.ExpiresOn > DateTime.UtcNow && await LoadAccountAsync(cached))
                    return true;
                if (!string.IsNullOrEmpty(cached.RefreshToken) && await RedeemAsync("refresh_token", cached.RefreshToken))
                    return true;
                string code = ShowSignInWindow();
                return code != null && await RedeemAsync("authorization_code", code);
            }
            finally
            {
                _signInLock.Release();
            }
        }

        public void SignOut()
        {
            _tokens = null;
            TokenCacheHelper.Clear();
        }

        public RequestHelper GetAuthenticatedRequestHelper()
        {
            return new RequestHelper(_tokens?.AccessToken);
        }

        public void Dispose()
        {
            _signInLock.Dispose();
        }

        private static string AuthorizeUrl => Endpoints.AuthorizeEndpoint + "?client_id=" + ClientId + "&response_type=code&scope="
            + Uri.EscapeDataString(Scopes) + "&redirect_uri=" + Uri.EscapeDataString(Endpoints.RedirectUri);

        private string ShowSignInWindow()
        {
            var window = new Windows.LoginWindow(AuthorizeUrl, Endpoints.RedirectUri);
            new WindowInteropHelper(window).Owner = _pluginContext.GetParentWindowHwnd();
            window.ShowDialog();
            return window.Code;
        }

        /// <summary>
        /// Trades a code or a refresh token for new tokens.
        /// </summary>
        private async Task<bool> RedeemAsync(string grantType, string grant)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = ClientId,
                ["grant_type"] = grantType,
                [grantType == "refresh_token" ? "refresh_token" : "code"] = grant,
                ["redirect_uri"] = Endpoints.RedirectUri,
                ["scope"] = Scopes
            });
            string reply = await new RequestHelper(null).SendPostRequestAsync(Endpoints.TokenEndpoint, form);
            if (string.IsNullOrEmpty(reply))
                return false;
            var json = JObject.Parse(reply);
            return await LoadAccountAsync(new TokenCache
            {
                AccessToken = (string)json["access_token"],
                RefreshToken = (string)json["refresh_token"],
                ExpiresOn = DateTime.UtcNow.AddSeconds((double)json["expires_in"])
            });
        }

        /// <summary>
        /// Reads the account with the tokens and, when that works, keeps them.
        /// </summary>
        private async Task<bool> LoadAccountAsync(TokenCache tokens)
        {
            var requestHelper = new RequestHelper(tokens.AccessToken);
            string me = await requestHelper.SendGetRequestAsync(Endpoints.MeEndpoint);
            string drive = await requestHelper.SendGetRequestAsync(Endpoints.DriveEndpoint);
            string root = await requestHelper.SendGetRequestAsync(Endpoints.RootEndpoint);
            if (string.IsNullOrEmpty(me) || string.IsNullOrEmpty(drive) || string.IsNullOrEmpty(root))
                return false;

            var user = JObject.Parse(me);
            PreferencesManager.Prefs.UserEmail = (string)user["mail"] ?? (string)user["userPrincipalName"];
            PreferencesManager.Prefs.RootFolderId = (string)JObject.Parse(root)["id"];
            PreferencesManager.Write();
            IsOneDrivePersonalAccount = (string)JObject.Parse(drive)["driveType"] == "personal";
            _tokens = tokens;
            TokenCacheHelper.Save(tokens);
            return true;
        }

        // The add-in's application id with the sign-in service (the one registered for it goes
        // here), and the access it asks for.
        private const string ClientId = "3c1f0e6a-5d2b-4f7e-9a41-0b8d2c6e7f15";
        private const string Scopes = "offline_access User.Read Files.ReadWrite";

        private readonly IAppContextProvider _pluginContext;
        private readonly SemaphoreSlim _signInLock = new SemaphoreSlim(1, 1);
        private TokenCache _tokens;
    }
}
