// Stands in for the Guardian REST API (the real server can't be had here): an in-memory ASP.NET Core
// minimal API serving the routes that Guardian.PCL's business classes call, the calling-code, YouTube Data
// and OAuth token routes that BaseBusiness's URL helpers point at it, and test hooks (api/test/...).
// Documents are kept as loose JSON in Newtonsoft's shapes (PascalCase names, "_id" string ids, ISO dates).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static Microsoft.AspNetCore.Http.Results;
using Microsoft.Extensions.Logging;

namespace GuardianApi;

public static class GuardianApiServer {
  // Builds the app; args as for any ASP.NET Core app (--urls ...).
  public static WebApplication Build(string[] args, bool quiet = false) {
    var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
    if (quiet) b.Logging.ClearProviders();
    var app = b.Build();
    new Api(app).Map();
    return app;
  }
  // Starts it in-process (url like http://127.0.0.1:0); Address(app) is then the bound base address.
  public static WebApplication Start(string url) { var app = Build(new[] { "--urls", url }, quiet: true); app.StartAsync().GetAwaiter().GetResult(); return app; }
  public static string Address(WebApplication app) => app.Urls.First().TrimEnd('/') + "/";
  public static void Stop(WebApplication app) {
    app.StopAsync().GetAwaiter().GetResult();
    app.DisposeAsync().AsTask().GetAwaiter().GetResult();
  }
}

// One request: the body (JSON; form fields as an object; else raw text) and route/query/body values by name.
sealed class X {
  static readonly JsonNodeOptions Ci = new() { PropertyNameCaseInsensitive = true };
  public HttpContext H;
  public JsonNode B;
  public JsonObject O => B as JsonObject ?? new JsonObject();
  public string Str => B is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
  public string this[string k] => H.Request.RouteValues.TryGetValue(k, out var r) && r != null ? r.ToString()
    : H.Request.Query.TryGetValue(k, out var q) ? q.ToString() : Api.S(B, k);

  public static async Task<X> Read(HttpContext c) {
    var x = new X { H = c };
    if (c.Request.HasFormContentType) {
      var o = new JsonObject(Ci);
      foreach (var kv in await c.Request.ReadFormAsync()) o[kv.Key] = kv.Value.ToString();
      x.B = o;
    } else {
      var text = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
      if (string.IsNullOrWhiteSpace(text)) return x;
      try { x.B = JsonNode.Parse(text, Ci); } catch (JsonException) { x.B = JsonValue.Create(text.Trim()); }
    }
    return x;
  }
}

sealed class Api {
  readonly WebApplication app;
  readonly Dictionary<string, List<JsonObject>> db = new();
  readonly Dictionary<string, byte[]> images = new();

  public Api(WebApplication a) {
    app = a;
    using var s = typeof(Api).Assembly.GetManifestResourceStream("GuardianApi.seed.json");
    foreach (var kv in JsonNode.Parse(s).AsObject()) if (kv.Value is JsonArray arr) All(kv.Key).AddRange(Os(arr));
  }

