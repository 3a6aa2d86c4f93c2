// Stand-in for the Renbevia server's data API (see README, "Stand-ins"): entities are kept in memory
// per type, filters are evaluated with this project's SpecificationParser and
// SingleJsonSpecificationSource, and every change is queued for /functions/changes.
// The stand-in adds: field BETWEEN [min, max] is min <= field <= max; an integer field matches BAND/BOR/BXOR v when field &/|/^ v is not 0.
using System.Collections.Concurrent;
using ClosedXML.Excel;
using LanguageExt;
using Newtonsoft.Json.Linq;
using Renbevia.Modules.Specification;

namespace RenbeviaServer;

public class DataStore
{
    private readonly ConcurrentDictionary<string, List<JObject>> _entities = new();
    private readonly ConcurrentQueue<JObject> _changes = new();
    private readonly ConcurrentDictionary<string, (string ContentType, byte[] Content)> _files = new();

    public List<JObject> All(string type) => _entities.GetOrAdd(type, _ => []);

    public List<JObject> Snapshot(string type)
    {
        lock (All(type)) return All(type).ToList();
    }

    public JObject? Find(string type, string id)
    {
        lock (All(type)) return All(type).FirstOrDefault(e => (string?)e["id"] == id);
    }

    /// <summary>
    /// Stores a new entity under its "id" (a new GUID when it has none); Left when the id is taken.
    /// </summary>
    public Either<string, JObject> Create(string type, JObject entity)
    {
        if (entity["id"] is null or { Type: JTokenType.Null }) entity["id"] = Guid.NewGuid().ToString();
        var id = (string)entity["id"]!;
        lock (All(type))
        {
            if (All(type).Any(e => (string?)e["id"] == id))
            {
                return $"An entity of type {type} with id {id} already exists";
            }
            All(type).Add(entity);
        }
        Queue("create", type, entity, null);
        return entity;
    }

    /// <summary>
    /// Replaces the entity (patch: merges the given fields into it); null when there is none.
    /// </summary>
    public JObject? Update(string type, string id, JObject fields, bool patch)
    {
        lock (All(type))
        {
            var entity = Find(type, id);
            if (entity is null) return null;
            var old = (JObject)entity.DeepClone();
            if (!patch) entity.RemoveAll();
            entity.Merge(fields);
            entity["id"] = id;
            Queue("update", type, entity, old);
            return entity;
        }
    }

    public bool Delete(string type, string id)
    {
        lock (All(type))
        {
            var entity = Find(type, id);
            if (entity is null || !All(type).Remove(entity)) return false;
            Queue("delete", type, entity, null);
            return true;
        }
    }

    private void Queue(string action, string type, JObject fields, JObject? old) =>
        _changes.Enqueue(JObject.FromObject(new { action, entityType = type, fields = fields.DeepClone(), oldFields = old }));

    public JObject? NextChange() => _changes.TryDequeue(out var change) ? change : null;

    public string StoreFile(string name, string contentType, byte[] content)
    {
        var key = $"{Guid.NewGuid():N}/{name}";
        _files[key] = (contentType, content);
        return key;
    }

    public (string ContentType, byte[] Content)? File(string key) => _files.TryGetValue(key, out var file) ? file : null;

    /// <summary>
    /// The entities that match the filter text (all of them without one), or the parser's or the
    /// matcher's message.
    /// </summary>
    public static Either<string, List<JObject>> Filter(IEnumerable<JObject> entities, string? filter) =>
        string.IsNullOrWhiteSpace(filter)
            ? entities.ToList()
            : new Specification.Parser.SpecificationParser().ParseSpec(filter).Bind(spec =>
            {
                try
                {
                    return Prelude.Right<string, List<JObject>>(entities.Where(e => new SingleJsonSpecificationSource(e).Matches(Evaluate(spec, e))).ToList());
                }
                catch (Exception e)
                {
                    return Prelude.Left<string, List<JObject>>(e.Message);
                }
            });

