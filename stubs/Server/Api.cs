// Stand-in of the app's REST server for local runs and tests: sign-in, cookies and the endpoints
// of shared/SERVER.md section 6, answered from the Store.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace garderen.Server;

/// <summary>
/// Answers HTTP requests under /live_capture/ from the in-memory Store. HandleAsync splits the
/// path, reads either a form (keeping its "waveform" file) or the body text, and calls Route while
/// holding a lock on the store, so routed handlers run one at a time; JSON, format and
/// invalid-operation exceptions become 400 replies. GET user checks Basic credentials and opens a
/// session with JSESSIONID and XSRF-TOKEN cookies. Every other endpoint needs that session or Basic
/// credentials, and a session's POST or PUT must echo the XSRF token. Each handler returns a Reply,
/// which HandleAsync writes as JSON, as raw bytes or as a bare status.
/// </summary>
internal sealed record Reply(int Status, JsonNode Json = null, byte[] Bytes = null, string ContentType = null);

internal static class Api
{
    const string Base = "live_capture";
    static readonly System.Text.Json.JsonSerializerOptions JsonOptions =
        new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly string[] LeadNames = { "I", "II", "III", "aVR", "aVL", "aVF", "V1", "V2", "V3", "V4", "V5", "V6" };

    public static async Task HandleAsync(HttpContext ctx, Store store)
    {
        // "//" and "\" (sent by the app as "/") give empty segments, which are dropped.
        var seg = (ctx.Request.Path.Value ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        Reply reply;
        if (seg.Length == 0 || seg[0] != Base) reply = Error(404, "not under /" + Base + "/");
        else
        {
            string body = null; IFormCollection form = null; byte[] waveform = null;
            if (ctx.Request.HasFormContentType)
            {
                form = await ctx.Request.ReadFormAsync();
                if (form.Files["waveform"] is { } file)
                {
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    waveform = ms.ToArray();
                }
            }
            else body = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync();
            try
            {
                lock (store) reply = Route(ctx, store, string.Join('/', seg.Skip(1)), body, form, waveform);
            }
            catch (Exception e) when (e is System.Text.Json.JsonException or InvalidOperationException or FormatException)
            {
                reply = Error(400, e.Message);
            }
        }
        ctx.Response.StatusCode = reply.Status;
        if (reply.Json != null)
        {
            ctx.Response.ContentType = "application/json;charset=UTF-8";
            await ctx.Response.WriteAsync(reply.Json.ToJsonString(JsonOptions));
        }
        else if (reply.Bytes != null)
        {
            ctx.Response.ContentType = reply.ContentType;
            await ctx.Response.Body.WriteAsync(reply.Bytes);
        }
    }

    static Reply Ok(JsonNode json) => new(200, json);
    static Reply Error(int status, string message) =>
        new(status, new JsonObject { ["status"] = status, ["message"] = message });

    /// <summary>The user named by a valid Basic header; null without one or when it is wrong.</summary>
    static JsonObject BasicUser(HttpContext ctx, Store s, out bool sent)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        sent = header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase);
        if (!sent) return null;
        string pair;
        try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())); }
        catch (FormatException) { return null; }
        var colon = pair.IndexOf(':');
        var user = colon < 0 ? null : s.FindUserByName(pair[..colon]);
        return user != null && Store.Str(user["password"]) == pair[(colon + 1)..] ? user : null;
    }

    static Session SessionOf(HttpContext ctx, Store s) =>
        ctx.Request.Cookies.TryGetValue("JSESSIONID", out var id) && s.Sessions.TryGetValue(id, out var session) ? session : null;

    static Reply Route(HttpContext ctx, Store s, string path, string body, IFormCollection form, byte[] waveform)
    {
        var method = ctx.Request.Method;
        var query = ctx.Request.Query;
        string Q(string key) => query[key].ToString() is { Length: > 0 } v ? v : null;
        int page = Math.Max(0, int.TryParse(Q("page"), out var p) ? p : 0);
        JsonNode Body() => string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);

        var basicUser = BasicUser(ctx, s, out var basicSent);
        var session = SessionOf(ctx, s);
        if (method == "GET" && path == "user")
        {
            if (basicSent && basicUser == null) return Error(401, "Bad credentials");
            if (basicUser != null)
            {
                // The app reads JSESSIONID only at the very start of the Set-Cookie text, so it goes first.
                var id = RandomNumberGenerator.GetHexString(32);
                session = new Session { Username = Store.Str(basicUser["username"]), XsrfToken = Guid.NewGuid().ToString() };
                s.Sessions[id] = session;
                ctx.Response.Headers.Append("Set-Cookie", $"JSESSIONID={id}; Path=/{Base}; HttpOnly");
                ctx.Response.Headers.Append("Set-Cookie", $"XSRF-TOKEN={session.XsrfToken}; Path=/");
            }
            var principal = basicUser ?? (session != null ? s.FindUserByName(session.Username) : null);
            return principal == null ? Error(401, "Full authentication is required") : Ok(new JsonObject { ["principal"] = Store.Public(principal) });
        }

        // Data endpoints and ping: a known session, or Basic credentials (the ECG upload sends them).
        var user = basicUser ?? (session != null ? s.FindUserByName(session.Username) : null);
        if (user == null) return Error(401, "Full authentication is required");
        if (basicUser == null && (method is "POST" or "PUT") && ctx.Request.Headers["X-XSRF-TOKEN"].ToString() != session.XsrfToken)
            return Error(403, "Invalid CSRF token");

        switch (method, path)
        {
            case ("GET", "ping"): return new Reply(200, JsonValue.Create("pong"));
            case ("GET", "ranges"): return Ok(All(s.Ranges));
            case ("GET", "measurementCategories"): return Ok(All(s.Categories));
            case ("GET", "measurementTypes"): return Ok(All(s.Types));
            case ("POST", "measurements"): return SaveMeasurement(s, Body() as JsonObject, user);
            case ("POST", "outOfRangeMeasurements"):
            {
                if (Body() is not JsonObject o || o["measurementValue"] is not JsonObject) return Error(400, "measurementValue missing");
                o["id"] = Store.NewId();
                s.OutOfRangeMeasurements.Add(o);
                return Ok(o.DeepClone());
            }
            case ("POST", "measurements/save-ecg-waveform-and-data"): return SaveEcg(s, form, waveform, user);
            case ("GET", "measurements/ecg-dongle-metadata"): return EcgData(s, Q("measurementId"));
            case ("POST" or "GET", "measurements/by-categories-and-user"):
            case ("POST" or "GET", "measurements/by-categories"):
            {
                var categoryIds = (Body() as JsonArray)?.Select(Store.Id).ToHashSet();
                var userId = path.EndsWith("-and-user") ? Q("userId") ?? "" : null;
                var patients = userId != null ? null : VisiblePatients(s, user, Q("userGroupId"));
                return Ok(Page(s, Measurements(s, m =>
                    (categoryIds == null || categoryIds.Count == 0 || categoryIds.Contains(Store.Id(m["measurementCategory"])))
                    && (userId == null || Store.Id(m["patient"]) == userId)
                    && (patients == null || patients.Contains(Store.Id(m["patient"]))),
                    Q("from"), Q("to"), Q("userGroupId"), Q("sort")), page));
            }
            case ("GET", "measurements/by-dates"):
                return Ok(Page(s, Measurements(s, m => Store.Id(m["measurementCategory"]) == Q("categoryId") && Store.Id(m["patient"]) == Q("userId"),
                    Q("from"), Q("to"), Q("userGroupId"), Q("sort") ?? "date,asc"), page));
            case ("GET", "measurements/last-measurement"):
            {
                var last = Measurements(s, m => Store.Id(m["measurementCategory"]) == Q("categoryId") && Store.Id(m["patient"]) == Q("patientId"),
                    null, null, Q("groupId"), "date,desc").FirstOrDefault();
                return last == null ? new Reply(204) : Ok(last);
            }
            case ("GET", "patients/inter-groups"):
                return Ok(Page(s, s.Users.Where(u => Store.IsPatient(u)
                        && (Q("taxCode") == null || string.Equals(Store.Str(u["taxCode"]), Q("taxCode"), StringComparison.OrdinalIgnoreCase))
                        && Starts(u["firstName"], Q("firstName")) && Starts(u["lastName"], Q("lastName")))
                    .OrderBy(u => Store.Str(u["lastName"])).ThenBy(u => Store.Str(u["firstName"])).Select(Store.Public), page));
            case ("PUT", "patients"): return PutPatient(s, Body() as JsonObject);
            case ("POST", "patients"): return PostPatient(s, Body() as JsonObject);
            case ("GET", "systemUsers/available-username"):
            {
                var name = AvailableUsername(s, Q("firstName"), Q("lastName"), Q("year"));
                return name == null ? new Reply(204) : Ok(JsonValue.Create(name));
            }
            case ("GET", "states"): return Ok(new JsonArray(s.States.Select(x => x.DeepClone()).ToArray()));
            case ("GET", "cities/by-name-starts-with"):
                return Ok(new JsonArray(s.Cities.Where(c => Starts(c["name"], Q("name"))).Select(c => c.DeepClone()).ToArray()));
            case ("POST", "abpmholtermeasurements/upload"): return SaveAbpm(s, Body() as JsonObject);
            case ("GET", "holtermedicalreports/download"):
                return Q("medicalReportId") is { } rid && s.MedicalReportFiles.TryGetValue(rid, out var pdf)
                    ? new Reply(200, Bytes: pdf, ContentType: "application/pdf") : Error(404, "no such medical report");
        }
        if (method == "GET" && path.StartsWith("measurements/") && path.Count(c => c == '/') == 1)
            return Store.Find(s.Measurements, path[13..]) is { } m ? Ok(s.Out(m)) : Error(404, "no such measurement");
        if (method == "GET" && path.StartsWith("patients/") && path.Count(c => c == '/') == 1)
            return s.FindUser(path[9..]) is { } u && Store.IsPatient(u) ? Ok(Store.Public(u)) : Error(404, "no such patient");
        return Error(404, $"no endpoint {method} {path}");
    }

    static bool Starts(JsonNode value, string prefix) =>
        prefix == null || (Store.Str(value) ?? "").StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

    /// <summary>Everything in one page (ranges, categories, types).</summary>
    static JsonObject All(List<JsonObject> list) => PageOf(list.Select(o => (JsonNode)o.DeepClone()).ToList(), 0, Math.Max(1, list.Count));

    static JsonObject Page(Store s, IEnumerable<JsonNode> items, int page) => PageOf(items.ToList(), page, s.PageSize);

    /// <summary>A Spring Data page; an empty result is one last page.</summary>
    static JsonObject PageOf(List<JsonNode> all, int page, int size)
    {
        var pages = (all.Count + size - 1) / size;
        var content = new JsonArray(all.Skip(page * size).Take(size).ToArray());
        return new JsonObject
        {
            ["content"] = content, ["last"] = page >= pages - 1, ["first"] = page == 0,
            ["totalPages"] = pages, ["totalElements"] = all.Count, ["size"] = size, ["number"] = page,
            ["numberOfElements"] = content.Count, ["empty"] = content.Count == 0,
        };
    }

    /// <summary>Matching measurements between from and to (inclusive), in the group, sorted by date.</summary>
    static IEnumerable<JsonNode> Measurements(Store s, Func<JsonObject, bool> match, string from, string to, string groupId, string sort)
    {
        var f = Store.ParseDate(from); var t = Store.ParseDate(to);
        var found = s.Measurements.Where(m => match(m) && s.InGroup(m, groupId)
            && (f == null || Store.DateOf(m) >= f) && (t == null || Store.DateOf(m) <= t));
        found = sort != null && sort.EndsWith(",asc", StringComparison.OrdinalIgnoreCase)
            ? found.OrderBy(Store.DateOf) : found.OrderByDescending(Store.DateOf);
        return found.Select(s.Out).ToList();
    }

    /// <summary>Patients of the group, or of all the doctor's groups; a patient sees only themself.</summary>
    static HashSet<string> VisiblePatients(Store s, JsonObject user, string groupId)
    {
        if (Store.IsPatient(user)) return new HashSet<string> { Store.Id(user) };
        var groups = groupId != null ? new[] { groupId } : Store.GroupIds(user).ToArray();
        return s.Users.Where(u => Store.IsPatient(u) && Store.GroupIds(u).Any(groups.Contains)).Select(Store.Id).ToHashSet();
    }

    static Reply SaveMeasurement(Store s, JsonObject m, JsonObject user)
    {
        if (m == null) return Error(400, "measurement missing");
        if (s.ResolveMeasurement(m, user, fresh: true) is { } error) return Error(400, error);
        // A queued measurement sent again (same patient, category and date) is "already saved".
        if (s.Measurements.Any(o => Store.Id(o["patient"]) == Store.Id(m["patient"]) && Store.Str(o["date"]) == Store.Str(m["date"])
                && Store.Id(o["measurementCategory"]) == Store.Id(m["measurementCategory"])))
            return Error(406, "measurement already saved");
        s.Measurements.Add(m);
        return Ok(s.Out(m));
    }

    /// <summary>
    /// The ECG upload. Patient, date and pulse come from "ecgmetadata" when sent (patientId,
    /// recordingDateTime, pulse, measurement); otherwise the signed-in patient, now and 0.
    /// </summary>
    static Reply SaveEcg(Store s, IFormCollection form, byte[] waveform, JsonObject user)
    {
        if (waveform == null) return Error(400, "part \"waveform\" missing");
        var meta = form["ecgmetadata"].ToString() is { Length: > 0 } json ? JsonNode.Parse(json) as JsonObject : null;
        var m = meta?["measurement"]?.DeepClone() as JsonObject ?? new JsonObject();
        var patientId = Store.Str(meta?["patientId"]) ?? Store.Id(m["patient"]) ?? (Store.IsPatient(user) ? Store.Id(user) : null);
        m["patient"] = new JsonObject { ["id"] = patientId };
        m["measurementCategory"] = new JsonObject { ["id"] = Store.EcgCategoryId };
        if (m["measurementValues"] is not JsonArray { Count: > 0 })
            m["measurementValues"] = new JsonArray(new JsonObject
            {
                ["value"] = meta?["pulse"]?.DeepClone() ?? 0,
                ["measurementType"] = new JsonObject { ["id"] = Store.EcgBpmTypeId },
            });
        if (Store.ParseDate(Store.Str(m["date"])) is not { Year: > 1 })
            m["date"] = Store.Str(meta?["recordingDateTime"]) ?? Store.FormatDate(DateTimeOffset.UtcNow);
        if (s.ResolveMeasurement(m, user, fresh: true) is { } error) return Error(400, error);
        if (s.EcgUploads.Any(e => e.PatientId == patientId && e.Waveform.AsSpan().SequenceEqual(waveform)))
            return Error(406, "ECG already saved");
        s.Measurements.Add(m);
        s.EcgUploads.Add(new EcgUpload { MeasurementId = Store.Id(m), PatientId = patientId, Waveform = waveform, Metadata = meta });
        return Ok(s.Out(m));
    }

    /// <summary>
    /// The recording of an uploaded ECG. The app's waveform layout is not in its code (GAPS G1); this
    /// reads little-endian doubles (mV), lead after lead, numberOfSignals from the metadata (else 1).
    /// </summary>
    static Reply EcgData(Store s, string measurementId)
    {
        var upload = s.EcgUploads.FirstOrDefault(e => e.MeasurementId == measurementId);
        if (upload == null) return Error(404, "no ECG for this measurement");
        var signals = Math.Clamp((int?)upload.Metadata?["numberOfSignals"] ?? 1, 1, LeadNames.Length);
        var rate = (int?)upload.Metadata?["samplesPerSecond"] ?? 0;
        if (rate <= 0) rate = s.EcgSamplesPerSecond;
        var samples = upload.Waveform.Length / 8 / signals;
        var waves = new JsonArray();
        for (var lead = 0; lead < signals; lead++)
            waves.Add(new JsonArray(Enumerable.Range(0, samples)
                .Select(i => BitConverter.ToDouble(upload.Waveform, (lead * samples + i) * 8))
                .Select(v => (JsonNode)(double.IsFinite(v) ? v : 0)).ToArray()));
        var m = Store.Find(s.Measurements, measurementId);
        return Ok(new JsonObject
        {
            ["id"] = measurementId, ["numberOfSignals"] = signals, ["samplesPerSecond"] = rate, ["numberOfSamples"] = samples,
            ["recordingDateTime"] = Store.Str(upload.Metadata?["recordingDateTime"]) ?? Store.Str(m?["date"]),
            ["measurement"] = m == null ? null : s.Out(m), ["waves"] = waves,
            ["leadNames"] = new JsonArray(LeadNames.Take(signals).Select(n => (JsonNode)n).ToArray()),
        });
    }

    /// <summary>Stores the ABPM recording and adds an ABPM measurement (no values) for the patient.</summary>
    static Reply SaveAbpm(Store s, JsonObject md)
    {
        if (md == null) return Error(400, "metadata missing");
        var m = new JsonObject
        {
            ["date"] = Store.Str(md["recordingDateTime"]), ["patient"] = new JsonObject { ["id"] = Store.Str(md["patientId"]) },
            ["measurementCategory"] = new JsonObject { ["id"] = Store.AbpmCategoryId },
            ["measurementValues"] = new JsonArray(), ["userGroup"] = md["measurement"]?["userGroup"]?.DeepClone(),
        };
        if (s.ResolveMeasurement(m, null, fresh: true) is { } error) return Error(400, error);
        s.Measurements.Add(m);
        md["id"] = Store.NewId();
        md["measurement"] = s.Out(m);
        s.AbpmUploads.Add(md);
        return Ok(md.DeepClone());
    }

    static Reply PutPatient(Store s, JsonObject body)
    {
        var old = s.FindUser(Store.Id(body));
        if (old == null || !Store.IsPatient(old)) return Error(404, "no such patient");
        var u = body.DeepClone().AsObject();
        foreach (var key in new[] { "password", "type", "roles", "username" })
            if (old[key] != null && (key == "password" || key == "type" || u[key] == null)) u[key] = old[key].DeepClone();
        s.ResolveUser(u);
        s.Users[s.Users.IndexOf(old)] = u;
        return Ok(Store.Public(u));
    }

    static Reply PostPatient(Store s, JsonObject body)
    {
        if (body == null) return Error(400, "patient missing");
        var u = body.DeepClone().AsObject();
        u["id"] = Store.NewId();
        u["type"] = "PATIENT";
        u["username"] ??= AvailableUsername(s, Store.Str(u["firstName"]), Store.Str(u["lastName"]), null) ?? Store.Id(u);
        if (s.FindUserByName(Store.Str(u["username"])) != null) return Error(409, "username already taken");
        u.Remove("password");
        s.ResolveUser(u);
        s.Users.Add(u);
        return Ok(Store.Public(u));
    }

    /// <summary>"first.last", then with the year, then with a number; null without both names.</summary>
    static string AvailableUsername(Store s, string first, string last, string year)
    {
        static string Clean(string t) => new((t ?? "").Normalize(NormalizationForm.FormD).ToLowerInvariant().Where(char.IsAsciiLetterOrDigit).ToArray());
        var name = $"{Clean(first)}.{Clean(last)}";
        if (name.StartsWith('.') || name.EndsWith('.')) return null;
        foreach (var candidate in new[] { name, name + year }.Concat(Enumerable.Range(2, 1000).Select(n => $"{name}{year}.{n}")))
            if (s.FindUserByName(candidate) == null) return candidate;
        return null;
    }
}
