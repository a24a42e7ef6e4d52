/*
 * Drives the access features through the site's JSON API, first as the admin and then as users the
 * admin grants. It covers standard specifications, granting a user who then signs in with its NIK,
 * password change and reset, user lists limited to a branch site, and which role codes may open
 * which pages. Every answer is an envelope: Status reads its StatusCode, and Value carries the
 * payload. The tests work on live shared data, so each one creates the rows it checks.
 */
using System.Text.Json;

namespace ITSM.Tests;

public class AccessTests
{
    static int Status(JsonElement e) => e.GetProperty("StatusCode").GetInt32();

    [Fact]
    public async Task StandardSpecificationRoundTrip()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        // The id in the answer's Value is turned into a string because every later call posts form
        // fields as strings.
        var added = await admin.Post("api/standard/insert", ("standard_dept", "FIN"), ("type_code", "LPT"), ("standard_desc", "Core i5\n8 GB"));
        Assert.Equal(200, Status(added));
        var id = added.GetProperty("Value").GetProperty("id").GetInt32().ToString();

        var byDept = (await admin.Post("api/standard/get", ("dept", "FIN"), ("id", ""))).GetProperty("Value");
        // The site is not posted on insert, yet the row must read JKT.
        Assert.Contains(byDept.EnumerateArray(), s => s.GetProperty("id").GetInt32().ToString() == id && s.GetProperty("standard_site").GetString() == "JKT");
        // Dept and id filter together: the new row's id under dept HRD finds nothing.
        Assert.Empty((await admin.Post("api/standard/get", ("dept", "HRD"), ("id", id))).GetProperty("Value").EnumerateArray());

        Assert.Equal(200, Status(await admin.Post("api/standard/update", ("id", id), ("standard_dept", "FIN"), ("type_code", "LPT"), ("standard_desc", "Core i7"))));
        // An empty dept with an id returns just that row, so [0] is the updated row.
        var changed = (await admin.Post("api/standard/get", ("dept", ""), ("id", id))).GetProperty("Value")[0];
        Assert.Equal("Core i7", changed.GetProperty("standard_desc").GetString());

        Assert.Equal(200, Status(await admin.Post("api/standard/delete", ("id", id))));
        Assert.Empty((await admin.Post("api/standard/get", ("dept", ""), ("id", id))).GetProperty("Value").EnumerateArray());
        // The dept list must still hold FIN after the delete.
        Assert.Contains((await admin.Post("api/standard/get/dept")).GetProperty("Value").EnumerateArray(), d => d.GetProperty("dept_code").GetString() == "FIN");
    }

    [Fact]
    public async Task GrantedUserSignsInWithItsNikAndChangesThenResetsItsPassword()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        // The same grant is posted twice, so the second insert is an exact duplicate and must
        // answer 409. This also means 100003 has to be ungranted when the test starts.
        var grant = new[] { ("nik", "100003"), ("role_id", "SHO"), ("site", "JKT"), ("dept", "FIN") };
        Assert.Equal(200, Status(await admin.Post("api/user/insert", grant)));
        Assert.Equal(409, Status(await admin.Post("api/user/insert", grant)));
        // A grant with no site and no dept is refused.
        Assert.NotEqual(200, Status(await admin.Post("api/user/insert", ("nik", "999999"), ("role_id", "SHO"))));

        var user = await Site.As("100003", "SHO");
        Assert.Contains((await user.Post("api/user/getrole")).GetProperty("Value").EnumerateArray(), r => r.GetProperty("role_id").GetString() == "SHO");

        // A wrong current password must be refused before the correct one is tried.
        Assert.NotEqual(200, Status(await user.Post("api/user/changepass", ("username", "100003"), ("password", "wrong"), ("new_password", "rahasia"))));
        Assert.Equal(200, Status(await user.Post("api/user/changepass", ("username", "100003"), ("password", "100003"), ("new_password", "rahasia"))));
        // A fresh Site carries no session, so this is a real login. The NIK no longer works as the
        // password.
        Assert.NotEqual(200, Status(await new Site().Post("api/user/login", ("username", "100003"), ("password", "100003"))));
        // An SHO user gets 401 on reset and on insert, and the next line confirms it did not gain
        // ADM.
        Assert.Equal(401, Status(await user.Post("api/user/reset", ("nik", "100003"))));
        Assert.Equal(401, Status(await user.Post("api/user/insert", ("nik", "100003"), ("role_id", "ADM"), ("site", "JKT"), ("dept", "FIN"))));
        Assert.DoesNotContain((await user.Post("api/user/getrole")).GetProperty("Value").EnumerateArray(), r => r.GetProperty("role_id").GetString() == "ADM");
        await Site.As("100003", "SHO", "rahasia");

        // The admin reset puts the password back to the NIK, so the plain sign-in after it must
        // work again.
        Assert.Equal(200, Status(await admin.Post("api/user/reset", ("nik", "100003"))));
        await Site.As("100003", "SHO");
    }

    [Fact]
    public async Task UserOutsideHeadOfficeSeesOnlyItsSiteAndChangesAnAccess()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        Assert.Equal(200, Status(await admin.Post("api/user/insert", ("nik", "200001"), ("role_id", "SIS"), ("site", "BPN"), ("dept", "ITE"))));
        Assert.Equal(200, Status(await admin.Post("api/user/insert", ("nik", "200002"), ("role_id", "SSS"), ("site", "BPN"), ("dept", "ITE"))));

        var siteAdmin = await Site.As("200001", "SIS");
        // Empty site and dept filters still return only BPN rows for a site admin, and asking for
        // JKT gives nothing rather than JKT rows.
        var seen = (await siteAdmin.Post("api/user/get", ("site", ""), ("dept", ""))).GetProperty("Value").EnumerateArray().ToList();
        Assert.Contains(seen, a => a.GetProperty("nik").GetString() == "200001" && a.GetProperty("name").GetString() == "Joko Susilo");
        Assert.All(seen, a => Assert.Equal("BPN", a.GetProperty("site").GetString()));
        Assert.Empty((await siteAdmin.Post("api/user/get", ("site", "JKT"), ("dept", ""))).GetProperty("Value").EnumerateArray());

        // The admin's unfiltered list does include JKT users, which shows the limit comes from the
        // signed-in role.
        var all = (await admin.Post("api/user/get", ("site", ""), ("dept", ""))).GetProperty("Value").EnumerateArray().ToList();
        Assert.Contains(all, a => a.GetProperty("site").GetString() == "JKT");
        var staff = all.Single(a => a.GetProperty("nik").GetString() == "200002");
        // The site admin moves its own site's staff member to PRD by id.
        Assert.Equal(200, Status(await siteAdmin.Post("api/user/update", ("id", staff.GetProperty("id").GetInt32().ToString()), ("role_id", "SSS"), ("site", "BPN"), ("dept", "PRD"))));
        // Single expects exactly one BPN/PRD user, which is the one just moved.
        Assert.Single((await siteAdmin.Post("api/user/get", ("site", "BPN"), ("dept", "PRD"))).GetProperty("Value").EnumerateArray());
    }

    [Fact]
    public async Task AccessPagesNeedTheirCodes()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        // A page a role may open answers "200", and a refused one answers "/".
        Assert.Equal("200", await admin.Open("auth"));
        Assert.Equal("200", await admin.Open("auth/changepass"));
        Assert.Equal("200", await admin.Open("standarisasi"));
        Assert.Equal("/", await (await Site.AdminAs("SHO")).Open("auth"));
    }
}