    /// <summary>
    /// What the matcher has no arm for: BETWEEN [min, max] becomes GEQ min AND LEQ max, and BAND,
    /// BOR and BXOR become true or false for the entity.
    /// </summary>
    private static SpecificationBase Evaluate(SpecificationBase spec, JObject entity) =>
        spec.Map<ComparisonSpecification>(c => c.ComparisonOperator switch
        {
            EComparisonOperators.BETWEEN => new BooleanSpecification(
                ComparisonSpecification.WithObjectValue(c.FieldName, EComparisonOperators.GEQ, c.GetValue()[0]!),
                ComparisonSpecification.WithObjectValue(c.FieldName, EComparisonOperators.LEQ, c.GetValue()[1]!),
                EBooleanOperators.AND),
            EComparisonOperators.BAND or EComparisonOperators.BOR or EComparisonOperators.BXOR =>
                SingleJsonSpecificationSource.Select(entity, c.FieldName) is JValue { Type: JTokenType.Integer } field
                && c.GetValue() is JValue { Type: JTokenType.Integer } value
                && c.ComparisonOperator switch
                {
                    EComparisonOperators.BAND => (long)field & (long)value,
                    EComparisonOperators.BOR => (long)field | (long)value,
                    _ => (long)field ^ (long)value
                } != 0
                    ? new TrueSpecification()
                    : new FalseSpecification(),
            _ => c
        });

