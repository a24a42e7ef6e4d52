using System.Net;
using System.Text.Json;

namespace ITSM.Tests;

/// <summary>A browser's view of the started site: one cookie jar, form posts, JSON answers.</summary>
public class Site
{
    public static readonly Uri Base = new(Environment.GetEnvironmentVariable("ITSM_URL") ?? "http://127.0.0.1:8080/");
    public const string Admin = "100001";
    public readonly HttpClient Http;

    public Site()
    {
        Http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = Base };
    }

    /// <summary>Signs in with nik as password (every new user's first password) and chooses the role.</summary>
    public static async Task<Site> As(string nik, string role, string password = null)
    {
        var site = new Site();
        var login = await site.Post("api/user/login", ("username", nik), ("password", password ?? nik));
        Assert.Equal(200, login.GetProperty("StatusCode").GetInt32());
        Assert.Equal(200, (await site.Post("api/user/setrole", ("role_id", role))).GetProperty("StatusCode").GetInt32());
        return site;
    }

    public async Task<JsonElement> Post(string path, params (string, string)[] form)
    {
        var answer = await Http.PostAsync(path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
        return await Json(answer);
    }

    /// <summary>A multipart form post: fields, then files as (field name, file name, content).</summary>
    public async Task<JsonElement> Upload(string path, (string, string)[] fields, params (string, string, byte[])[] files)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value ?? ""), name);
        foreach (var (name, file, content) in files) form.Add(new ByteArrayContent(content), name, file);
        return await Json(await Http.PostAsync(path, form));
    }

    /// <summary>The first administrator signed in under another role, which it is granted first.</summary>
    public static async Task<Site> AdminAs(string role)
    {
        await Grant(Admin, role, "JKT", "ITE");
        return await As(Admin, role);
    }

    /// <summary>Gives nik the role as admin would; a grant that exists already is left as it is.</summary>
    public static async Task Grant(string nik, string role, string site, string dept)
    {
        var admin = await As(Admin, "ADM");
        await admin.Post("api/user/insert", ("nik", nik), ("role_id", role), ("site", site), ("dept", dept));
    }

    public static async Task<JsonElement> Json(HttpResponseMessage answer)
    {
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        return JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>Where a GET of the page sends the user: its redirect target, or the status code of a page shown.</summary>
    public async Task<string> Open(string path)
    {
        var answer = await Http.GetAsync(path);
        return answer.Headers.Location?.OriginalString ?? ((int)answer.StatusCode).ToString();
    }
}
