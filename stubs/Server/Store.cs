// Stand-in of the app's REST server for local runs and tests: the in-memory data, loaded from
// seed.json, plus everything the app posts. Entities are kept as JSON objects in the shapes of
// shared/SERVER.md section 7.
using System.Globalization;
using System.Text.Json.Nodes;

namespace garderen.Server;

public sealed class Session
{
    public string Username { get; init; }
    public string XsrfToken { get; init; }
}

/// <summary>One ECG upload: the raw "waveform" part and the optional "ecgmetadata" part.</summary>
public sealed class EcgUpload
{
    public string MeasurementId { get; init; }
    public string PatientId { get; init; }
    public byte[] Waveform { get; init; }
    public JsonObject Metadata { get; init; }
}

/// <summary>
/// Everything the stand-in serves. Users keep their "password" (never sent out). Measurements keep
/// only the patient's id; answers fill in the current patient. Lock the store before changing it
/// while the server runs.
/// </summary>
public sealed class Store
{
    public const string EcgCategoryId = "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890";
    public const string AbpmCategoryId = "da2d2125-6139-420f-bf94-bd5bcc538aa6";
    public const string EcgBpmTypeId = "d5c42bb4-b1bd-46ab-bea4-479b9b01fcce";

    public List<JsonObject> Users { get; } = new();
    public List<JsonObject> UserGroups { get; } = new();
    public List<JsonObject> States { get; } = new();
    public List<JsonObject> Cities { get; } = new();
    public List<JsonObject> Categories { get; } = new();
    public List<JsonObject> Types { get; } = new();
    public List<JsonObject> Ranges { get; } = new();
    public List<JsonObject> Measurements { get; } = new();
    public List<JsonObject> OutOfRangeMeasurements { get; } = new();
    public List<JsonObject> AbpmUploads { get; } = new();
    public List<EcgUpload> EcgUploads { get; } = new();
    public Dictionary<string, byte[]> MedicalReportFiles { get; } = new();
    /// <summary>JSESSIONID to session; clear it to make the app's session expire.</summary>
    public Dictionary<string, Session> Sessions { get; } = new();
    public int PageSize { get; set; } = 20;
    public int EcgSamplesPerSecond { get; set; } = 500;

    public static Store Load(string path)
    {
        var seed = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        var s = new Store();
        List<JsonObject> L(string key) => (seed[key] as JsonArray ?? new JsonArray())
            .Select(n => n.DeepClone().AsObject()).ToList();
        s.PageSize = (int?)seed["settings"]?["pageSize"] ?? 20;
        s.EcgSamplesPerSecond = (int?)seed["settings"]?["ecgSamplesPerSecond"] ?? 500;
        s.UserGroups.AddRange(L("userGroups"));
        s.States.AddRange(L("states"));
        s.Cities.AddRange(L("cities"));
        s.Categories.AddRange(L("measurementCategories"));
        s.Types.AddRange(L("measurementTypes"));
        foreach (var t in s.Types) t["measurementCategory"] = Ref(s.Categories, t["measurementCategory"]);
        var levels = L("rangeItemLevels");
        foreach (var r in L("ranges"))
        {
            r["measurementType"] = Ref(s.Types, r["measurementType"]);
            r["rangeItems"] ??= new JsonArray();
            foreach (var i in r["rangeItems"].AsArray().OfType<JsonObject>())
                i["rangeItemLevel"] = Ref(levels, i["rangeItemLevel"]);
            s.Ranges.Add(r);
        }
        foreach (var u in L("users")) { s.ResolveUser(u); s.Users.Add(u); }
        foreach (var m in L("measurements"))
        {
            var error = s.ResolveMeasurement(m, null, fresh: false);
            if (error != null) throw new InvalidDataException($"seed measurement {Str(m["id"])}: {error}");
            s.Measurements.Add(m);
        }
        foreach (var f in seed["medicalReportFiles"] as JsonObject ?? new JsonObject())
            s.MedicalReportFiles[f.Key] = Convert.FromBase64String((string)f.Value);
        return s;
    }

