using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using Renbevia.Shared;
using Renbevia.Shared.Parsers;
using Renbevia.Shared.Profiling;
using Renbevia.Shared.Services;
using Renbevia.Shared.Services.Implementations;

namespace TalneRia.Tests.RenbeviaShared;

public class UtilityTests
{
    [Fact]
    public void Client_urls()
    {
        var urls = new ClientUrlGenerator();
        // The host always gets https. Tokens are percent-encoded, so "a+b" becomes "a%2Bb".
        Assert.Equal("https://app.example/api/user-access/activate?redirectUrl=https://app.example/#/activate-account/a%2Bb", urls.GetActivateUrl("app.example", "a+b"));
        Assert.Equal("https://app.example/api/user-access/activate?redirectUrl=https://app.example/#/activate-sso-account/t", urls.GetSsoActivateUrl("app.example", "t"));
        Assert.Equal("https://app.example/#/link-sso-account/t", urls.GetSsoLinkUrl("app.example", "t"));
        Assert.Equal("https://app.example/#/recover-password/t%3D", urls.GetRecoverPasswordUrl("app.example", "t="));
        Assert.Equal("https://app.example/#/reset-totp/7/a%40b.c/t", urls.GetReset2FAUrl("app.example", "7", "a@b.c", "t"));
        // An http base with a trailing slash still gives https and a single slash. Query values
        // encode spaces as "+".
        Assert.Equal("https://app.example/#/sso/failed?error=e+1&error_description=d&provider=p&provider_id=4",
            urls.GetSsoErrorResultUrl("http://app.example/", new GetSsoErrorResultUrlConfig("e 1", "d", "p", 4)));
        Assert.Equal("https://app.example/#/login", urls.GetLoginUrl("https://app.example/"));
        var id = Guid.NewGuid();
        // The type segment encodes a space as "+", while the file name encodes it as "%20".
        Assert.Equal($"https://app.example/api/data/v2/my+type/attachment/{id}/a%20b.pdf", urls.GetDownloadAttachmentUrl("app.example", "my type", id, "a b.pdf"));
        Assert.Equal("https://app.example/api/temporary-files/", urls.GetTemporaryFileUploadUrl("app.example"));
        Assert.Equal("https://app.example/api/temporary-files/a+b", urls.GetTemporaryFileDownloadUrl("app.example", "a b"));
    }

    [Fact]
    public void ModelState_ToJson_lists_invalid_keys_camel_cased()
    {
        var state = new ModelStateDictionary();
        // Returns null when there are no errors. Only invalid keys are listed, camel-cased, with
        // their messages in the order added.
        Assert.Null(state.ToJson());
        state.AddModelError("Name", "required");
        state.AddModelError("Name", "too short");
        state.SetModelValue("Age", "5", "5");
        state.MarkFieldValid("Age");
        Assert.Equal("{\"name\":[\"required\",\"too short\"]}", JsonConvert.SerializeObject(state.ToJson()));
    }

    private class Recording : ProfilingHelper
    {
        public readonly List<string> Traces = [];
        /// <summary>
        /// Receives the full section path joined with " / ".
        /// </summary>
        protected override void Trace(string description, int timeMs) => Traces.Add(description);
    }

    [Fact]
    public void Profiling_nests_sections_and_averages_timings()
    {
        var profiler = new Recording();
        profiler.Start("Import");
        profiler.Start("Parse");
        // Restart closes the current section and opens a sibling under the same parent. Each Stop
        // traces the innermost open section, so the outer section is traced last.
        profiler.Restart("Store");
        profiler.Stop();
        profiler.Stop();
        profiler.Stop();
        // Accepts a null helper without throwing.
        ProfilingHelperExtensions.Start(null!, "ignored");
        Assert.Equal(new[] { "Import / Parse", "Import / Store", "Import" }, profiler.Traces);

        var holder = new LoggingProfilingHelper.Holder();
        var logging = new LoggingProfilingHelper(holder);
        logging.Start("A");
        logging.Stop();
        logging.Start("A");
        logging.Stop();
        new DummyProfilingHelper().Start("B");
        var timing = holder.Data["A"];
        Assert.Equal(2, timing.Count);
        Assert.Equal(timing.TotalDuration / 2, timing.AverageDuration);

        // 90 ms over 3 calls averages 30. 400 ms of interval over the 2 gaps between 3 calls
        // averages 200.
        var spaced = new LoggingProfilingHelper.Timing { Count = 3, TotalDuration = 90, TotalExecutionInterval = TimeSpan.FromMilliseconds(400) };
        Assert.Equal((30, 200), (spaced.AverageDuration, spaced.AverageExecutionInterval));
        // A single call has no gap between calls, so the interval average is 0 rather than a
        // division by zero.
        Assert.Equal(0, (spaced with { Count = 1, TotalExecutionInterval = TimeSpan.Zero }).AverageExecutionInterval);

        var log = ProfiledLog.LogStart(false, "op", logThreadPool: true);
        log.LogEnd();
    }

