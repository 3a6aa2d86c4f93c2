using System.Net;
using Newtonsoft.Json.Linq;
using Renbevia.Sdk;
using Renbevia.Sdk.Auth;
using Renbevia.Sdk.Data;
using Renbevia.Sdk.Emails;
using Renbevia.Sdk.Gateway;
using Renbevia.Sdk.Sync;
using Renbevia.Sdk.UserManagement;

namespace TalneRia.Tests.RenbeviaSdk;

[Collection(nameof(StandInServer))]
public class SdkTests(StandInServer server)
{
    private RenbeviaDataInterface Data => server.Get<RenbeviaDataInterface>();
    private static readonly RenbeviaLoginMethod Key = StandInServer.ApiKey;

    /// <summary>
    /// Creates a uniquely named type and seeds it with the given entities. Each entity must be
    /// accepted, so a failed seed fails the test here.
    /// </summary>
    private async Task<string> NewType(params object[] entities)
    {
        var type = "t" + Guid.NewGuid().ToString("N");
        foreach (var entity in entities)
        {
            Assert.True((await Data.CreateEntity<object, JObject>(Key, type, entity)).IsValid);
        }
        return type;
    }

    [Fact]
    public async Task Signs_in_with_an_api_key_and_uses_the_token()
    {
        var login = server.Get<RenbeviaLoginService>();
        var auth = await login.ApiKeyLogin("demo-api-key");
        Assert.True(auth!.Success);
        Assert.Equal("u-1", (await login.GetUserInfo(auth.Token))!.UserId);

        // The impersonation token identifies the impersonated user, not the key's own user (u-1).
        var impersonated = await login.UseImpersonateToken(auth.Token, "u-2", null);
        Assert.Equal(("u-2", true), (impersonated!.UserId, impersonated.Success));
        Assert.Equal("u-2", (await login.GetUserInfo(impersonated.Token))!.UserId);
    }

    [Fact]
    public async Task Sign_in_failures_give_the_failure_body()
    {
        var login = server.Get<RenbeviaLoginService>();
        var failed = await login.ApiKeyLogin("wrong");
        Assert.Equal((false, "Invalid API key"), (failed!.Success, failed.Error));
        Assert.False((await login.GetUserInfo("wrong"))!.Success);
        Assert.False((await login.UseImpersonateToken("wrong", "u-2", null))!.Success);
    }

    [Fact]
    public async Task Each_login_method_header_is_accepted_and_wrong_ones_refused()
    {
        var type = await NewType(new { name = "x" });
        var token = (await server.Get<RenbeviaLoginService>().ApiKeyLogin("demo-api-key"))!.Token;
        // The API key, a bearer token from that key and username/password must all list the type.
        foreach (var method in new RenbeviaLoginMethod[] { Key, new RenbeviaLoginMethod.BearerToken(token), new RenbeviaLoginMethod.UsernamePassword("ada@example.com", "ada-password") })
        {
            Assert.IsType<RenbeviaPageResult<JObject>.SuccessRenbeviaPageResult>(await Data.GetAllEntities<JObject>(method, type));
        }
        foreach (var method in new RenbeviaLoginMethod[] { new RenbeviaLoginMethod.ApiKey("no"), new RenbeviaLoginMethod.BearerToken("no"), new RenbeviaLoginMethod.UsernamePassword("ada@example.com", "no") })
        {
            var refused = Assert.IsType<RenbeviaPageResult<JObject>.ErrorRenbeviaPageResult>(await Data.GetAllEntities<JObject>(method, type));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        }
    }

    [Fact]
    public async Task Queries_entities_with_a_filter_and_pages()
    {
        var type = await NewType(new { name = "a", qty = 1 }, new { name = "b", qty = 5 }, new { name = "c", qty = 9 }, new { name = "d", qty = 2 });
        // qty 5 (b) and 2 (d) pass the And. Only name "a" passes the Or branch. c has qty 9, which
        // is not below 9, so it is excluded. That gives 3 matches.
        var filter = DataFilter.Or(DataFilter.And(DataFilter.GreaterThan("qty", 1), DataFilter.LessThan("qty", 9)), DataFilter.Equals("name", "a"));

        var first = Assert.IsType<RenbeviaPageResult<JObject>.SuccessRenbeviaPageResult>(await Data.GetAllEntities<JObject>(Key, type, filter, pageSize: 2, orderBy: "name"));
        Assert.Equal(new[] { "a", "b" }, first.Entities.Select(e => (string)e["name"]!));
        Assert.Equal(3, first.TotalCount);
        // The second page is resumed from the first page's continuation. It is the last page, so
        // its own continuation is null.
        var second = Assert.IsType<RenbeviaPageResult<JObject>.SuccessRenbeviaPageResult>(await Data.GetAllEntities<JObject>(Key, type, filter, pageSize: 2, continuation: first.Continuation, orderBy: "name"));
        Assert.Equal(new[] { "d" }, second.Entities.Select(e => (string)e["name"]!));
        Assert.Null(second.Continuation);

        // An unknown operator in a raw filter string is a 400, not an empty page.
        var bad = Assert.IsType<RenbeviaPageResult<JObject>.ErrorRenbeviaPageResult>(await Data.GetAllEntities<JObject>(Key, type, "qty FOO 1"));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
    }