    /// <summary>
    /// Each joined field holding a reference ({"entityId": id}) is replaced by the stored entity.
    /// </summary>
    public JObject Join(JObject entity, string? join)
    {
        var joined = (JObject)entity.DeepClone();
        foreach (var field in (join ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (joined[field] is JObject { } reference && (string?)reference["entityId"] is { } id)
            {
                joined[field] = _entities.Keys.Select(type => Find(type, id)).FirstOrDefault(e => e is not null)?.DeepClone() ?? reference;
            }
        }
        return joined;
    }

    /// <summary>
    /// Only the projected fields (comma separated) and the id.
    /// </summary>
    public static JObject Project(JObject entity, string? project) =>
        string.IsNullOrWhiteSpace(project)
            ? entity
            : new JObject(entity.Properties().Where(p => p.Name == "id" || project.Split(',').Select(f => f.Trim()).Contains(p.Name)));

    /// <summary>
    /// Orders by comma-separated fields, each optionally followed by "desc".
    /// </summary>
    public static List<JObject> Order(List<JObject> entities, string? orderBy)
    {
        IOrderedEnumerable<JObject>? ordered = null;
        foreach (var part in (orderBy ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var descending = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
            Func<JObject, JToken?> key = e => SingleJsonSpecificationSource.Select(e, words[0]);
            ordered = ordered is null
                ? descending ? entities.OrderByDescending(key, TokenComparer) : entities.OrderBy(key, TokenComparer)
                : descending ? ordered.ThenByDescending(key, TokenComparer) : ordered.ThenBy(key, TokenComparer);
        }
        return ordered?.ToList() ?? entities;
    }

    private static readonly Comparer<JToken?> TokenComparer = Comparer<JToken?>.Create((a, b) =>
        a is JValue va && b is JValue vb ? va.CompareTo(vb) : (a is null ? 0 : 1) - (b is null ? 0 : 1));
}

public static class DataRoutes
{
    public static void MapDataRoutes(this WebApplication app)
    {
        var data = app.MapGroup("/api/data/v2/{type}").RequireStandInUser();

        data.MapPost("/query", async (string type, HttpRequest request, DataStore store) =>
        {
            var query = (JObject)await request.ReadJson();
            return DataStore.Filter(store.Snapshot(type), (string?)query["filter"]).Match(matches =>
            {
                var ordered = DataStore.Order(matches, (string?)query["orderBy"]);
                var start = int.TryParse((string?)query["continuationToken"], out var offset) ? offset : 0;
                var size = int.TryParse((string?)query["pageSize"], out var pageSize) ? pageSize : ordered.Count;
                var page = ordered.Skip(start).Take(size)
                    .Select(e => DataStore.Project(store.Join(e, (string?)query["join"]), (string?)query["project"]));
                return StandIn.Json(new
                {
                    entities = page,
                    continuation = start + size < ordered.Count ? (start + size).ToString() : null,
                    totalCount = ordered.Count
                });
            }, error => StandIn.Error(400, error));
        });

        data.MapGet("/excel", (string type, string? filter, int? pageSize, DataStore store) =>
        {
            return DataStore.Filter(store.Snapshot(type), filter).Match(matches =>
            {
                using var workbook = new XLWorkbook();
                var sheet = workbook.AddWorksheet(type.Length > 31 ? type[..31] : type);
                var rows = matches.Take(pageSize is > 0 ? pageSize.Value : matches.Count).ToList();
                var columns = rows.SelectMany(e => e.Properties().Select(p => p.Name)).Distinct().ToList();
                for (var c = 0; c < columns.Count; c++)
                {
                    sheet.Cell(1, c + 1).Value = columns[c];
                    for (var r = 0; r < rows.Count; r++)
                    {
                        sheet.Cell(r + 2, c + 1).Value = rows[r][columns[c]] is JValue value ? value.ToString() : rows[r][columns[c]]?.ToString(Newtonsoft.Json.Formatting.None);
                    }
                }
                using var stream = new MemoryStream();
                workbook.SaveAs(stream);
                return Results.File(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", $"{type}.xlsx");
            }, error => StandIn.Error(400, error));
        });

        data.MapPost("/bulk", async (string type, HttpRequest request, DataStore store) =>
            StandIn.Json(((JArray)await request.ReadJson()).Select(item => item is JObject entity
                ? store.Create(type, entity).Match(
                    created => new { createdDocument = (JObject?)created, errors = (object?)null },
                    error => new { createdDocument = (JObject?)null, errors = (object?)new[] { new { fieldName = "id", message = error } } })
                : new { createdDocument = (JObject?)null, errors = (object?)new[] { new { fieldName = "", message = "Not a JSON object" } } })));

        data.MapPost("/upload-file", async (string type, HttpRequest request, DataStore store) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["FormFile"];
            if (file is null)
            {
                return StandIn.Error(400, "No FormFile in the upload");
            }
            using var content = new MemoryStream();
            await file.CopyToAsync(content);
            var fileName = (string?)form["FileName"] ?? file.FileName;
            var key = store.StoreFile(fileName, file.ContentType, content.ToArray());
            return StandIn.Json(new { fileName, fileUrl = $"{request.Scheme}://{request.Host}/files/{key}" });
        });

        data.MapGet("/{id}", (string type, string id, string? join, string? project, DataStore store) =>
            store.Find(type, id) is { } entity
                ? StandIn.Json(DataStore.Project(store.Join(entity, join), project))
                : StandIn.Error(404, $"No {type} with id {id}"));

        data.MapPost("", async (string type, HttpRequest request, DataStore store) =>
            await request.ReadJson() is JObject entity
                ? store.Create(type, entity).Match(created => StandIn.Json(created), error => StandIn.Error(409, error))
                : StandIn.Error(400, "The entity must be a JSON object"));

        data.MapPost("/{id}", async (string type, string id, HttpRequest request, DataStore store) =>
            store.Update(type, id, (JObject)await request.ReadJson(), patch: false) is { } updated
                ? StandIn.Json(updated) : StandIn.Error(404, $"No {type} with id {id}"));

        data.MapPatch("/{id}", async (string type, string id, HttpRequest request, DataStore store) =>
            store.Update(type, id, (JObject)await request.ReadJson(), patch: true) is { } patched
                ? StandIn.Json(patched) : StandIn.Error(404, $"No {type} with id {id}"));

        data.MapDelete("/{id}", (string type, string id, DataStore store) =>
            store.Delete(type, id) ? Results.Ok() : StandIn.Error(404, $"No {type} with id {id}"));

        app.MapPost("/api/infra/submit-live-attributes", async (HttpRequest request, Accounts accounts, DataStore store) =>
        {
            if (accounts.Authenticate(request) is null) return Results.Unauthorized();
            var body = await request.ReadJson();
            return store.Update((string)body["entityTypeName"]!, (string)body["entityId"]!, (JObject)body["data"]!, patch: true) is null
                ? StandIn.Error(404, $"No {body["entityTypeName"]} with id {body["entityId"]}")
                : Results.Ok();
        });

        app.MapGet("/files/{id}/{name}", (string id, string name, DataStore store) =>
            store.File($"{id}/{name}") is { } file ? Results.File(file.Content, file.ContentType, name) : Results.NotFound());

        app.MapGet("/functions/changes", (HttpRequest request, Accounts accounts, DataStore store) =>
            accounts.Authenticate(request) is null ? Results.Unauthorized()
            : store.NextChange() is { } change ? StandIn.Json(change) : Results.NoContent());
    }
}
