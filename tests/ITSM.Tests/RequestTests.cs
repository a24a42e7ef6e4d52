/*
 * Drives the request workflow of the running site over HTTP. Submit grants a requester, posts a
 * request with three PDF attachments and returns the admin's view of the stored record, which the
 * main test carries through IT and HR processing, form generation and deletion. The other tests
 * check that a non-PDF upload is refused without storing anything, and that the employee lookup
 * and the request pages depend on the chosen role. Every role other than ADM is granted before
 * signing in, because Site.As asserts that setrole answers 200.
 */
using System.Net;
using System.Text.Json;

namespace ITSM.Tests;

public class RequestTests
{
    /// <summary>
    /// Reads the application's own StatusCode from the JSON body; Site.Json has already asserted
    /// HTTP 200, so refusals show up here as values such as 204.
    /// </summary>
    static int Status(JsonElement e) => e.GetProperty("StatusCode").GetInt32();

    /// <summary>
    /// Shared by Submit and the refusal theory: type_code LPT matches the asset type Submit inserts
    /// first, and req_dept FIN is the key of the request number prefix and the stored document
    /// folder.
    /// </summary>
    public static readonly (string, string)[] Fields =
    {
        ("req_nik", "100004"), ("req_site", "JKT"), ("req_dept", "FIN"), ("type_code", "LPT"),
        ("req_spec", "Laptop untuk laporan keuangan"), ("req_owning", "0"), ("req_remark", "Laptop lama sudah tidak ada")
    };

    /// <summary>Dewi (FIN, JKT) submits a request with its three documents; answers the request as get/byid shows it to the admin.</summary>
    public static async Task<JsonElement> Submit()
    {
        var admin = await Site.As(Site.Admin, "ADM");
        // The answer is not checked, so a type that already exists does not fail the test.
        await admin.Post("api/tipeaset/insert", ("type_code", "LPT"), ("type_name", "laptop kantor"));
        await Site.Grant("100004", "SHO", "JKT", "FIN");
        var requester = await Site.As("100004", "SHO");
        var added = await requester.Upload("api/request/insert", Fields,
            ("file1", "JOBDESC_FIN.pdf", Documents.Pdf("Isi JOBDESC")), ("file2", "SO_FIN.pdf", Documents.Pdf("Isi STRUKTUR")),
            ("file3", "BUDGET_FIN.pdf", Documents.Pdf("Isi ANGGARAN")));
        Assert.Equal(200, Status(added));
        // The generated request number is the key for every later call in the workflow.
        var number = added.GetProperty("Value").GetProperty("req_number").GetString();
        // get/byid answers an array, and the first element is the record.
        return (await admin.Post("api/request/get/byid", ("Id", number))).GetProperty("Value")[0];
    }

