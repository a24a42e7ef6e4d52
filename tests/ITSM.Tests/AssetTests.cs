/*
 * Exercises assets through the API: adding one with two photo uploads, changing it, listing and
 * deleting it, and the asset status, population and dashboard counts. Fields builds a complete
 * asset form with the given status and appends any extra fields. Count reads the total of one
 * named bucket from a graph answer, and Single makes it fail unless that bucket appears exactly
 * once. The data is shared and live, so the count tests compare totals before and after their own
 * inserts rather than fixed numbers.
 */
using System.Net;
using System.Text.Json;

namespace ITSM.Tests;

public class AssetTests
{
    static int Status(JsonElement e) => e.GetProperty("StatusCode").GetInt32();

    static (string, string)[] Fields(string status, params (string, string)[] more) => new[]
    {
        ("asset_name", "Laptop Kantor"), ("asset_status", status), ("used_by", "100002"), ("asset_category", "Hardware"),
        ("type_code", "NTB"), ("asset_site", "JKT"), ("asset_location", "Lantai 3"), ("asset_model", "T14"),
        ("asset_merk", "Lenovo"), ("asset_sn", "SN-001"), ("asset_price", "15000000")
    }.Concat(more).ToArray();

    static int Count(JsonElement graph, string status) =>
        graph.GetProperty("Value").EnumerateArray().Single(c => c.GetProperty("name").GetString() == status).GetProperty("total").GetInt32();

    [Fact]
    public async Task AddChangeListAndRemoveAnAssetWithItsPhotos()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        var added = await admin.Upload("api/aset/insert", Fields("Digunakan"),
            ("photo1", "laptop_Unit.jpg", new byte[] { 1, 2, 3 }), ("photo2", "laptop_SN.jpg", new byte[] { 4, 5 }));
        Assert.Equal(200, Status(added));
        var value = added.GetProperty("Value");
        var num = value.GetProperty("asset_num").GetString();
        // The asset number is built from the posted site and type, then the current year and
        // month. For JKT and NTB it starts "JKT-NTB-" followed by that year and month.
        Assert.StartsWith($"JKT-NTB-{DateTime.Now:yyyyMM}-", num);
        var unit = value.GetProperty("asset_photo_path").GetString() + "/laptop_Unit.jpg";
        var sn = value.GetProperty("sn_path").GetString() + "/laptop_SN.jpg";
        // The leading '/' is trimmed because a relative URI starting with '/' would replace the
        // path of the HttpClient's base address. The photos must come back byte for byte.
        Assert.Equal(new byte[] { 1, 2, 3 }, await admin.Http.GetByteArrayAsync(unit.TrimStart('/')));
        Assert.Equal(new byte[] { 4, 5 }, await admin.Http.GetByteArrayAsync(sn.TrimStart('/')));

        var second = await admin.Upload("api/aset/insert", Fields("Tersedia"));
        // Identical fields still get a different number, so the trailing part of the number
        // changes per insert.
        Assert.NotEqual(num, second.GetProperty("Value").GetProperty("asset_num").GetString());

        // With flag "num", id carries the asset number instead of a row id.
        var found = (await admin.Post("api/aset/get", ("flag", "num"), ("id", num))).GetProperty("Value");
        Assert.Equal("Lenovo", Assert.Single(found.EnumerateArray()).GetProperty("asset_merk").GetString());

        // This update posts no files, yet the stored photo name stays laptop_Unit.jpg afterwards.
        Assert.Equal(200, Status(await admin.Upload("api/aset/update", Fields("Perbaikan", ("asset_num", num)))));
        var changed = (await admin.Post("api/aset/get", ("flag", "num"), ("id", num))).GetProperty("Value")[0];
        Assert.Equal("Perbaikan", changed.GetProperty("asset_status").GetString());
        Assert.Equal("laptop_Unit.jpg", changed.GetProperty("asset_photo").GetString());

        var used = (await admin.Post("api/aset/get/byuser", ("nik", "100002"))).GetProperty("Value");
        // The by-user list joins the employee name of used_by.
        Assert.Contains(used.EnumerateArray(), a => a.GetProperty("asset_num").GetString() == num && a.GetProperty("used_by_name").GetString() == "Budi Santoso");
        Assert.Equal("Budi Santoso", (await admin.Post("api/aset/get/emp", ("nik", "100002"))).GetProperty("Value").GetProperty("name").GetString());

