/*
 * Adds, renames and deletes rows in two code tables, asset types and asset makes, through the same
 * insert/update/delete/get pattern. It also checks that an empty name and a duplicate code are
 * refused. Find fetches the whole list, scans it for the code and returns null when the code is
 * absent.
 */
using System.Text.Json;

namespace ITSM.Tests;

public class ReferenceDataTests
{
    static int Status(JsonElement e) => e.GetProperty("StatusCode").GetInt32();

    static async Task<JsonElement?> Find(Site site, string api, string codeField, string code)
    {
        var list = await site.Post(api + "/get");
        Assert.Equal(200, Status(list));
        foreach (var row in list.GetProperty("Value").EnumerateArray())
            if (row.GetProperty(codeField).GetString() == code) return row;
        return null;
    }

    /// <summary>
    /// Each case passes the API prefix, the code and name field names, and a code to use.
    /// </summary>
    [Theory]
    [InlineData("api/tipeaset", "type_code", "type_name", "TST")]
    [InlineData("api/merkaset", "merk_code", "merk_name", "TSM")]
    public async Task AddChangeAndRemoveARow(string api, string code, string name, string key)
    {
        var admin = await Site.As(Site.Admin, "ADM");
        Assert.Equal(200, Status(await admin.Post(api + "/insert", (code, key), (name, "Pertama"))));
        // .Value throws if Find returned null, so a missing row fails here.
        Assert.Equal("Pertama", (await Find(admin, api, code, key)).Value.GetProperty(name).GetString());

        Assert.Equal(200, Status(await admin.Post(api + "/update", (code, key), (name, "Kedua"))));
        var changed = (await Find(admin, api, code, key)).Value;
        Assert.Equal("Kedua", changed.GetProperty(name).GetString());
        // Only the make table is checked for created_by and updated_by. After the update, both
        // must hold the admin's NIK.
        if (api.EndsWith("merkaset"))
        {
            Assert.Equal(Site.Admin, changed.GetProperty("created_by").GetString());
            Assert.Equal(Site.Admin, changed.GetProperty("updated_by").GetString());
        }

        Assert.Equal(200, Status(await admin.Post(api + "/delete", (code, key))));
        Assert.Null(await Find(admin, api, code, key));
    }

    [Fact]
    public async Task AnEmptyNameOrAKnownCodeIsRefused()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        var empty = await admin.Post("api/tipeaset/insert", ("type_code", "EMP"), ("type_name", ""));
        // An empty name is refused and leaves no row behind.
        Assert.NotEqual(200, Status(empty));
        Assert.Null(await Find(admin, "api/tipeaset", "type_code", "EMP"));

        Assert.Equal(200, Status(await admin.Post("api/merkaset/insert", ("merk_code", "DUP"), ("merk_name", "Satu"))));
        var twice = await admin.Post("api/merkaset/insert", ("merk_code", "DUP"), ("merk_name", "Dua"));
        // A second insert with a known code is refused, its message names the code, and the first
        // name is kept.
        Assert.NotEqual(200, Status(twice));
        Assert.Contains("DUP", twice.GetProperty("StatusMessage").GetString());
        Assert.Equal("Satu", (await Find(admin, "api/merkaset", "merk_code", "DUP")).Value.GetProperty("merk_name").GetString());
    }

    [Fact]
    public async Task AssetTypePageNeedsItsCode()
    {
        // Role SIH may open the asset type page, and SHO gets "/".
        Assert.Equal("200", await (await Site.AdminAs("SIH")).Open("tipeaset"));
        Assert.Equal("/", await (await Site.AdminAs("SHO")).Open("tipeaset"));
    }
}