    [Fact]
    public void Paging_and_page_sizes()
    {
        // Any negative size parses to Optimal, while zero gives Exact(0).
        Assert.Equal(Paging.Optimal("c"), Paging.Parse(-1, "c"));
        Assert.Equal(Paging.Exact(0, null), Paging.Parse(0, null));
        // RequestSize takes the count already obtained. Exact(50) asks for 20 more after 30 and
        // for 0 once 80 have arrived.
        Assert.Equal((20, 0), (Paging.Exact(50, null).RequestSize(30), Paging.Exact(50, null).RequestSize(80)));
        // Max asks for its full size only on the first request and for nothing once any item has
        // arrived.
        Assert.Equal((10, 0), (Paging.Max(10, null).RequestSize(0), Paging.Max(10, null).RequestSize(1)));
        // -1 means no limit. Full never carries a continuation token.
        Assert.Equal((-1, null), (Paging.Full.RequestSize(1000), Paging.Full.ContinuationToken));
        // Optimal asks without limit (-1) first, then stops once anything has been returned.
        Assert.Equal((-1, 0), (Paging.Optimal(null).RequestSize(0), Paging.Optimal(null).RequestSize(5)));
    }

    [Fact]
    public void Query_results_data_helpers_content_types_and_attribute_names()
    {
        var result = new QueryResult<object>("next", new object[] { 1, "two", 3 });
        // OfType drops items of other types. Map and Filter keep the continuation token.
        var doubled = result.OfType<int>().Map(x => x * 2);
        Assert.Equal("next", doubled.Continuation);
        Assert.Equal(new[] { 2, 6 }, doubled.Entities);
        Assert.Equal(new object[] { "two" }, result.Filter(x => x is string).Entities);

        Assert.Equal("[1; 2]", new[] { 1, 2 }.JoinToString("; ", "[", "]"));
        Assert.Equal("<>", Array.Empty<int>().JoinToString(prefix: "<", suffix: ">"));
        Assert.Equal("a, b", new[] { "x", "y" }.JoinToString(selector: s => s == "x" ? "a" : "b"));
        var set = new HashSet<int> { 1 };
        set.AddRange([1, 2]);
        Assert.Equal(new[] { 1, 2 }, set.Order());
        Assert.Equal(new[] { "a", "c" }, new[] { "a", "b", "c" }.SelectNotNull(s => s == "b" ? null : s));
        Assert.Equal(new[] { 1, 2, 3 }, DataHelper.Concat(new[] { 1 }, new[] { 2, 3 }));

        Assert.Equal("application/pdf", ContentTypes.MimeTypeByExtension[ContentTypes.Pdf.Extension]);
        Assert.Equal("image/jpeg", ContentTypes.MimeTypeByExtension[".jpeg"]);
        // Extension lookup is case-sensitive.
        Assert.False(ContentTypes.MimeTypeByExtension.ContainsKey(".PDF"));

        Assert.True(AttributeNameParser.IsValidAttributeName("a1_b"));
        // A name may not start with a digit or contain a space. Digits and underscores are allowed
        // after the first character.
        Assert.False(AttributeNameParser.IsValidAttributeName("1a"));
        Assert.False(AttributeNameParser.IsValidAttributeName("a b"));
    }
}
