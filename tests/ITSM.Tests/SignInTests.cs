/*
 * Checks sign-in and role choice on the running site: a right pair fills the session with name,
 * site and roles, a wrong pair or empty field is refused with a message, and setrole refuses an
 * empty role or one not held. The dashboard test shows that ADM sees its lists while other roles
 * are sent to requests. Each new Site has its own cookie jar, so a fresh instance stands for a
 * signed-out browser.
 */
namespace ITSM.Tests;

public class SignInTests
{
    static int Status(System.Text.Json.JsonElement e) => e.GetProperty("StatusCode").GetInt32();

    [Fact]
    public async Task SignInWithTheRightPairFillsTheSession()
    {
        var site = new Site();
        var login = await site.Post("api/user/login", ("username", Site.Admin), ("password", Site.Admin));
        Assert.Equal(200, Status(login));
        Assert.Equal("Agus Setiawan", login.GetProperty("Value").GetProperty("name").GetString());
        Assert.Equal("JKT", login.GetProperty("Value").GetProperty("site").GetString());
        var roles = await site.Post("api/user/getrole");
        Assert.Contains(roles.GetProperty("Value").EnumerateArray(), r => r.GetProperty("role_id").GetString() == "ADM" && r.GetProperty("role_name").GetString() == "Administrator");
        // Signed in but with no role yet, the role page is shown; after opening the login page the
        // same request is sent to /login, so opening login ends the session.
        Assert.Equal("200", await site.Open("login/role"));

        Assert.Equal("200", await site.Open("login"));
        Assert.Equal("/login", await site.Open("login/role"));
    }

    [Theory]
    [InlineData(Site.Admin, "wrong")]
    [InlineData("", Site.Admin)]
    public async Task SignInIsRefusedForAWrongPairOrAnEmptyField(string nik, string password)
    {
        var site = new Site();
        var login = await site.Post("api/user/login", ("username", nik), ("password", password));
        Assert.NotEqual(200, Status(login));
        Assert.False(string.IsNullOrEmpty(login.GetProperty("StatusMessage").GetString()));
        // The root redirects to /login, so a refused attempt leaves no session.
        Assert.Equal("/login", await site.Open(""));
    }

    [Fact]
    public async Task ChoosingNoRoleOrOneNotHeldIsRefused()
    {
        var site = new Site();
        await site.Post("api/user/login", ("username", Site.Admin), ("password", Site.Admin));
        var answer = await site.Post("api/user/setrole", ("role_id", ""));
        // An empty role answers 500 with a message, while a role not held (THT) or any role chosen
        // without signing in answers 401.
        Assert.Equal(500, Status(answer));
        Assert.Equal("Role belum dipilih", answer.GetProperty("StatusMessage").GetString());
        Assert.Equal(401, Status(await site.Post("api/user/setrole", ("role_id", "THT"))));

        var signedOut = new Site();
        Assert.Equal(401, Status(await signedOut.Post("api/user/setrole", ("role_id", "ADM"))));
        Assert.Equal("/login", await signedOut.Open("auth"));
    }

    [Fact]
    public async Task DashboardShowsItsListsToAdminAndSendsOtherRolesToRequests()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        var page = await admin.Http.GetStringAsync("");
        Assert.Contains("Head Office Jakarta", page);
        Assert.Contains("Desember", page);
        Assert.Contains("Digunakan", page);
        // The dashboard shows the year of the local clock.
        Assert.Contains(DateTime.Now.Year.ToString(), page);

        var staff = await Site.AdminAs("SHO");
        // A role other than ADM is sent from the dashboard to the request list.
        Assert.Equal("/pengajuan", await staff.Open(""));
        Assert.Equal("/login", await new Site().Open(""));
        Assert.Equal("/login", await new Site().Open("login/role"));
        Assert.Contains("Your application description page.", await admin.Http.GetStringAsync("Home/About"));
        Assert.Contains("Your contact page.", await admin.Http.GetStringAsync("Home/Contact"));
    }
}
