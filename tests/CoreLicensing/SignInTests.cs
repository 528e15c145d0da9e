/*
 * Tests how AuthenticationManager turns a token response into a signed-in user. It reads the
 * ZenlelioIdBase claim of an id token. A stored token that cannot be decrypted leaves the manager
 * signed out. The bypass mode signs in a fixed test user and keeps the stored token through
 * logout.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Newtonsoft.Json.Linq;
using AuthenticationManager = Zenlelio.Micro.SuiteInstaller.Core.Managers.AuthenticationManager;

namespace Zenlelio.Tests.CoreLicensing;

public class SignInTests
{
    /// <summary>A token response as the sign-in service answers it, its id token unsigned.</summary>
    private static JObject TokenResponse(params Claim[] claims) =>
        new() { ["id_token"] = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issuer: "test", claims: claims)) };

    [Fact]
    public void Token_response_gives_the_signed_in_user_named_by_name_or_email_and_none_without_user_data()
    {
        // With first and last name present, UserName joins them with a space. With only an e-mail,
        // as in the next case, UserName falls back to the e-mail.
        var user = new AuthenticationManager.UserAuthentication(
            TokenResponse(new Claim("ZenlelioIdBase", "{\"firstName\":\"Ada\",\"lastName\":\"Lovelace\",\"eMail\":\"ada@example.com\"}")));

        Assert.True(user.IsAuthenticated);
        Assert.Equal("Ada Lovelace", user.UserName);
        Assert.Equal("ada@example.com", user.Email);

        var onlyMail = new AuthenticationManager.UserAuthentication(TokenResponse(new Claim("ZenlelioIdBase", "{\"eMail\":\"ada@example.com\"}")));
        Assert.True(onlyMail.IsAuthenticated);
        Assert.Equal("ada@example.com", onlyMail.UserName);

        // Both a token without the ZenlelioIdBase claim and a response without an id_token leave
        // the user unauthenticated.
        Assert.False(new AuthenticationManager.UserAuthentication(TokenResponse(new Claim("sub", "ada"))).IsAuthenticated);
        Assert.False(new AuthenticationManager.UserAuthentication(new JObject { ["access_token"] = "x" }).IsAuthenticated);
    }

    [Fact]
    public void Stored_token_that_cannot_be_decrypted_leaves_the_user_signed_out_and_logout_clears_it()
    {
        // The stored token is DPAPI-protected; here (no DPAPI) it cannot be decrypted, as on a
        // Windows machine of another user.
        var settings = new TestUserSettings(Path.GetTempPath()) { AuthenticationToken = "bm90IHByb3RlY3RlZA==", LastLoginDate = "bm90IHByb3RlY3RlZA==" };
        // Built with the second argument false; the bypass test below passes true.
        var manager = new AuthenticationManager(settings, false);
        var changes = new List<bool>();
        manager.AuthenticationChanged += (_, e) => changes.Add(e.IsAuthenticated);

        manager.Initialize(false);
        Assert.False(manager.IsAuthenticated);
        Assert.False(manager.IsLoginSessionExpired);
        Assert.Null(manager.AuthenticatedUserEmail);

        manager.Logout();
        Assert.Null(settings.AuthenticationToken);
        // Initialize and Logout each raise AuthenticationChanged with false, which gives two
        // entries.
        Assert.Equal([false, false], changes);
    }

    [Fact]
    public void Bypass_signs_in_the_test_user_and_logout_keeps_it()
    {
        var settings = new TestUserSettings(Path.GetTempPath()) { AuthenticationToken = "kept" };
        // With true, Initialize signs in a fixed test user, and Logout neither signs it out nor
        // clears the stored token.
        var manager = new AuthenticationManager(settings, true);

        manager.Initialize(false);
        manager.Logout();

        Assert.True(manager.IsAuthenticated);
        Assert.Equal("Test User", manager.AuthenticatedUser);
        Assert.Equal("test.user@example.com", manager.AuthenticatedUserEmail);
        Assert.Equal("kept", settings.AuthenticationToken);
    }
}