        // Delete needs the site, the creation day and both photo names as well as the number.
        // Afterwards the row is gone and both files answer 404.
        Assert.Equal(200, Status(await admin.Post("api/aset/delete", ("asset_num", num), ("asset_site", "JKT"),
            ("created_at", DateTime.Now.ToString("yyyy-MM-dd")), ("asset_photo", "laptop_Unit.jpg"), ("sn_photo", "laptop_SN.jpg"))));
        Assert.Empty((await admin.Post("api/aset/get", ("flag", "num"), ("id", num))).GetProperty("Value").EnumerateArray());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.Http.GetAsync(unit.TrimStart('/'))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.Http.GetAsync(sn.TrimStart('/'))).StatusCode);
    }

    [Fact]
    public async Task GraphsCountTheSiteAssetsByStatusAndEverySite()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        var now = DateTime.Now;
        var form = new[] { ("site", "SMD"), ("year", now.Year.ToString()), ("month", now.Month.ToString()) };
        var before = await admin.Post("api/aset/get/graph/status", form);
        var population = await admin.Post("api/home/get/graph/allpopulation");
        // Both inserts rewrite only asset_site to SMD, adding two assets in Rusak status there.
        await admin.Upload("api/aset/insert", Fields("Rusak").Select(f => f.Item1 == "asset_site" ? (f.Item1, "SMD") : f).ToArray());
        await admin.Upload("api/aset/insert", Fields("Rusak").Select(f => f.Item1 == "asset_site" ? (f.Item1, "SMD") : f).ToArray());

        var after = await admin.Post("api/aset/get/graph/status", form);
        // Rusak must rise by exactly two while Tersedia stays the same, so the inserts are counted
        // under their own status only.
        Assert.Equal(Count(before, "Rusak") + 2, Count(after, "Rusak"));
        Assert.Equal(Count(before, "Tersedia"), Count(after, "Tersedia"));
        // The home graph must report the same Rusak total as the asset graph for the same form.
        Assert.Equal(Count(after, "Rusak"), Count(await admin.Post("api/home/get/graph/status", form), "Rusak"));
        var lastYear = await admin.Post("api/home/get/graph/status", ("site", "SMD"), ("year", (now.Year - 1).ToString()), ("month", now.Month.ToString()));
        // The year filter holds: this expects no Rusak assets at SMD in the same month of the
        // previous year.
        Assert.Equal(0, Count(lastYear, "Rusak"));
        // The all-population graph names one bucket per site, and SMD's bucket must grow by two.
        Assert.Equal(Count(population, "SMD") + 2, Count(await admin.Post("api/home/get/graph/allpopulation"), "SMD"));
    }

    [Fact]
    public async Task DashboardFiguresCountASubmittedRequest()
    {
        await Site.Grant("100004", "SHO", "JKT", "FIN");
        var requester = await Site.As("100004", "SHO");
        var period = new[] { ("site", ""), ("year", ""), ("month", "") };
        var tiles = await requester.Post("api/home/getthumbnail");
        var total = await requester.Post("api/home/get/graph/totalreq", period);
        // Where with Sum gives 0 when no "laptop kantor" bucket exists, instead of throwing as
        // Count would.
        int Laptops(JsonElement e) => e.GetProperty("Value").EnumerateArray().Where(c => c.GetProperty("name").GetString() == "laptop kantor").Sum(c => c.GetProperty("total").GetInt32());

        await RequestTests.Submit();
        Assert.Equal(Count(tiles, "Pengajuan") + 1, Count(await requester.Post("api/home/getthumbnail"), "Pengajuan"));
        Assert.Equal(Laptops(total) + 1, Laptops(await requester.Post("api/home/get/graph/totalreq", period)));
        // A filter on BPN must not count the request, which is expected to be made under JKT.
        Assert.Equal(0, Laptops(await requester.Post("api/home/get/graph/totalreq", ("site", "BPN"), ("year", ""), ("month", ""))));
    }
}
