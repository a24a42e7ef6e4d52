using System.Text.Json;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace ITSM.Tests;

/// <summary>The files and form fields the request and hand-over jobs need.</summary>
public static class Documents
{
    public const string Signature = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

    /// <summary>A one-page PDF holding the text.</summary>
    public static byte[] Pdf(string text)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
        return builder.Build();
    }

    /// <summary>The words of every page of the PDF the site made at that ~/ path.</summary>
    public static async Task<string> PdfText(Site site, string virtualPath)
    {
        var bytes = await site.Http.GetByteArrayAsync(virtualPath.TrimStart('~', '/'));
        using var pdf = PdfDocument.Open(bytes);
        return string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }

    /// <summary>A request as get/byid answers it, turned back into the form fields a page posts: its own fields, then its detail's both as req_detail.x and as x.</summary>
    public static (string, string)[] Form(JsonElement request)
    {
        var fields = new List<(string, string)>();
        void Add(string prefix, JsonElement obj)
        {
            foreach (var p in obj.EnumerateObject())
            {
                if (p.Value.ValueKind == JsonValueKind.Object) { Add(p.Name + ".", p.Value); Add("", p.Value); }
                else if (p.Value.ValueKind != JsonValueKind.Null) fields.Add((prefix + p.Name, Value(p.Value)));
            }
        }
        Add("", request);
        return fields.ToArray();
    }

    static string Value(JsonElement v)
    {
        var s = v.ToString();
        return s.StartsWith("/Date(") ? DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(s[6..^2])).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") : s;
    }
}