    public static string NewId() => Guid.NewGuid().ToString();
    public static string Str(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToString();
    public static string Id(JsonNode n) => Str(n?["id"]);
    public static JsonObject Find(IEnumerable<JsonObject> list, string id) =>
        id == null ? null : list.FirstOrDefault(o => Id(o) == id);

    /// <summary>The listed object whose id the reference names, copied; else the reference itself.</summary>
    public static JsonNode Ref(IEnumerable<JsonObject> list, JsonNode reference) =>
        Find(list, Id(reference))?.DeepClone() ?? reference?.DeepClone();

    /// <summary>Reads an ISO-8601 date (no zone = UTC) or, in the seed, "-Nd" for N days ago.</summary>
    public static DateTimeOffset? ParseDate(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        if (text.StartsWith('-') && text.EndsWith('d') && int.TryParse(text[1..^1], out var days))
            return DateTimeOffset.UtcNow.AddDays(-days);
        return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : null;
    }

    public static string FormatDate(DateTimeOffset d) =>
        d.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    public JsonObject FindUser(string id) => Find(Users, id);
    public JsonObject FindUserByName(string username) =>
        Users.FirstOrDefault(u => string.Equals(Str(u["username"]), username, StringComparison.OrdinalIgnoreCase));
    public static bool IsPatient(JsonObject u) => string.Equals(Str(u?["type"]), "PATIENT", StringComparison.OrdinalIgnoreCase);
    public static IEnumerable<string> GroupIds(JsonObject u) =>
        (u?["userGroups"] as JsonArray ?? new JsonArray()).Select(Id).Where(i => i != null);

    /// <summary>A copy of the user without the password, as the server answers it.</summary>
    public static JsonObject Public(JsonObject user)
    {
        var copy = user.DeepClone().AsObject();
        copy.Remove("password");
        return copy;
    }

    /// <summary>Expands the references of a user: groups, birth state, cities.</summary>
    public void ResolveUser(JsonObject u)
    {
        if (u["userGroups"] is JsonArray groups)
            u["userGroups"] = new JsonArray(groups.Select(g => Ref(UserGroups, g)).ToArray());
        if (u["userDetail"] is JsonObject d)
        {
            d["birthState"] = Ref(States, d["birthState"]);
            foreach (var key in new[] { "birthCity", "city", "domicileCity" }) d[key] = Ref(Cities, d[key]);
        }
    }

    /// <summary>
    /// Checks a measurement and expands its category, value types, group and report doctors; the
    /// patient stays as {id}. A fresh (posted) one gets new ids. Returns an error text or null.
    /// </summary>
    public string ResolveMeasurement(JsonObject m, JsonObject signedIn, bool fresh)
    {
        foreach (var key in new[] { "IsOffline", "HasMedicalReports", "EcgData" }) m.Remove(key);
        if (fresh || Id(m) == null) m["id"] = NewId();
        var patientId = Id(m["patient"]) ?? (IsPatient(signedIn) ? Id(signedIn) : null);
        if (!IsPatient(FindUser(patientId))) return "unknown patient";
        m["patient"] = new JsonObject { ["id"] = patientId };
        var category = Find(Categories, Id(m["measurementCategory"]))
            ?? Categories.FirstOrDefault(c => Str(c["code"]) == Str(m["measurementCategory"]?["code"]));
        if (category == null) return "unknown measurement category";
        m["measurementCategory"] = category.DeepClone();
        if (ParseDate(Str(m["date"])) is not { } date) return "missing or bad date";
        m["date"] = FormatDate(date);
        m["measurementValues"] ??= new JsonArray();
        foreach (var v in m["measurementValues"].AsArray())
        {
            if (v is not JsonObject value) return "bad measurement value";
            var type = Find(Types, Id(value["measurementType"]));
            if (type == null) return "unknown measurement type " + Id(value["measurementType"]);
            if (fresh || Id(value) == null) value["id"] = NewId();
            value["measurementType"] = type.DeepClone();
        }
        if (m["userGroup"] is JsonObject) m["userGroup"] = Ref(UserGroups, m["userGroup"]);
        m["medicalReports"] ??= new JsonArray();
        foreach (var r in m["medicalReports"].AsArray().OfType<JsonObject>())
        {
            r["id"] ??= NewId();
            if (ParseDate(Str(r["date"])) is { } reportDate) r["date"] = FormatDate(reportDate);
            if (FindUser(Id(r["doctor"])) is { } doctor) r["doctor"] = Public(doctor);
        }
        return null;
    }

    /// <summary>A measurement as answered: a copy with the patient filled in.</summary>
    public JsonObject Out(JsonObject m)
    {
        var copy = m.DeepClone().AsObject();
        if (FindUser(Id(m["patient"])) is { } p) copy["patient"] = Public(p);
        return copy;
    }

    public static DateTimeOffset DateOf(JsonObject m) => ParseDate(Str(m["date"])) ?? DateTimeOffset.MinValue;

    /// <summary>
    /// With a group: the measurements taken in that group, plus those its patients took alone.
    /// Without one: every measurement.
    /// </summary>
    public bool InGroup(JsonObject m, string groupId) =>
        groupId == null || Id(m["userGroup"]) == groupId
        || (m["userGroup"] == null && GroupIds(FindUser(Id(m["patient"]))).Contains(groupId));
}
