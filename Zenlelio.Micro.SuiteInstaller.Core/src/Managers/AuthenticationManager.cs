/*
 * Runs an OAuth authorization-code login with PKCE through the system browser and a local HTTP
 * listener, and keeps the resulting token response encrypted in the user settings. Initialize
 * builds the verifier, challenge and login URI, then restores state from the stored token and
 * login date, logging out when the saved login is too old. StartAuthenticationAsync opens the
 * login URI and waits in LoginAsync for the redirect, which is exchanged for a token that is
 * stored, parsed and dated. The three user properties are only ever set in SetAuthentication,
 * which also raises AuthenticationChanged. Initialize must run before StartAuthenticationAsync
 * because the login URI and verifier are set only there.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IdentityModel.Tokens.Jwt;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// This class represents the interface to the ZENLELIO API.
    /// </summary>
    public class AuthenticationManager : IAuthenticationManager
    {
        #region enums, struct, consts

        /// <summary>
        /// Whole days allowed since the last stored login, compared with TimeSpan.Days, so 7 days
        /// and 23 hours counts as 7 and is not yet expired.
        /// </summary>
        private const int LoginPeriod = 7;  // days

        #endregion

        private const string ZenlelioIdInstanceName = "";

        private const string EndpointRoot = "https://id-ip.example";

        private const string ClientId = "YOUR_CLIENT_ID";

        #region logger

        private static readonly ILog logger = LoggerFactory.GetLogger();

        #endregion

        private const string EndpointRootTest = "https://id-ip-test.example"; //test endpoints
        private const string EndpointRootStage = "https://id-ip-stage.example"; //stage endpoints
        private const string EndpointRootProduction = "https://id-ip.example"; //prod endpoints

        private const string ClientIdTest = "YOUR_TEST_CLIENT_ID";     //test/dev app clientId
        private const string ClientIdStage = "YOUR_STAGE_CLIENT_ID";     //stage app clientId
        private const string ClientIdProduction = "YOUR_CLIENT_ID";     //prod app clientId

        private const string Policy = "B2C_1A_ZenlelioIdNormalSignIn";

        /// <summary>
        /// Used as the redirect in the login URI, as the HttpListener prefix in LoginAsync and
        /// again in the token request, so all three uses stay in step.
        /// </summary>
        private const string RedirectUri = "http://localhost:44566/";

        /// <summary>
        /// offline_access is the OpenID Connect scope that asks the provider to return a refresh
        /// token as well.
        /// </summary>
        private const string Scope = "YOUR_CLIENT_ID offline_access";

        /// <summary>
        /// Built by both constructors; the policy is appended as a query parameter on each token
        /// request.
        /// </summary>
        private readonly string tokenEndpoint;

        #region Success page

        /// <summary>
        /// Written to the browser tab that hit the redirect once the token exchange has run.
        /// </summary>
        private const string SuccessPage = @"<html><head></head><body><header>
                        <img src=""https://id.example//src/images/zenlelio-logo.svg"" alt=""Zenlelio Logo"" width=""48"" height=""48"" /><h2> ZENLELIO ID Authentication</h2></header>
    <p>You are successfully authenticated and can close this window.</p></body></html>";

        #endregion

        /// <summary>
        /// When true, Initialize marks a fixed test user as authenticated, while
        /// StartAuthenticationAsync and Logout do nothing.
        /// </summary>
        private readonly bool bypassAuthentication;

        /// <summary>
        /// Regenerated with the verifier on every non-bypass Initialize; the verifier sent in
        /// RequestNewToken must be the one hashed into loginUri, so Initialize should not run again
        /// while a login is pending.
        /// </summary>
        private string codeChallenge;

        private string codeVerifier;

        public AuthenticationManager(IUserSettings userSettings)
        {
            this.userSettings = userSettings;
            tokenEndpoint = $"{EndpointRoot}/OAuth/Token";
        }

        public AuthenticationManager(IUserSettings userSettings, bool bypassAuthentication)
        {
            this.userSettings = userSettings;
            this.bypassAuthentication = bypassAuthentication;
            tokenEndpoint = $"{EndpointRoot}/OAuth/Token";
        }

        /// <summary>
        /// This represents the information whether the user is authenticated to the backend.
        /// </summary>
        /// <value>True when authenticated, false otherwise.</value>
        public bool IsAuthenticated { get; private set; }

        /// <summary>
        /// The last name and first name of the currently authenticated user (if any)
        /// </summary>
        /// <value>A string with the full user name.</value>
        public string AuthenticatedUser { get; private set; }

        public string AuthenticatedUserEmail { get; private set; }

        /// <summary>
        /// This represents the information whether the login is expired (7 days).
        /// </summary>
        /// <value>True when expired, false otherwise.</value>
        public bool IsLoginSessionExpired { get; private set; }

        /// <summary>
        /// Non-null while a login waits for its redirect; StartAuthenticationAsync stops a pending
        /// one before starting again.
        /// </summary>
        private HttpListener listener;

        private string loginUri;

        private readonly IUserSettings userSettings;

        public string ZenlelioIdInstance => bypassAuthentication ? ZenlelioIdInstanceName : string.Empty;

        /// <summary>
        /// This event is raised when the authentication state has changed (from or to authenticated).
        /// </summary>
        /// <remarks>
        /// The event is also triggerd when <see cref="Initialize()"/> is called and has concluded that the
        /// user is already authenticated (so that he/she doesn't need to enter the password again), or when
        /// the re-authentication has been sucessfull, or when the user has logged out.
        /// </remarks>
        public event EventHandler<AuthenticationEventArgs> AuthenticationChanged;

        /// <summary>
        /// This method initializes the AuthenticationManager which connects to the ZENLELIO backend.
        /// </summary>
        public void Initialize()
        {
            // Telemetry about the authenticated user is reported by default.
            Initialize(true);
        }

        /// <summary>
        /// This method initializes the AuthenticationManager which connects to the ZENLELIO backend.
        /// </summary>
        public void Initialize(bool reportUserAuthentication)
        {
            if (bypassAuthentication)
            {
                SetAuthentication(true, "Test User", "test.user@example.com");
            }
            else
            {
                // Rebuilt before the stored token is checked, so a later StartAuthenticationAsync
                // has a login URI even when the saved session is still valid.
                GeneratePkceParameters();

                // Both settings are read with the current-user data-protection scope, the same
                // scope LoginAsync and SetLastLoginDate use when writing them.
                var token = Encryption.Decrypt(userSettings.AuthenticationToken, DataProtectionScope.CurrentUser);

                var lastLoginDateStr = Encryption.Decrypt(userSettings.LastLoginDate, DataProtectionScope.CurrentUser);

                // The age check applies only when a token exists; a missing or unparsable date
                // counts as expired and leads to logout, while no token at all falls through to
                // ProcessAuthenticationToken, which reports the user as unauthenticated.
                if (!string.IsNullOrWhiteSpace(token) && IsLastLoginDateExpired(lastLoginDateStr))
                {
                    logger.Warn("Login period is expired.", null);
                    IsLoginSessionExpired = true;
                    // Logout clears the stored token and raises AuthenticationChanged with false;
                    // the return skips token processing.
                    Logout();
                    return;
                }

                ProcessAuthenticationToken(token, reportUserAuthentication);
            }
        }

        /// <summary>
        /// This method tries to authenticate the user by using Zenlelio cloud auth.
        /// </summary>
        public async void StartAuthenticationAsync()
        {
            if (!bypassAuthentication)
            {
                // Stopping the old listener makes its pending GetContextAsync fail; that
                // LoginAsync's finally block then leaves the field alone because it no longer
                // holds its listener.
                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }

                // LoginAsync creates and starts its listener before its first await, so it is
                // listening as soon as control comes back from this call.
                WebUtils.OpenUrlInBrowser(loginUri);
                await LoginAsync();
            }
        }

        /// <summary>
        /// This method should be called when the user wants to log out.
        /// </summary>
        public void Logout()
        {
            if (!bypassAuthentication)
            {
                // Only the token is cleared; the stored last login date is kept.
                userSettings.AuthenticationToken = null;
                SetAuthentication(false, null, null);
                logger.Info("User logged out.", null);
            }
        }

        /// <summary>
        /// Serves exactly one request on the redirect URI, exchanges its code for a token and stops
        /// the listener whatever the outcome.
        /// </summary>
        private async Task LoginAsync()
        {
            if (listener == null)
            {
                // Kept locally so the finally block stops and clears only the listener this call
                // created, even if StartAuthenticationAsync has since replaced the field.
                HttpListener currentListener = null;
                try
                {
                    currentListener = new HttpListener();
                    listener = currentListener;
                    listener.Prefixes.Add(RedirectUri);
                    listener.Start();

                    logger.Info("Login started", null);

                    var context = await listener.GetContextAsync();
                    var request = context.Request;
                    var response = context.Response;

                    var code = request.QueryString["code"];

                    // The whole response body is encrypted and stored, and Initialize parses this
                    // same text again on a later start.
                    var tokenString = await RequestNewToken(code);
                    var encTokenString = Encryption.Encrypt(tokenString, DataProtectionScope.CurrentUser);
                    userSettings.AuthenticationToken = encTokenString;

                    ProcessAuthenticationToken(tokenString, true);

                    // if the processing of the token was successful we store the login date
                    if (IsAuthenticated)
                    {
                        SetLastLoginDate();
                    }

                    // The success page is sent even when token processing left the user
                    // unauthenticated.
                    var buffer = Encoding.UTF8.GetBytes(SuccessPage);
                    response.ContentLength64 = buffer.Length;
                    var responseOutput = response.OutputStream;
                    await responseOutput.WriteAsync(buffer, 0, buffer.Length);
                    responseOutput.Close();
                }
                catch (Exception ex)
                {
                    // Failures are only logged; authentication state changes only if
                    // ProcessAuthenticationToken was reached.
                    logger.Warn("Login failed", ex);
                }
                finally
                {
                    // Stopping releases the prefix so a later login can listen on it again.
                    currentListener?.Stop();
                    if (listener == currentListener)
                    {
                        listener = null;
                    }
                }
            }
        }

        /// <summary>
        /// Both times are local and formatted with the invariant culture, as in SetLastLoginDate.
        /// Example: a login 8 days and 1 hour ago gives Days 8 &gt; 7, expired; 7 days and 20 hours
        /// gives 7, not expired; text that fails to parse returns true.
        /// </summary>
        private bool IsLastLoginDateExpired(string lastLoginDateStr)
        {
            if (DateTime.TryParse(lastLoginDateStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out var lastLoginDate))
            {
                return (DateTime.Now - lastLoginDate).Days > LoginPeriod;
            }
            return true;
        }

        private void SetLastLoginDate()
        {
            var lastLoginDateString = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            userSettings.LastLoginDate = Encryption.Encrypt(lastLoginDateString, DataProtectionScope.CurrentUser);
        }

        private void GeneratePkceParameters()
        {
            // The upper bound is exclusive, so the verifier has 43 to 127 characters.
            var len = RandomNumberGenerator.GetInt32(43, 128);

            // Enumerable.Repeat yields the alphabet once per character, and each copy contributes
            // one randomly chosen character from its 66 unreserved URL characters.
            codeVerifier = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~", len)
                .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());

            using (var sha256 = SHA256.Create())
            {
                var challengeBytes = Encoding.UTF8.GetBytes(codeVerifier);
                var challengeHash = sha256.ComputeHash(challengeBytes);
                // S256 challenge: the base64url form of the SHA-256 hash of the verifier's bytes.
                codeChallenge = WebUtils.Base64UrlEncode(challengeHash);
            }

            var currentEndpointRoot = EndpointRoot;

            var loginEndpoint = $"{currentEndpointRoot}/OAuth/Authorize";

            // code_challenge_method=S256 tells the provider to hash the code_verifier sent later
            // in RequestNewToken and compare it with this challenge.
            loginUri = $"{loginEndpoint}?p={Policy}&client_id={ClientId}&response_type=code&redirect_uri={RedirectUri}&response_mode=query&scope={Scope}&code_challenge={codeChallenge}&code_challenge_method=S256";
        }

        /// <summary>
        /// Posts the authorization code, verifier and redirect as a form and returns the response
        /// body as text without inspecting the status code.
        /// </summary>
        private async Task<string> RequestNewToken(string code)
        {
            using (var http = new ProxyEnabledHttpClient())
            {
                var tokenRequest = new HttpRequestMessage(HttpMethod.Post, $"{tokenEndpoint}?p={Policy}");

                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>( "grant_type", "authorization_code"),
                    new KeyValuePair<string, string>( "client_id", ClientId),
                    new KeyValuePair<string, string>( "code", code),
                    new KeyValuePair<string, string>( "code_verifier", codeVerifier),
                    new KeyValuePair<string, string>( "redirect_uri", RedirectUri),
                    new KeyValuePair<string, string>( "scope", Scope)
                };

                tokenRequest.Content = new FormUrlEncodedContent(values);

                var response = await http.SendAsync(tokenRequest);

                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Blank input or any exception while parsing leaves the user unauthenticated; otherwise
        /// the flag comes from UserAuthentication, which is false when the id_token or its user
        /// claim is missing.
        /// </summary>
        private void ProcessAuthenticationToken(string tokenString, bool reportUserAuthentication)
        {
            if (!string.IsNullOrWhiteSpace(tokenString))
            {
                try
                {
                    var authentication = new UserAuthentication(JsonConvert.DeserializeObject<JObject>(tokenString));
                    SetAuthentication(authentication.IsAuthenticated, authentication.UserName, authentication.Email);
                    logger.Info("User authenticated.", null);
                    // Initialize() and LoginAsync both pass true here.
                    if (reportUserAuthentication)
                        TelemetryHelper.ReportUserAuthentication(authentication.Email);
                }
                catch (Exception exception)
                {
                    logger.Error("Exception when deserialising access token", exception);

                    logger.Warn("User not authenticated.", null);
                    SetAuthentication(false);
                }
            }
            else
            {
                logger.Warn("User not authenticated.", null);
                SetAuthentication(false);
            }
        }

        /// <summary>
        /// Raises the event on every call, even when the state does not change.
        /// </summary>
        private void SetAuthentication(bool isAuthenticated, string userName = null, string userEmail = null)
        {
            IsAuthenticated = isAuthenticated;
            AuthenticatedUser = userName;
            AuthenticatedUserEmail = userEmail;
            AuthenticationChanged?.Invoke(this, new AuthenticationEventArgs(isAuthenticated, userName, userEmail));
        }

        /// <summary>
        /// Decodes the id_token member of the token response as a JWT and reads the user from the
        /// JSON inside its "ZenlelioIdBase" claim; if any step finds nothing, the names stay null
        /// and IsAuthenticated stays false.
        /// </summary>
        public class UserAuthentication : IUserAuthentication
        {
            public UserAuthentication(JObject jsonTokenData)
            {
                var tokenString = jsonTokenData?["id_token"]?.ToString();

                if (tokenString == null)
                {
                    return;
                }

                // A malformed token string throws here; ProcessAuthenticationToken catches it.
                var tokenHandler = new JwtSecurityToken(tokenString);

                var zenlelioUserDataString = tokenHandler.Claims.FirstOrDefault(c => c.Type == "ZenlelioIdBase")?.Value;

                if (zenlelioUserDataString == null)
                {
                    return;
                }

                // The claim value is itself JSON; the properties firstName, lastName and eMail are
                // read from it dynamically.
                dynamic zenlelioUserData = JsonConvert.DeserializeObject(zenlelioUserDataString);

                if (zenlelioUserData == null)
                {
                    return;
                }

                FirstName = zenlelioUserData.firstName;
                LastName = zenlelioUserData.lastName;
                Email = zenlelioUserData.eMail;

                IsAuthenticated = true;
            }

            public string UserName
            {
                get
                {
                    // Example: FirstName "Ada" with LastName null gives "Ada "; both null give "
                    // ", which is whitespace, so Email is returned.
                    var fullName = string.Join(' ', FirstName, LastName);
                    return string.IsNullOrWhiteSpace(fullName) ? Email : fullName;
                }
            }

            public string FirstName { get; }

            public string LastName { get; }

            public string Email { get; }

            public bool IsAuthenticated { get; }
        }
    }
}
