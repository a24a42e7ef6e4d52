/*
 * Makes a hand-over letter from a submitted request, has it signed by the IT user and then by the
 * receiving user, and prints it as a PDF. Letter looks the letter up by number in the FIN list and
 * asserts it appears once. The PDF's text is read back to check the number, the names, the
 * department head's title and the date. It also checks that an unknown receiver makes printing
 * fail.
 */
using System.Net;
using System.Text.Json;

namespace ITSM.Tests;

public class HandoutTests
{
    static int Status(JsonElement e) => e.GetProperty("StatusCode").GetInt32();

    static async Task<JsonElement> Letter(Site site, string handout) =>
        Assert.Single((await site.Post("api/ba/serahterima/get", ("site", ""), ("dept", "FIN"))).GetProperty("Value").EnumerateArray(),
            l => l.GetProperty("handout_number").GetString() == handout);

    [Fact]
    public async Task MakeSignTwiceAndPrintAHandoutLetter()
    {
        var request = await RequestTests.Submit();
        var number = request.GetProperty("req_number").GetString();
        await Site.Grant("100002", "SIH", "JKT", "ITE");
        var it = await Site.As("100002", "SIH");
        // The letter points to the request by number and department, and names 100004 as the
        // receiver.
        var made = await it.Post("api/ba/serahterima/insert", ("req_number", number), ("req_dept", "FIN"), ("asset_code", "JKT-LPT-0001"),
            ("asset_spec", "Core i5 8 GB"), ("user_accept_by", "100004"), ("it_process_remark", "Unit baru"));
        Assert.Equal(200, Status(made));
        var handout = made.GetProperty("Value").GetProperty("handout_number").GetString();
        // Letter numbers start with "BAST-" and then the current year and month.
        Assert.StartsWith($"BAST-{DateTime.Now:yyyyMM}-", handout);
        await Letter(it, handout);

        // These three fields identify the letter, and each signing update adds one data-URI image
        // to them.
        var place = new[] { ("handout_number", handout), ("req_number", number), ("req_dept", "FIN") };
        Assert.Equal(200, Status(await it.Post("api/ba/serahterima/update", place.Append(("it_sign_encode", Documents.Signature)).ToArray())));
        await Site.Grant("100004", "SSS", "JKT", "FIN");
        var user = await Site.As("100004", "SSS");
        Assert.Equal(200, Status(await user.Post("api/ba/serahterima/update", place.Append(("user_sign_encode", Documents.Signature)).ToArray())));

        var letter = await Letter(it, handout);
        // Each stored signature is named with the signer's NIK and a fixed suffix, for example
        // 100002 followed by handout_it_sign.png.
        Assert.Equal("100002handout_it_sign.png", letter.GetProperty("it_sign_name").GetString());
        Assert.Equal("100004handout_user_sign.png", letter.GetProperty("user_sign_name").GetString());
        Assert.Equal("Budi Santoso", letter.GetProperty("it_process_name").GetString());
        foreach (var sign in new[] { "it_sign", "user_sign" })
        {
            // The path and name are joined directly, so the path must end with a separator.
            // Trimming '~' and '/' turns the app path into one relative to the client's base
            // address.
            var file = letter.GetProperty(sign + "_path").GetString() + letter.GetProperty(sign + "_name").GetString();
            Assert.Equal(HttpStatusCode.OK, (await it.Http.GetAsync(file.TrimStart('~', '/'))).StatusCode);
        }

        // The letter is posted back as flattened form fields, and Value returns a ~/ path to the
        // generated PDF.
        var pdf = await it.Post("api/ba/serahterima/generate/form", Documents.Form(letter));
        Assert.Equal(200, Status(pdf));
        var text = await Documents.PdfText(it, pdf.GetProperty("Value").GetString());
        using (var printed = UglyToad.PdfPig.PdfDocument.Open(await it.Http.GetByteArrayAsync(pdf.GetProperty("Value").GetString().TrimStart('~', '/'))))
            Assert.Equal(3, printed.GetPage(1).GetImages().Count()); // the logo and both signatures
        var today = DateTime.Today;
        Assert.Contains(handout, text);
        Assert.Contains("Dewi Anggraini", text);
        Assert.Contains("Kepala Departemen Finance", text);
        // The date prints as the day with no leading zero, the Indonesian month name and the year.
        // For example, day 5 of the third month prints "5-Maret-" followed by the year.
        Assert.Contains($"{today.Day}-{new[] { "Januari", "Februari", "Maret", "April", "Mei", "Juni", "Juli", "Agustus", "September", "Oktober", "November", "Desember" }[today.Month - 1]}-{today.Year}", text);

        // Only the receiver is swapped, for a NIK that has no employee, so printing must fail with
        // 500. The message must name the handout number.
        var unknown = Documents.Form(letter).Select(f => f.Item1 == "user_accept_by" ? (f.Item1, "999999") : f).ToArray();
        var refused = await it.Post("api/ba/serahterima/generate/form", unknown);
        Assert.Equal(500, Status(refused));
        Assert.Contains(handout, refused.GetProperty("StatusMessage").GetString());
    }

    [Fact]
    public async Task LetterPagesNeedTheirCodes()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        Assert.Equal("200", await admin.Open("ba/serahterima"));
        Assert.Equal("200", await admin.Open("ba/kerusakan"));
        // Role SHR may not open the hand-over page, so the answer is "/".
        Assert.Equal("/", await (await Site.AdminAs("SHR")).Open("ba/serahterima"));
    }
}