    [Fact]
    public async Task Between_and_bitwise_filters_match_and_unevaluable_ones_are_bad_requests()
    {
        var type = await NewType(new { name = "a", weight = 0 }, new { name = "b", weight = 1 }, new { name = "c", weight = 5 },
            new { name = "d", weight = 6 }, new { name = "e", weight = 12 }, new { name = "f", weight = 10 });
        async Task<string[]> Names(string filter) =>
            Assert.IsType<RenbeviaPageResult<JObject>.SuccessRenbeviaPageResult>(await Data.GetAllEntities<JObject>(Key, type, filter, orderBy: "name"))
                .Entities.Select(e => (string)e["name"]!).ToArray();

        // Between is inclusive at both ends. Weights 1 and 10 match, while 0 and 12 do not.
        Assert.Equal(new[] { "b", "c", "d", "f" }, await Names(DataFilter.Between("weight", 1, 10)));
        // Only the odd weights, 1 and 5, have bit 1 set.
        Assert.Equal(new[] { "b", "c" }, await Names(DataFilter.BitwiseAnd("weight", 1)));
        Assert.Equal(new[] { "a", "e" }, await Names(DataFilter.In("weight", new List<int> { 0, 12 })));
        Assert.Equal(new[] { "b", "c", "d", "f" }, await Names(DataFilter.NotIn("weight", new List<int> { 0, 12 })));
        // A filter the server cannot evaluate is answered with 400. That covers now() and an array
        // compared with Equals.
        Assert.Equal(HttpStatusCode.BadRequest, Assert.IsType<RenbeviaPageResult<JObject>.ErrorRenbeviaPageResult>(
            await Data.GetAllEntities<JObject>(Key, type, "weight LT now()")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, Assert.IsType<RenbeviaPageResult<JObject>.ErrorRenbeviaPageResult>(
            await Data.GetAllEntities<JObject>(Key, type, DataFilter.Equals("weight", new[] { 1 }))).StatusCode);
    }

    [Fact]
    public async Task Not_found_and_bad_json_become_error_results()
    {
        var type = await NewType(new { id = "e1", name = "a" });
        // An extra path segment gives 404. A body that does not fit the requested type is an error
        // result that still carries the HTTP 200.
        Assert.Equal(HttpStatusCode.NotFound, Assert.IsType<RenbeviaPageResult<JObject>.ErrorRenbeviaPageResult>(await Data.GetAllEntities<JObject>(Key, type + "/x")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, Assert.IsType<RenbeviaPageResult<int>.ErrorRenbeviaPageResult>(await Data.GetAllEntities<int>(Key, type)).StatusCode);

        var missing = Assert.IsType<RenbeviaEntityResult<JObject>.ErrorRenbeviaEntityResult>(await Data.GetById<JObject>(Key, type, "nope"));
        Assert.Equal($"HTTP status NotFound: No {type} with id nope", missing.ToString());
        // The entity has string values ("e1", "a"), so reading it as Dictionary<string, int>
        // fails.
        Assert.IsType<RenbeviaEntityResult<Dictionary<string, int>>.ErrorRenbeviaEntityResult>(await Data.GetById<Dictionary<string, int>>(Key, type, "e1"));
    }

    [Fact]
    public async Task Join_is_dropped_when_project_is_set()
    {
        var owners = await NewType(new { id = "o-" + Guid.NewGuid(), name = "owner" });
        var ownerId = (string)((RenbeviaPageResult<JObject>.SuccessRenbeviaPageResult)await Data.GetAllEntities<JObject>(Key, owners)).Entities.Single()["id"]!;
        var type = await NewType(new { id = "w1", owner = new { entityId = ownerId }, size = 3 });

        var joined = ((RenbeviaEntityResult<JObject>.SuccessRenbeviaEntityResult)await Data.GetById<JObject>(Key, type, "w1", join: "owner")).Entity;
        Assert.Equal("owner", (string)joined["owner"]!["name"]!);
        // Once project is set, join is ignored. owner stays the bare {entityId} reference, and
        // fields outside the projection, such as size, are dropped.
        var projected = ((RenbeviaEntityResult<JObject>.SuccessRenbeviaEntityResult)await Data.GetById<JObject>(Key, type, "w1", join: "owner", project: "owner")).Entity;
        Assert.Equal(new JObject { ["entityId"] = ownerId }, projected["owner"]);
        Assert.Null(projected["size"]);
        var page = (RenbeviaPageResult<JObject>.SuccessRenbeviaPageResult)await Data.GetAllEntities<JObject>(Key, type, join: "owner", project: "owner");
        Assert.Null(page.Entities.Single()["owner"]!["name"]);
    }

    [Fact]
    public async Task Creates_updates_patches_deletes_and_exports()
    {
        var type = await NewType();
        var created = await Data.CreateEntity<object, JObject>(Key, type, new { id = "x1", name = "a", qty = 1 });
        Assert.Equal("a", (string)created.CreatedDocument!["name"]!);
        var duplicate = await Data.CreateEntity<object, JObject>(Key, type, new { id = "x1" });
        Assert.Equal($"Renbevia error: An entity of type {type} with id x1 already exists", duplicate.Errors!.Single().ToString());

        // Bulk create gives one result per input, in input order. x2 is new, while x1 already
        // exists.
        var bulk = await Data.CreateEntityBulk<object, JObject>(Key, type, [new { id = "x2" }, new { id = "x1" }]);
        Assert.Equal(new[] { true, false }, bulk.Select(r => r.IsValid));

        // Update replaces the whole document, so name is gone. Patch then sets only the given
        // fields.
        Assert.Null((await Data.UpdateEntity<object, JObject>(Key, type, "x1", new { qty = 2 })).CreatedDocument!["name"]);
        Assert.Equal(3, (int)(await Data.PatchEntity<JObject>(Key, type, "x1", new { name = "b", qty = 3 })).CreatedDocument!["qty"]!);
        Assert.False((await Data.PatchEntity<JObject>(Key, type, "none", new { })).IsValid);

        // An xlsx file is a zip archive, hence "PK". One header row plus x1 (qty 3) makes 2 rows.
        // x2 has no qty.
        var xlsx = await Data.GetExcelDocument(Key, type, "qty GEQ 3");
        Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(xlsx, 0, 2));
        using (var workbook = new ClosedXML.Excel.XLWorkbook(new MemoryStream(xlsx)))
        {
            // The name column is found by its header text instead of by a fixed position.
            Assert.Equal("b", workbook.Worksheet(1).Cell(2, workbook.Worksheet(1).Row(1).CellsUsed().First(c => c.GetString() == "name").Address.ColumnNumber).GetString());
            Assert.Equal(2, workbook.Worksheet(1).RowsUsed().Count());
        }

        // Delete returns false when no entity has that id. It returns true for the type whose
        // entity id is Guid.Empty.
        Assert.True(await Data.DeleteEntity(Key, type, Guid.Empty) == false);
        var guidType = await NewType(new { id = Guid.Empty.ToString() });
        Assert.True(await Data.DeleteEntity(Key, guidType, Guid.Empty));
    }

    [Fact]
    public async Task Live_attributes_and_uploads_throw_on_failure()
    {
        var type = await NewType(new { id = "m1" });
        await Data.SubmitLiveAttributes(Key, type, "m1", new { weight = 12.5 });
        Assert.Equal(12.5, (double)((RenbeviaEntityResult<JObject>.SuccessRenbeviaEntityResult)await Data.GetById<JObject>(Key, type, "m1")).Entity["weight"]!);
        // An unknown entity id makes SubmitLiveAttributes throw a plain Exception.
        var ex = await Assert.ThrowsAsync<Exception>(() => Data.SubmitLiveAttributes(Key, type, "none", new { weight = 1 }));
        Assert.StartsWith("sending live attributes failed, response = ", ex.Message);

        // The returned URL serves the bytes to a plain HttpClient with no login. Bytes 65 and 66
        // read back as "AB".
        var uploaded = await Data.UploadFile(Key, type, "a.txt", "text/plain", [65, 66]);
        Assert.Equal("a.txt", uploaded.FileName);
        using var http = new HttpClient();
        Assert.Equal("AB", await http.GetStringAsync(uploaded.FileUrl));
        await Assert.ThrowsAsync<Exception>(() => Data.UploadFile(new RenbeviaLoginMethod.ApiKey("no"), type, "a.txt", "text/plain", [1]));
    }

    [Fact]
    public async Task Renders_templates_and_sends_email()
    {
        var email = server.Get<RenbeviaEmailInterface>();
        Assert.Equal("Hello Ada, your order 7 is ready.", await email.RenderTemplate(Key, "order-ready", new { name = "Ada", order = 7 }));
        // An unknown template gives null instead of throwing.
        Assert.Null(await email.RenderTemplate(Key, "none", new { }));

        Assert.IsType<SendEmailResult.Success>(await email.SendEmail(Key, new EmailMessage("a@example.com") { Subject = "s", Body = new StringEmailBody("b") }));
        // An empty recipient list comes back as an Error result with 400 and code "validation".
        var error = Assert.IsType<SendEmailResult.Error>(await email.SendEmail(Key, new EmailMessage { To = [], Subject = "s" }));
        Assert.Equal((HttpStatusCode.BadRequest, "validation", "At least one recipient is required"), (error.StatusCode, error.Code, error.Message));
    }

    [Fact]
    public async Task Sends_gateway_messages_and_registers_callbacks()
    {
        var gateway = server.Get<TalneRiaInterface>();
        var sent = await gateway.SendMessage(Key, "u-1", new JObject { ["type"] = "ListPrintersCommand" });
        Assert.True(sent.Success);
        // Callbacks hang off the message id returned by SendMessage. An id the server never issued
        // (999999) is refused.
        Assert.True((await gateway.RegisterPetriCallback(Key, sent.MessageId, "net", "place")).CallbackId > 0);
        Assert.True((await gateway.RegisterLiveAttributeCallback(Key, sent.MessageId, "order", "o1", "weight")).Success);
        // Polling before any result arrives returns an error text straight away.
        Assert.Equal($"No result yet for message {sent.MessageId}", (await gateway.PollResult(Key, sent.MessageId)).Error);
        Assert.False((await gateway.RegisterPetriCallback(Key, 999999, "net", "place")).Success);
    }

    [Fact]
    public async Task Polls_changes_lists_users_and_builds_urls()
    {
        var sync = server.Get<RenbeviaQueueSyncInterface>();
        var token = (await server.Get<RenbeviaLoginService>().ApiKeyLogin("demo-api-key"))!.Token;
        // Drains changes queued by earlier tests on the shared server, so the next poll sees only
        // this test's create.
        while ((await sync.Poll(token)) is RenbeviaEntityResult<QueueChangeDto>.SuccessRenbeviaEntityResult { Entity: not null }) { }
        var type = await NewType(new { id = "q1" });
        // No entity here has id Guid.Empty, so this delete queues no change. The poll after the
        // create is therefore empty.
        await Data.DeleteEntity(Key, type, Guid.Empty);
        var change = ((RenbeviaEntityResult<QueueChangeDto>.SuccessRenbeviaEntityResult)await sync.Poll(token)).Entity;
        Assert.Equal(("create", type, "q1"), (change.Action, change.EntityType, (string)change.Fields["id"]!));
        Assert.Null(((RenbeviaEntityResult<QueueChangeDto>.SuccessRenbeviaEntityResult)await sync.Poll(token)).Entity);
        Assert.IsType<RenbeviaEntityResult<QueueChangeDto>.ErrorRenbeviaEntityResult>(await sync.Poll("wrong"));

        // The profile filter narrows the two operators down to u-2. A null filter returns both.
        var users = await server.Get<RenbeviaUserManagementInterface>().GetUsersByRoleAndProfile(Key, "operator", "profiles.operator.site EQ \"south\"");
        Assert.Equal("u-2", users.Single().Id);
        Assert.Equal(2, (await server.Get<RenbeviaUserManagementInterface>().GetUsersByRoleAndProfile(Key, "operator", null)).Count);

        // The detail URL is built from the Sdk:ClientDomain setting.
        Assert.Equal("https://client.example/data/order/detail/42", server.Get<RenbeviaWebUrlGenerator>().GetEntityDetailUrl("order", "42"));
    }
}