  // ---- helpers ----
  static readonly JsonSerializerOptions Out = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
  static string Now => DateTime.UtcNow.ToString("o");
  static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
  static string Code(int n, string abc = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789") => new(Enumerable.Range(0, n).Select(_ => abc[RandomNumberGenerator.GetInt32(abc.Length)]).ToArray());
  public static string S(JsonNode n, string k) => n is JsonObject o && o[k] is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
  static bool Active(JsonObject t) => t["IsActive"] == null || B(t, "IsActive"); // a routine saved without IsActive is on, as LimiteTempo shows it
  static bool B(JsonNode n, string k) => n is JsonObject o && o[k] is JsonValue v && (v.TryGetValue<bool>(out var b) ? b : S(n, k)?.ToLowerInvariant() == "true");
  static double N(JsonNode n, string k) => n is JsonObject o && o[k] is JsonValue v && (v.TryGetValue<double>(out var d) || double.TryParse(S(n, k), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) ? d : 0;
  static DateTime? Dt(JsonNode n, string k) => DateTimeOffset.TryParse(S(n, k), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) && d.Year > 1 ? d.UtcDateTime : null;
  static bool E(string s) => string.IsNullOrWhiteSpace(s);
  static string Digits(string s) => s == null ? null : new string(s.Where(char.IsDigit).ToArray());
  JsonObject Subscriber(string partner, string phone) => E(Digits(phone)) ? null
    : All("partner").FirstOrDefault(u => Eq(S(u, "PartnerName"), partner) && Digits(S(u, "Msisdn")) == Digits(phone));
  static bool Eq(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
  static bool Has(string a, string b) => a != null && !E(b) && a.Contains(b, StringComparison.OrdinalIgnoreCase);
  // the objects of a list (a body, or field k of n), as copies
  static IEnumerable<JsonObject> Os(JsonNode n, string k = null) => (k == null ? n : n is JsonObject o ? o[k] : null) switch {
    JsonArray a => a.OfType<JsonObject>().Select(e => (JsonObject)e.DeepClone()).ToList(), JsonObject one => new[] { one }, _ => Array.Empty<JsonObject>() };
  static JsonArray Arr(IEnumerable<JsonNode> e) => new(e.Select(n => n?.DeepClone()).ToArray());
  static IResult J(JsonNode n, int code = 200) => Text(n?.ToJsonString(Out) ?? "null", "application/json", Encoding.UTF8, code);
  static IResult J(bool b) => J(JsonValue.Create(b));
  static IResult T(string s) => Text(s ?? "", "text/plain", Encoding.UTF8);
    
  List<JsonObject> All(string c) => db.TryGetValue(c, out var l) ? l : db[c] = new List<JsonObject>();
  JsonObject Find(string c, string id) => E(id) ? null : All(c).FirstOrDefault(o => Id(o) == id);
  JsonObject ByEmail(string e) => All("parent").FirstOrDefault(p => Eq(S(p, "Email"), e));
  static string Id(JsonNode o) => S(o, "_id");
  IEnumerable<JsonObject> Of(string c, string key, string v) => All(c).Where(o => v != null && S(o, key) == v);

  // insert or replace by _id; gives a new _id and an InsertDate when missing
  JsonObject Put(string c, JsonObject o) {
    if (E(Id(o))) o["_id"] = NewId();
    if (Dt(o, "InsertDate") == null) o["InsertDate"] = Now;
    var l = All(c); var i = l.FindIndex(e => Id(e) == Id(o));
    if (i >= 0) l[i] = o; else l.Add(o);
    return o;
  }
  IResult PutId(string c, JsonObject o) => T(Id(Put(c, o)));
  IResult Store(string c, JsonNode body) { foreach (var o in Os(body)) Put(c, o); return Ok(); }

  void M(string verb, string pattern, Func<X, IResult> h) =>
    app.MapMethods(pattern, new[] { verb }, async (HttpContext c) => { var x = await X.Read(c); lock (db) return h(x); });

  // passwords as the app makes them (NovaSenha checks both): plain, or PBKDF2-SHA1 Base64(16-byte salt + 20-byte hash), 10000 rounds
  static byte[] Pbkdf2(string pw, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(pw, salt, 10000, HashAlgorithmName.SHA1, 20);
  static string Hash(string pw) { var salt = RandomNumberGenerator.GetBytes(16); return Convert.ToBase64String(salt.Concat(Pbkdf2(pw, salt)).ToArray()); }
  static bool PasswordOk(string stored, string sent) {
    var b = new byte[36];
    return !E(stored) && !E(sent) && (stored == sent || Convert.TryFromBase64String(stored, b, out var n) && n == 36 && Pbkdf2(sent, b[..16]).SequenceEqual(b[16..]));
  }

  void Mail(string to, string subject, string body, string code) =>
    Put("mail", new JsonObject { ["To"] = to, ["Subject"] = subject, ["Body"] = body, ["Code"] = code });
  // logs the parent's access, and answers the parent
  IResult Access(JsonObject p, string platform) { Put("access", new JsonObject { ["ParentId"] = Id(p), ["Platform"] = platform }); return J(Full(p)); }

  // the parent as the API returns it: with its children that are not deleted
  JsonNode Full(JsonObject p) {
    if (p == null) return null;
    var c = (JsonObject)p.DeepClone();
    c["Childs"] = Arr(Of("child", "ParentId", Id(p)).Where(k => Dt(k, "DeleteDate") == null));
    return c;
  }

  JsonObject ChildByImei(string imei) {
    var ids = Of("device", "IMEI", imei).Select(Id).ToList();
    return All("child").Where(c => Os(c, "Devices").Any(d => S(d, "IMEI") == imei || ids.Contains(Id(d))))
      .OrderBy(c => Dt(c, "DeleteDate") == null ? 0 : 1).FirstOrDefault();
  }

  IResult Upd(string c, JsonObject body, params string[] keys) {
    if (Find(c, Id(body)) is not JsonObject o) return NotFound();
    foreach (var k in keys) if (body[k] != null) o[k] = body[k].DeepClone();
    return Ok();
  }

  // the apps of these devices, merged by package; with their Usage summed per interval when usage is asked
  IResult ListApps(IEnumerable<string> ids, bool usage) {
    var apps = new Dictionary<string, JsonObject>();
    foreach (var a in ids.Select(i => Find("device", i)).Where(d => d != null).SelectMany(d => Os(d, "Apps"))) {
      var k = S(a, "PackageName") ?? "";
      if (!apps.TryGetValue(k, out var m)) { apps[k] = m = (JsonObject)a.DeepClone(); m["Usage"] = new JsonArray(); }
      else if (B(a, "IsLocked")) m["IsLocked"] = true;
      if (usage) foreach (var u in Os(a, "Usage")) {
        var acc = m["Usage"].AsArray().FirstOrDefault(e => S(e, "Interval") == S(u, "Interval"));
        if (acc == null) m["Usage"].AsArray().Add(new JsonObject { ["Interval"] = S(u, "Interval"), ["TimeUsed"] = (long)N(u, "TimeUsed") });
        else acc["TimeUsed"] = (long)(N(acc, "TimeUsed") + N(u, "TimeUsed"));
      }
    }
    return J(Arr(apps.Values));
  }

  static string PlanGroup(JsonNode plan) => plan == null || S(plan, "Status") == "Freemium" ? "Freemium"
    : Dt(plan, "ExpirationDate") < DateTime.UtcNow.Date ? "Free" : S(plan, "Type") == "PremiumUnlimitedBrowser" ? "PremiumBrowser" : S(plan, "Type") ?? "Premium";

  // NotificationSendModel's filters; a group of flags with none set lets everyone through
  static bool SendsTo(JsonObject p, JsonObject f) {
    var groups = new[] { "Premium", "Freemium", "Free", "PremiumPlus", "PremiumUnlimited", "PremiumBrowser" }.Where(g => B(f, g)).ToList();
    var plats = new[] { "Android", "iOS" }.Where(g => B(f, g)).ToList();
    if (groups.Count > 0 && !groups.Contains(PlanGroup(p["Plan"])) || plats.Count > 0 && !plats.Contains(S(p, "Platform"))) return false;
    if (B(f, "OnlyPartner") && S(p["Plan"], "PaymentType") != "Partner" || B(f, "OnlyTest") && !B(p, "IsTest")) return false;
    if (!B(f, "DayFilter")) return true;
    var days = (S(f, "Days") ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(d => int.TryParse(d, out var i) ? i : -1);
    return Dt(p, "InsertDate") is DateTime ins && days.Contains((DateTime.UtcNow.Date - ins.Date).Days);
  }

  void Push(JsonObject n) { var p = (JsonObject)n.DeepClone(); p.Remove("_id"); p.Remove("InsertDate"); Put("push", p); }
  void Notify(JsonObject n) { Push(n); if (B(n, "SaveInDb")) Put("notification", n); }

  static string Channel(JsonNode plan) => S(plan, "PaymentType") switch {
    "Partner" => "Partner", "Apple" => "Apple", "Google" => "Google",
    _ => S(plan, "PaymentOrigin") switch { "Site" => "Site", "AndroidApp" or "Android" or "App" => "AndroidApp", _ => "Outros" } };
  void Sale(JsonNode plan) => Put("sale", new JsonObject { ["Channel"] = Channel(plan), ["Date"] = (Dt(plan, "PurchaseDate") ?? DateTime.UtcNow).ToString("yyyy-MM-dd") });

  IResult LastSales(string start, string end) {   // one row a day, sales counted by channel
    if (!DateTime.TryParse(start, out var s) || !DateTime.TryParse(end, out var e) || e < s || (e - s).Days > 366) return BadRequest();
    var rows = new JsonArray();
    for (var d = s; d <= e; d = d.AddDays(1)) {
      var row = new JsonObject { ["Data"] = d.ToString("yyyy-MM-dd") };
      foreach (var ch in new[] { "Partner", "AndroidApp", "Apple", "Google", "Site", "Outros" }) row[ch] = Of("sale", "Date", S(row, "Data")).Count(x => S(x, "Channel") == ch);
      rows.Add(row);
    }
    return J(rows);
  }

  IResult Csv(string name) {
    var sb = new StringBuilder();
    if (name == "AppsReport") {
      sb.AppendLine("PackageName;Name;Devices;Locked;DailyTimeUsed");
      foreach (var g in All("device").SelectMany(d => Os(d, "Apps")).GroupBy(a => S(a, "PackageName")).OrderBy(g => g.Key))
        sb.AppendLine($"{g.Key};{S(g.First(), "Name")};{g.Count()};{g.Count(a => B(a, "IsLocked"))};"
          + (long)g.SelectMany(a => Os(a, "Usage")).Where(u => S(u, "Interval") == "Daily").Sum(u => N(u, "TimeUsed")));
    } else if (name == "WeekReport" || name == "MonthReport") {
      var (list, key) = name == "WeekReport" ? ("WeekCharts", "WeekDay") : ("MonthCharts", "Month");
      sb.AppendLine($"DeviceId;{key};TimeUsed");
      foreach (var r in All("devicereport")) foreach (var c in Os(r, list)) sb.AppendLine($"{S(r, "DeviceId")};{S(c, key)};{(long)N(c, "TimeUsed")}");
    } else return NotFound();
    return Text(sb.ToString(), "text/csv", Encoding.UTF8);
  }

  // a canceled recurrent plan stays paid until the end of the period already paid for
  static string PaidUntil(JsonObject plan) {
    var d = Dt(plan, "PurchaseDate") ?? DateTime.UtcNow;
    while (d <= DateTime.UtcNow) d = S(plan, "PaymentInterval") == "Annual" ? d.AddYears(1) : d.AddMonths(1);
    return d.ToString("o");
  }

  // a YouTube list of the token's account, each item {id, snippet{title, channelTitle, resourceId{channelId}, thumbnails{SIZE{url}}}}
  IResult YouTube(X x, string list, string size) {
    var token = x["access_token"] ?? x.H.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
    if (All("youtube").FirstOrDefault(a => !E(token) && S(a, "AccessToken") == token) is not JsonObject acc)
      return J(new JsonObject { ["error"] = new JsonObject { ["code"] = 401, ["message"] = "Invalid Credentials" } }, 401);
    return J(new JsonObject { ["items"] = Arr(Os(acc, list).Select(i => new JsonObject { ["id"] = S(i, "Id") ?? S(i, "ChannelId"), ["snippet"] = new JsonObject {
      ["title"] = S(i, "Title"), ["channelTitle"] = S(i, "ChannelTitle"), ["resourceId"] = new JsonObject { ["kind"] = "youtube#channel", ["channelId"] = S(i, "ChannelId") },
      ["thumbnails"] = new JsonObject { [size] = new JsonObject { ["url"] = S(i, "Thumbnail") } } } })) });
  }

  // ---- routes ----
  public void Map() {
    M("GET", "token", x => Ok());
    // profile pictures (the app's ImageManager): kept as sent, served back at the names ProfilePictureUrl uses
    app.MapPut("images/{name}", async (HttpContext c, string name) => {
      var m = new MemoryStream(); await c.Request.Body.CopyToAsync(m);
      lock (images) images[name] = m.ToArray();
      return Ok();
    });
    app.MapGet("images/{name}", (string name) => { lock (images) return images.TryGetValue(name, out var b) ? Results.Bytes(b, "image/png") : Results.NotFound(); });

    // parents
    M("POST", "api/parent", x => {
      var p = x.O; var id = Id(p); var old = Find("parent", id);
      if (E(S(p, "Email"))) p["Email"] = S(old, "Email");
      if (E(S(p, "Email"))) return BadRequest();
      if (All("parent").Any(o => Eq(S(o, "Email"), S(p, "Email")) && Id(o) != id)) return Conflict(); // e-mail taken
      p.Remove("Childs");
      foreach (var k in new[] { "Password", "Plan", "FacebookId" }) if (p[k] == null && old?[k] != null) p[k] = old[k].DeepClone();
      return PutId("parent", p);
    });
    M("POST", "api/login", x => ByEmail(S(x.O, "Email")) is JsonObject p && PasswordOk(S(p, "Password"), S(x.O, "Password")) ? Access(p, S(x.O, "Platform")) : J(null));
    M("POST", "api/login/apple", x => All("parent").FirstOrDefault(o => !E(x.Str) && (S(o, "FacebookId") == x.Str || S(o, "AppleId") == x.Str)) is JsonObject p ? Access(p, "iOS") : J(null));
    M("POST", "api/parent/newpassword", x => {
      var p = ByEmail(x.Str);
      if (p == null) return T("EmailNotFound");
      var pw = Code(4, "abcdefghjkmnpqrstuvwxyz") + Code(4, "23456789");
      p["Password"] = Hash(pw);
      p["MustChangePwd"] = true;
      Mail(S(p, "Email"), "Guardian - nova senha", $"Sua nova senha é {pw}. Troque-a ao entrar.", pw);
      return T(x.Str);
    });
    M("POST", "api/parent/savepreparent", x => {
      var p = x.O; var e = S(p, "Email");
      if (E(e)) return BadRequest();
      if (ByEmail(e) != null) return Conflict();
      All("preparent").RemoveAll(o => Eq(S(o, "Email"), e));
      p["Code"] = S(p, "Code") ?? Code(6);
      Put("preparent", p);
      Mail(e, "Guardian - código de cadastro", $"Seu código de cadastro é {S(p, "Code")}.", S(p, "Code"));
      return Ok();
    });
    M("POST", "api/parent/validatepreparent", x => {   // a valid code turns the pre-parent into a parent: answers its _id
      var pre = All("preparent").FirstOrDefault(o => Eq(S(o, "Code"), x.Str));
      if (pre == null) return T("");
      All("preparent").Remove(pre);
      pre.Remove("Code"); pre.Remove("_id");
      return T(Id(ByEmail(S(pre, "Email")) ?? Put("parent", pre)));
    });
    M("POST", "api/parent/updateandget", x => {
      Upd("parent", x.O, "NotificationToken", "NotificationTokeniOS", "Platform", "AppVersion", "DeviceDetail", "PhoneNumber", "Language");
      return J(Full(Find("parent", Id(x.O))));
    });
    M("POST", "api/parent/updateplan", x => {
      if ((Find("parent", Id(x.O)) ?? ByEmail(S(x.O, "Email"))) is not JsonObject p) return NotFound();
      p["Plan"] = x.O["Plan"]?.DeepClone();
      if (S(p["Plan"], "Status") == "Active") Sale(p["Plan"]);
      return T(Id(p));
    });
    M("GET", "api/parent/name/{**name}", x => J(Arr(All("parent").Where(p => Has(S(p, "Name"), x["name"])).Select(Full))));
    M("GET", "api/parent/email/{**email}", x => J(Full(ByEmail(x["email"]))));
    foreach (var r in new[] { "api/parent/{id}", "api/parent/{id}/{platform}", "api/parent/log/{id}", "api/parent/log/{id}/{platform}" })
      M("GET", r, x => Find("parent", x["id"]) is JsonObject p && r.Contains("/log/") ? Access(p, x["platform"]) : J(Full(Find("parent", x["id"]))));

    // children
    M("POST", "api/child", x => PutId("child", x.O));
    M("GET", "api/child/{id}", x => J(Find("child", x["id"])));
    M("GET", "api/child/imei/{imei}", x => J(ChildByImei(x["imei"])));
    M("GET", "api/child/applock/{id}", x => {   // the stored AppLock, with the child's active time limits
      var c = Find("child", x["id"]);
      if (c == null) return J(null);
      var l = c["AppLock"]?.DeepClone() as JsonObject ?? new JsonObject { ["IsSaved"] = false, ["IsAllLocked"] = false, ["IsUninstalling"] = false,
        ["LockedPackages"] = new JsonArray(), ["LocInterval"] = 0, ["ActiveAlerts"] = new JsonArray() };
      l["TimeLimits"] = Arr(Of("timelimit", "ChildId", Id(c)).Where(Active));
      return J(l);
    });
    M("DELETE", "api/child", x => Upd("child", new JsonObject { ["_id"] = Id(x.O), ["DeleteDate"] = Now }, "DeleteDate"));
    M("POST", "api/child/uninstallchildlog", x => PutId("uninstallchildlog", x.O));

    // devices, and what the child's phone reports
    M("POST", "api/device", x => {   // by _id, else by IMEI; the parent's name for it (Model) and LastLocation stay
      var d = x.O; var old = Find("device", Id(d)) ?? Of("device", "IMEI", S(d, "IMEI")).FirstOrDefault();
      if (old != null) {
        d["_id"] = Id(old);
        foreach (var k in new[] { "Model", "LastLocation", "IMEICode" }) if (d[k] == null && old[k] != null) d[k] = old[k].DeepClone();
      }
      return PutId("device", d);
    });
    M("PUT", "api/device/model", x => Upd("device", x.O, "Model"));
    M("PUT", "api/device/apporigin", x => Upd("device", x.O, "IsChildApp", "IsBrowserApp", "Platform", "AppVersion"));
    M("GET", "api/device/{id}", x => J(Find("device", x["id"])));
    M("GET", "api/device/imei/{imei}", x => J(Of("device", "IMEI", x["imei"]).FirstOrDefault()));
    M("GET", "api/device/imeicode/{code}", x => J(All("device").FirstOrDefault(d => Eq(S(d, "IMEICode"), x["code"]))));
    M("GET", "api/device/listapps/{ids}/{usage}", x => ListApps(x["ids"].Split(';'), bool.TryParse(x["usage"], out var u) && u));
    M("DELETE", "api/device", x => {
      var id = Id(x.O);
      if (E(id) || All("device").RemoveAll(d => Id(d) == id) == 0) return NotFound();
      foreach (var c in All("child")) if (c["Devices"] is JsonArray a) foreach (var d in a.Where(d => Id(d) == id).ToList()) a.Remove(d);
      return Ok();
    });
    M("POST", "api/device/savedailyusage", x => Store("dailyusage", x.B));
    M("POST", "api/device/report", x => {   // one chart document per device
      var r = x.O; var old = Of("devicereport", "DeviceId", S(r, "DeviceId")).FirstOrDefault();
      if (old != null) { r["_id"] = Id(old); r["InsertDate"] = old["InsertDate"]?.DeepClone(); }
      r["UpdateDate"] = Now;
      return PutId("devicereport", r);
    });
    M("GET", "api/device/report/{deviceId}", x => J(Of("devicereport", "DeviceId", x["deviceId"]).FirstOrDefault()));
    M("POST", "api/devicelocation", x => {   // the device's LastLocation too
      foreach (var d in Of("device", "IMEI", S(Put("devicelocation", x.O), "IMEI"))) d["LastLocation"] = x.O.DeepClone();
      return T(Id(x.O));
    });
    M("POST", "api/devicelog", x => Store("devicelog", x.B));
    M("GET", "api/devicelog/{key}", x => J(Arr(Of("devicelog", "Key", x["key"]))));
    M("POST", "api/installedapps", x => Store("installedapps", x.B));
    M("GET", "api/installedapps/{id}", x => J(Arr(Of("installedapps", "ChildId", x["id"]).OrderBy(o => Dt(o, "InsertDate")))));
    // the sites the child's browsers opened (BrowserHistoryModel, by the device's IMEI); read back by child
    M("POST", "api/browserhistory", x => Store("browserhistory", x.B));
    M("GET", "api/browserhistory/{id}", x => {
      var ds = Os(Find("child", x["id"]), "Devices");
      var imeis = ds.Select(d => S(d, "IMEI")).Concat(ds.Select(d => S(Find("device", Id(d)), "IMEI"))).Where(i => !E(i)).ToList();
      return J(Arr(All("browserhistory").Where(h => imeis.Contains(S(h, "IMEI"))).OrderByDescending(h => Dt(h, "InsertDate"))));
    });
    M("POST", "api/locklog", x => Store("locklog", x.B));
    M("POST", "api/log/sessionlog", x => Store("sessionlog", x.B));

    // time limits
    M("POST", "api/timelimit", x => PutId("timelimit", x.O));
    M("PUT", "api/timelimit/update", x => Store("timelimit", x.B));
    M("GET", "api/timelimit/child/{id}", x => J(Arr(Of("timelimit", "ChildId", x["id"]))));
    M("GET", "api/timelimit/onlyactive/{id}", x => J(Arr(Of("timelimit", "ChildId", x["id"]).Where(Active))));
    M("DELETE", "api/timelimit/{id}", x => All("timelimit").RemoveAll(t => Id(t) == x["id"]) > 0 ? Ok() : NotFound());
    // usage (screen-time) limits are those with a UsageLimit; routines carry UsageLimit 0
    M("DELETE", "api/timelimit/usagelimit/{id}", x => { All("timelimit").RemoveAll(t => S(t, "ChildId") == x["id"] && N(t, "UsageLimit") > 0); return Ok(); });

    // notifications: each one sent is recorded as a push (GET api/test/push); kept for the lists when SaveInDb
    M("POST", "api/notification", x => { Notify(x.O); return Ok(); });
    M("POST", "api/notification/list", x => { foreach (var n in Os(x.B)) Notify(n); return Ok(); });
    M("POST", "api/notification/sendtoall", x => {   // App: into each parent's list; Push: queued for sendallfromqueue
      foreach (var p in All("parent").Where(p => SendsTo(p, x.O))) {
        var tok = S(p, S(p, "Platform") == "iOS" ? "NotificationTokeniOS" : "NotificationToken");
        var n = new JsonObject { ["Title"] = S(x.O, "Title"), ["Message"] = S(x.O, "Message"), ["ParentId"] = Id(p), ["Platform"] = S(p, "Platform"),
          ["Readed"] = false, ["NotificationTokens"] = tok == null ? new JsonArray() : new JsonArray(tok) };
        if (B(x.O, "App")) Put("notification", (JsonObject)n.DeepClone());
        if (B(x.O, "Push")) All("pushqueue").Add(n);
      }
      return Ok();
    });
    M("GET", "api/notification/sendallfromqueue", x => { All("pushqueue").ForEach(Push); All("pushqueue").Clear(); return Ok(); });
    M("GET", "api/notification/check/{id}", x => J(Of("notification", "ParentId", x["id"]).Any(n => !B(n, "Readed"))));
    M("GET", "api/notification/{id}", x => {
      var l = Of("notification", "ParentId", x["id"]).OrderByDescending(n => Dt(n, "InsertDate")).ToList();
      var reply = J(Arr(l));
      l.ForEach(n => n["Readed"] = true); // the parent has seen them now
      return reply;
    });
    M("GET", "api/notification/child/{id}", x => J(Arr(Of("notification", "ChildId", x["id"]).OrderByDescending(n => Dt(n, "InsertDate")))));
    M("DELETE", "api/notification", x => All("notification").RemoveAll(n => Id(n) == x.Str) > 0 ? Ok() : NotFound());
    M("DELETE", "api/notification/all/{id}", x => { All("notification").RemoveAll(n => S(n, "ParentId") == x["id"]); return Ok(); });

    // chat: the parent's and the child's messages (Type "Parent" / "Child"); pushed to the NotificationTokens it names
    M("POST", "api/chatmessage", x => { if (x.O["NotificationTokens"] is JsonArray { Count: > 0 }) Push(x.O); return PutId("chatmessage", x.O); });
    M("POST", "api/chatmessage/filter", x => J(Arr(Of("chatmessage", "ChildId", S(x.O, "ChildId")).Where(m => (E(S(x.O, "Type")) || S(m, "Type") == S(x.O, "Type"))
      && (E(S(x.O, "ParentId")) || S(m, "ParentId") == S(x.O, "ParentId")) && Dt(m, "InsertDate") > (Dt(x.O, "InsertDate") ?? DateTime.MinValue)).OrderBy(m => Dt(m, "InsertDate")))));

    // contact, feature feedback, rating, SOS authors
    M("POST", "api/contact", x => Store("contact", x.B));
    M("POST", "api/featurefeedback", x => PutId("featurefeedback", x.O));
    M("POST", "api/featurefeedback/updatefeedback", x => {
      var f = x.O; var old = Find("featurefeedback", Id(f)) ?? All("featurefeedback").LastOrDefault(o => Eq(S(o, "Email"), S(f, "Email")));
      if (old == null) return NotFound();
      f["_id"] = Id(old);
      return PutId("featurefeedback", f);
    });
    // the e-mail's feedback record (so the page updates it), null while there is none
    M("GET", "api/featurefeedback/iselegible/{**email}", x => J(All("featurefeedback").LastOrDefault(o => Eq(S(o, "Email"), x["email"]))));
    M("POST", "api/rating", x => PutId("rating", x.O));
    M("GET", "api/rating/getrating/{id}", x => J(Arr(Of("rating", "ParentId", x["id"]))));
    M("POST", "api/authorsos/save", x => PutId("authorsos", x.O));
    M("GET", "api/authorsos/getauthor", x => J(Find("authorsos", x["id"])));
    M("GET", "api/authorsos/name/{**name}", x => J(Arr(All("authorsos").Where(a => Has(S(a, "Name"), x["name"])))));

    // seeded data: coupons, plans, system apps, calling codes (restcountries-like)
    M("GET", "api/cupom", x => J(Arr(All("cupom"))));
    M("POST", "api/cupom", x => {
      var c = x.O; var old = Find("cupom", Id(c)) ?? All("cupom").FirstOrDefault(o => Eq(S(o, "Code"), S(c, "Code")));
      if (old != null) c["_id"] = Id(old);
      Put("cupom", c);
      return Ok();
    });
    M("DELETE", "api/cupom", x => All("cupom").RemoveAll(c => Id(c) == x.Str) > 0 ? Ok() : NotFound());
    M("GET", "api/plan", x => J(Arr(All("plan"))));
    M("GET", "api/plan/{id}", x => J(Find("plan", x["id"])));
    M("GET", "api/systemapp/package/{pkg}", x => J(Of("systemapp", "PackageName", x["pkg"]).FirstOrDefault()));
    M("GET", "api/callingcodes", x => J(Arr(All("callingcode"))));
    M("GET", "api/alpha/{code}", x => All("callingcode").FirstOrDefault(c => Eq(S(c, "Alpha3Code"), x["code"])) is JsonObject c ? J(c)
      : J(new JsonObject { ["status"] = 404, ["message"] = "Not Found" }, 404));

    // reports
    M("GET", "api/report/getlastsales/{start}/{end}", x => LastSales(x["start"], x["end"]));
    foreach (var batch in new[] { "generatereports", "updategooglesubscription", "updateapplesubscription", "updatecielosubscription", "sendallrdconversion" })
      M("GET", "api/report/" + batch, x => Ok());
    M("GET", "api/report/{name}", x => Csv(x["name"]));

    // payments: billing declines every payment, as a billing stand-in answers unpaid; the payment is kept, no plan is set
    M("POST", "api/payment", x => {
      var c = x.O; var p = Find("parent", S(c, "ParentId")); var plan = Find("plan", S(c, "PlanId"));
      var cup = E(S(c, "Cupom")) ? null : All("cupom").FirstOrDefault(o => Eq(S(o, "Code"), S(c, "Cupom")));
      var err = p == null ? "Cliente não encontrado" : plan == null ? "Plano não encontrado" : !E(S(c, "Cupom")) && cup == null ? "Cupom inválido" : null;
      var cents = (int)Math.Round(100 * Math.Max(0, (S(c, "Interval") == "Annual" ? N(plan, "FromPrice") * 12 : N(plan, "Price")) - N(cup, "Value")));
      var pay = (JsonObject)c.DeepClone(); // kept without the card
      pay.Remove("CieloCheckoutModel"); pay.Remove("_id"); pay["Amount"] = cents; pay["Status"] = "Declined";
      Put("payment", pay);
      return J(new JsonObject { ["Success"] = false, ["PaymentId"] = Id(pay), ["Status"] = S(pay, "Status"), ["Amount"] = cents,
        ["ReturnCode"] = err == null ? "57" : "99", ["ReturnMessage"] = err ?? "Transação não autorizada" });
    });
    M("POST", "api/payment/cancel", x => {
      Put("paymentcancel", x.O);
      if (Find("parent", S(x.O, "ParentId"))?["Plan"] is not JsonObject plan || S(plan, "Status") == "Canceled") return J(false);
      plan["Status"] = "Canceled";
      plan["CanCancel"] = false;
      plan["ExpirationDate"] = PaidUntil(plan);
      if (Find("carnet", S(plan, "CarnetId")) is JsonObject cn) cn["Status"] = "canceled";
      return J(true);
    });
    M("POST", "api/payment/savecancellog", x => Store("cancellog", x.B));
    M("GET", "api/payment/testcancelcarnet/{id}", x => {
      if (Find("carnet", x["id"]) is not JsonObject cn) return NotFound();
      cn["Status"] = "canceled";
      foreach (var ch in cn["Charges"] as JsonArray ?? new JsonArray()) if (S(ch, "Status") is "waiting" or "unpaid" or "expired") ch["Status"] = "canceled";
      return Ok();
    });
    M("GET", "api/payment/getcarnet", x => J(Find("carnet", x["carnetId"])));

    // YouTube Data API v3 and its OAuth token endpoint, answered from the accounts stored by POST youtube/account:
    // {Code?, AccessToken?, Subscriptions:[{ChannelId, Title, Thumbnail}], LikedVideos:[{Id, Title, ChannelTitle, Thumbnail}]}
    M("POST", "youtube/account", x => {
      var a = x.O;
      if (E(S(a, "AccessToken"))) a["AccessToken"] = "ya29." + NewId();
      if (E(S(a, "Code"))) a["Code"] = Code(8);
      All("youtube").RemoveAll(o => S(o, "AccessToken") == S(a, "AccessToken") || S(o, "Code") == S(a, "Code"));
      All("youtube").Add(a);
      return J(new JsonObject { ["access_token"] = S(a, "AccessToken"), ["code"] = S(a, "Code") });
    });
    M("POST", "oauth/token", x => {   // grant_type=authorization_code&code=.. or grant_type=refresh_token&refresh_token=..
      var a = All("youtube").FirstOrDefault(o => x["code"] != null && S(o, "Code") == x["code"] || x["refresh_token"] != null && "1//" + S(o, "AccessToken") == x["refresh_token"]);
      if (a == null) return J(new JsonObject { ["error"] = "invalid_grant" }, 400);
      return J(new JsonObject { ["access_token"] = S(a, "AccessToken"), ["token_type"] = "Bearer", ["expires_in"] = 3599, ["refresh_token"] = "1//" + S(a, "AccessToken") });
    });
    M("GET", "youtube/v3/subscriptions", x => YouTube(x, "Subscriptions", "high"));
    M("GET", "youtube/v3/videos", x => YouTube(x, "LikedVideos", "standard"));

    // test hooks (tests and curl only)
    // partners (telcos selling the plan): customers exist only when a test stores one
    M("POST", "api/partner/user", x => J(All("partner").FirstOrDefault(u => E(S(u, "Msisdn")) && Digits(S(u, "PartnerUserId")) == Digits(S(x.O, "PartnerUserId"))
      && Digits(S(u, "Document")) == Digits(S(x.O, "Document")))));
    M("GET", "api/partner/{partner}/{phone}", x => J(Subscriber(x["partner"], x["phone"]) is JsonObject u ? new JsonObject { ["Msisdn"] = S(u, "Msisdn") } : null));
    M("POST", "api/partner/fenneria/cancel", x => {
      if (Subscriber("fenneria", x.Str) is not JsonObject u) return J(false);
      All("partner").Remove(u);
      foreach (var p in All("parent").Where(p => p["Plan"] is JsonObject plan && S(plan, "PartnerInternalUserId") == x.Str)) p["Plan"]["Status"] = "Canceled";
      return J(true);
    });
    M("POST", "api/test/partner", x => PutId("partner", x.O));
    M("GET", "api/test/mail", x => J(Arr(All("mail"))));
    M("GET", "api/test/cancellog", x => J(Arr(All("cancellog"))));
    M("GET", "api/test/push", x => J(Arr(All("push"))));
    M("POST", "api/test/carnet", x => PutId("carnet", x.O));
  }
}