    [Fact]
    public async Task SubmitProcessSignPrintAndRemoveARequest()
    {
        var request = await Submit();
        var number = request.GetProperty("req_number").GetString();
        // The number is built from the department and the local year and month; the suffix after
        // them is not checked.
        Assert.StartsWith($"REQ-FIN-{DateTime.Now:yyyyMM}-", number);
        Assert.Equal("Dewi Anggraini", request.GetProperty("req_name").GetString());
        var so = request.GetProperty("req_detail");
        // is_upload_so in req_detail marks the structure document (file2) as stored, and the next
        // GET confirms it is served under the department and request number folder.
        Assert.Equal(1, so.GetProperty("is_upload_so").GetInt32());
        var admin = await Site.As(Site.Admin, "ADM");
        Assert.Equal(HttpStatusCode.OK, (await admin.Http.GetAsync($"Content/Doc/ITSM/FIN/{number}/SO_FIN.pdf")).StatusCode);

        var requester = await Site.As("100004", "SHO");
        // The requester's list holds the request while a head of another department (CCT) does not
        // see it, so the list is filtered by department.
        Assert.Contains((await requester.Post("api/request/get")).GetProperty("Value").EnumerateArray(), r => r.GetProperty("req_number").GetString() == number);
        await Site.Grant("100006", "KHO", "JKT", "CCT");
        var otherHead = await Site.As("100006", "KHO");
        Assert.DoesNotContain((await otherHead.Post("api/request/get")).GetProperty("Value").EnumerateArray(), r => r.GetProperty("req_number").GetString() == number);

        await Site.Grant("100002", "SIH", "JKT", "ITE");
        var it = await Site.As("100002", "SIH");
        // No processed_by field is posted; the record later shows each step's user (100002,
        // 100005), so it is taken from the signed-in session.
        Assert.Equal(200, Status(await it.Post("api/request/update", ("req_number", number), ("req_dept", "FIN"),
            ("it_processed_remark", "Stok tersedia"), ("asset_recommendation", "1"), ("it_encode", Documents.Signature))));
        await Site.Grant("100005", "SHR", "JKT", "HRD");
        var hr = await Site.As("100005", "SHR");
        Assert.Equal(200, Status(await hr.Post("api/request/update", ("req_number", number), ("req_dept", "FIN"),
            ("hr_processed_remark", "Sesuai MPP"), ("mp_status", "1"), ("hr_encode", Documents.Signature))));

        var signed = (await admin.Post("api/request/get/byid", ("Id", number))).GetProperty("Value")[0];
        Assert.Equal("100002", signed.GetProperty("it_processed_by").GetString());
        Assert.Equal("Stok tersedia", signed.GetProperty("it_processed_remark").GetString());
        Assert.Equal("100005", signed.GetProperty("hr_processed_by").GetString());
        // After the HR step the status equals the HR role code.
        Assert.Equal("SHR", signed.GetProperty("req_status").GetString());
        var itSign = signed.GetProperty("it_sign_path").GetString() + signed.GetProperty("it_sign").GetString();
        // The signature path may begin with "~/", so that prefix is trimmed to make the URL
        // relative to Base.
        Assert.Equal(HttpStatusCode.OK, (await admin.Http.GetAsync(itSign.TrimStart('~', '/'))).StatusCode);

        var form = await admin.Post("api/request/generate/form/request", Documents.Form(signed));
        Assert.Equal(200, Status(form));
        // The answer's Value is the location of the generated PDF, whose text Documents.PdfText
        // extracts.
        var text = await Documents.PdfText(admin, form.GetProperty("Value").GetString());
        Assert.Contains(number, text);
        Assert.Contains("Anggraini", text); // the narrow name and type columns wrap these onto two lines
        Assert.Contains("Kantor", text);
        // The attachments appear as structure, job description, budget, which is not the upload
        // order of file1 to file3.
        Assert.True(text.IndexOf("STRUKTUR") < text.IndexOf("JOBDESC") && text.IndexOf("JOBDESC") < text.IndexOf("ANGGARAN"), text);

        Assert.Equal(200, Status(await admin.Post("api/request/delete", ("req_number", number))));
        // A deleted request yields an empty array rather than an error.
        Assert.Empty((await admin.Post("api/request/get/byid", ("Id", number))).GetProperty("Value").EnumerateArray());
    }

    [Theory]
    [InlineData("JOBDESC_FIN.txt")]
    [InlineData("SO_FIN.pdf.aspx")]
    public async Task AFileThatIsNotAPdfIsRefusedAndNothingIsStored(string fileName)
    {
        var admin = await Site.As(Site.Admin, "ADM");
        var before = (await admin.Post("api/request/get")).GetProperty("Value").GetArrayLength();
        // Only file1 is sent, with a one-byte body; refusal goes by the file name, so a name
        // ending in .pdf.aspx is refused like .txt.
        var answer = await admin.Upload("api/request/insert", Fields, ("file1", fileName, new byte[] { 65 }));
        // 204 marks the refusal while the HTTP status is still 200, and the message names the
        // required extension.
        Assert.Equal(204, Status(answer));
        Assert.Contains(".pdf", answer.GetProperty("StatusMessage").GetString());
        // The unchanged count shows that no record was created for the refused upload.
        Assert.Equal(before, (await admin.Post("api/request/get")).GetProperty("Value").GetArrayLength());
    }

    [Fact]
    public async Task RequesterLookupAndRequestPages()
    {
        await Site.Grant("100004", "KHO", "JKT", "FIN");
        var head = await Site.As("100004", "KHO");
        Assert.Equal("Siti Rahma", (await head.Post("api/request/get/emp", ("nik", "100003"))).GetProperty("Value").GetProperty("name").GetString());
        // For this nik the lookup answers a null Value instead of an error.
        Assert.Equal(JsonValueKind.Null, (await head.Post("api/request/get/emp", ("nik", "100005"))).GetProperty("Value").ValueKind);
        Assert.Equal("200", await head.Open("pengajuan"));
        Assert.Equal("200", await head.Open("pengajuan/validasi?reqId=X"));
        // The detail page echoes the reqId it is given, even for a number that does not exist.
        Assert.Contains("REQ-X", await head.Http.GetStringAsync("pengajuan/detail?reqId=REQ-X"));
        // Open returns a redirect target or the status code of a shown page: DIR is sent to "/"
        // from the list but may open approval, which SHO may not.
        Assert.Equal("/", await (await Site.AdminAs("DIR")).Open("pengajuan"));
        Assert.Equal("200", await (await Site.AdminAs("DIR")).Open("pengajuan/approval"));
        Assert.Equal("/", await (await Site.AdminAs("SHO")).Open("pengajuan/approval"));
    }
}
