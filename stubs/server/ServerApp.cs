// Stand-in for the app's server (every endpoint that HttpUtils calls, the lesson/common zips that resUrl names,
// uploaded files and pictures): state in memory, courses, levels and days from data.json. Sign-in and payments are
// plain stand-ins: a verification code is printed on the console; a day is paid only when a test calls
// ServerState.SetPaid. Answers carry only the fields that the app's Response.cs classes declare, typed as they are.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SelsatixServer;

public static class ServerApp
{
    private static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>Builds the server (not started). Listens on 127.0.0.1:7777 unless --urls / ASPNETCORE_URLS say
    /// otherwise (e.g. http://127.0.0.1:0 for a free port; read app.Urls after start). SERVER_DATA and SERVER_RES_DIR
    /// (settings or environment) override data.json and the zip folder beside the assembly.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:7777");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var state = new ServerState(builder.Configuration["SERVER_DATA"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
        string resDir = Path.GetFullPath(builder.Configuration["SERVER_RES_DIR"] ?? Path.Combine(AppContext.BaseDirectory, "res"));
        builder.Services.AddSingleton(state);
        var app = builder.Build();

        foreach (var (path, fn) in state.Routes())
        {
            bool open = path.Contains("anon/") || path.StartsWith("common/static/") || path == "user/vcode/register";
            app.Map("/" + path, async (HttpContext ctx) =>
            {
                var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                string P(string k) => form != null && form.ContainsKey(k) ? form[k].ToString()
                    : ctx.Request.Query.ContainsKey(k) ? ctx.Request.Query[k].ToString() : null;
                object answer;
                lock (state)
                {
                    var user = state.UserOf(P("token"), P("uid"));
                    answer = !open && user == null
                        ? new { result = -1, description = "账号已在别处登录或已失效", systemTime = ServerState.Now }
                        : fn(new Req(P, user, $"{ctx.Request.Scheme}://{ctx.Request.Host}/", form?.Files["fileField"]));
                }
                ctx.Response.ContentType = "application/json; charset=utf-8";
                await ctx.Response.WriteAsync(JsonSerializer.Serialize(answer, Json));
            });
        }
        app.MapGet("/res/{file}", (string file) => Path.GetFileName(file) == file && File.Exists(Path.Combine(resDir, file))
            ? Results.File(Path.Combine(resDir, file), "application/zip") : Results.NotFound());
        app.MapGet("/file/{name}", (string name) =>
        {
            lock (state) return state.Files.TryGetValue(name, out var bytes) ? Results.Bytes(bytes, MimeOf(name)) : Results.NotFound();
        });
        app.MapGet("/img/{name}", (string name) => name.EndsWith(".png") ? Results.Bytes(Png(name), "image/png") : Results.NotFound());
        return app;
    }

    public static ServerState State(WebApplication app) => app.Services.GetRequiredService<ServerState>();

    private static string MimeOf(string name) => Path.GetExtension(name).ToLowerInvariant() switch
    {
        ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", _ => "application/octet-stream"
    };

    /// <summary>A 64x64 picture of one colour, the colour taken from the name, so each name has its own.</summary>
    private static byte[] Png(string name)
    {
        const int size = 64, row = 1 + size * 3;
        byte[] rgb = MD5.HashData(Encoding.UTF8.GetBytes(name)), raw = new byte[size * row];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                Array.Copy(rgb, 0, raw, y * row + 1 + x * 3, 3);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", new byte[] { 0, 0, 0, size, 0, 0, 0, size, 8, 2, 0, 0, 0 });
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray(), n = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(n, data.Length);
        s.Write(n);
        s.Write(body);
        uint c = 0xFFFFFFFF;
        foreach (byte b in body)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }
        BinaryPrimitives.WriteUInt32BigEndian(n, ~c);
        s.Write(n);
    }
}

/// <summary>One request: its parameters (form, then query), the signed-in user (null when none), this server's
/// base URL as the request reached it, and the uploaded file.</summary>
public sealed record Req(Func<string, string> P, User User, string Host, IFormFile File);

public sealed class User
{
    public int Uid;
    public string Phone, Token, Alias = "", HeadThumb = "";
    public int Sex;
    public long Birthday, CreateTime, UpdateTime;
    /// <summary>Progress as the app uploads it (updateClassProgress), by class id / class+chapter id.</summary>
    public readonly Dictionary<string, Dictionary<string, object>> Cls = new(), Ch = new();
    /// <summary>Study logs as uploaded (uploadClassStudyLog).</summary>
    public readonly List<JsonNode> LogCls = new(), LogCh = new(), LogErrs = new();
}

public sealed class ServerState
{
    public static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    private static readonly (string Name, char Kind)[] ClsFields =
    {
        ("uid", 'i'), ("u_cls_id", 's'), ("u_cls_is_comp", 'i'), ("u_cls_total_time", 'l'), ("u_cls_total_times", 'i'),
        ("u_cls_coin_can_get", 'i'), ("u_cls_score_avg", 's'), ("u_cls_unlock_exp", 's'), ("u_cls_current_total_exp", 's'),
        ("u_cls_medal_exp", 's')
    };
    private static readonly (string Name, char Kind)[] ChFields =
    {
        ("uid", 'i'), ("u_ch_id", 's'), ("u_ch_is_comp", 'i'), ("u_ch_total_time", 'l'), ("u_cls_id", 's'),
        ("u_ch_total_times", 'i'), ("u_ch_score_highest", 's'), ("u_ch_coin_can_get", 'i')
    };

    private readonly JsonNode _data;
    private readonly long _started = Now;
    private readonly Dictionary<string, User> _byPhone = new(), _byToken = new();
    private readonly Dictionary<string, string> _codes = new();
    private readonly Dictionary<string, HashSet<string>> _paid = new();
    private readonly HashSet<string> _deviceCodes = new();
    private int _clientMessages, _orders;
    public readonly Dictionary<string, byte[]> Files = new();

    public ServerState(string dataPath) => _data = JsonNode.Parse(File.ReadAllText(dataPath));

    /// <summary>Test hook (no endpoint sets it): marks a day of the user with this phone paid.</summary>
    public void SetPaid(string phone, string clzId)
    {
        lock (this) Paid(phone).Add(clzId.ToLowerInvariant());
    }

    /// <summary>Test hook: the code last sent to this phone (also printed on the console), or null.</summary>
    public string CodeFor(string phone)
    {
        lock (this) return _codes.GetValueOrDefault(phone);
    }

    public User UserOf(string token, string uid) =>
        _byToken.TryGetValue(token ?? "", out var u) && (string.IsNullOrEmpty(uid) || uid == u.Uid.ToString()) ? u : null;

    public IEnumerable<(string, Func<Req, object>)> Routes() => new (string, Func<Req, object>)[]
    {
        ("user/anon/getDictionaryById", r => _data["dictionary"]?[r.P("id") ?? ""] is JsonNode d
            ? Ok(new { dicComment = (string)d["dicComment"], dicValue = (string)d["dicValue"] }) : Err("没有该字典项")),
        ("user/anon/getVerificationCode", SendCode),
        ("user/vcode/register", r =>
        {
            string phone = r.P("phone") ?? "";
            if (!_codes.TryGetValue(phone, out var code) || code != r.P("verificationCode")) return Err("验证码错误");
            _codes.Remove(phone);
            return Login(phone);
        }),
        ("user/anon/check/loginOrRegister", r => string.IsNullOrEmpty(r.P("accessToken"))
            ? Err("一键登录失败") : Login(string.IsNullOrEmpty(r.P("phone")) ? (string)_data["fastLoginPhone"] : r.P("phone"))),
        ("user/getUseInfoByUid", r => Ok(UserInfo(r.User))),
        ("user/updateUserInfo", r =>
        {
            var u = r.User;
            u.Alias = r.P("alias") ?? u.Alias;
            u.Birthday = long.TryParse(r.P("birthday"), out long b) ? b : u.Birthday;
            u.Sex = int.TryParse(r.P("sex"), out int s) ? s : u.Sex;
            u.HeadThumb = r.P("headThumb") ?? u.HeadThumb;
            u.UpdateTime = Now;
            return Ok();
        }),
        ("common/anon/file/fileUpload", Upload),
        ("book/getLevelInfo", r => Course(r.P("typeId")) is JsonNode c
            ? Ok(Levels(c).Select(l => new { imgUrl = $"{r.Host}img/level{(int)l["levelNum"]}.png", level = (string)l["level"] }).ToArray())
            : Err("没有该课程")),
        ("book/getClassInfo", ClassInfo),
        ("book/getUserPeaNum", r => Ok(new { num = r.User.Cls.Values.Sum(c => (int)c["u_cls_coin_can_get"]) })),
        ("book/findAllByLevel", FindAllByLevel),
        ("book/getStudyProcess", r => Ok(_data["categories"].AsArray().Select(c => Process(r.User, (string)c["name"],
            id => c["prefix"] is JsonNode p && id.StartsWith((string)p, StringComparison.OrdinalIgnoreCase))).ToArray())),
        ("book/getStudyReport", r => Day(r.P("clzId")) is JsonNode d
            ? Ok(new[] { Process(r.User, (string)d["className"], id => id.Equals((string)d["clzId"], StringComparison.OrdinalIgnoreCase)) })
            : Err("没有该课程")),
        ("das/getClassProgress", r => Ok(new
        {
            cls = r.User.Cls.Values.Select(c => WithUid(c, r.User)).ToArray(),
            ch = r.User.Ch.Values.Select(c => WithUid(c, r.User)).ToArray()
        })),
        ("das/updateClassProgress", r =>
        {
            if (Parse(r.P("data")) is not JsonObject data) return Err("数据格式错误");
            foreach (var row in Rows(data["cls"])) r.User.Cls[Key(row, "u_cls_id")] = Typed(row, ClsFields);
            foreach (var row in Rows(data["ch"])) r.User.Ch[Key(row, "u_cls_id") + "/" + Key(row, "u_ch_id")] = Typed(row, ChFields);
            return Ok();
        }),
        ("das/uploadClassStudyLog", r =>
        {
            if (Parse(r.P("data")) is not JsonObject data) return Err("数据格式错误");
            r.User.LogCls.AddRange(Rows(data["cls"]).Select(n => n.DeepClone()));
            r.User.LogCh.AddRange(Rows(data["ch"]).Select(n => n.DeepClone()));
            r.User.LogErrs.AddRange(Rows(data["errs"]).Select(n => n.DeepClone()));
            return Ok();
        }),
        ("common/anon/mytApp/checkAppUpdate", CheckAppUpdate),
        ("common/anon/mytApp/checkModelForApp", r => Ok(new { status = (bool)_data["appVerify"] })),
        ("book/anon/getUserAgreement", r =>
        {
            var a = _data["agreement"];
            return Ok(new { id = (int)a["id"], title = (string)a["title"], content = (string)a["content"], version = (int)a["version"], platForm = r.P("platForm") ?? "u3d" });
        }),
        ("common/static/addDeviceCode", r =>
        {
            if (string.IsNullOrEmpty(r.P("deviceCode"))) return Err("缺少设备码");
            _deviceCodes.Add(r.P("deviceCode"));
            return Ok();
        }),
        ("book/anon/receiveClientMessage", r =>
        {
            _clientMessages++;
            return Ok();
        }),
        ("book/getPayments", r =>
        {
            if (Course(r.P("typeId")) is not JsonNode c) return Err("没有该课程");
            int paid = Levels(c).SelectMany(l => l["days"].AsArray()).Count(d => !(bool)d["free"] && Paid(r.User.Phone).Contains((string)d["clzId"]));
            return Ok(new { uid = r.User.Uid, className = (string)c["name"], classNum = paid, isPay = paid > 0 ? 1 : 0 });
        }),
        // No payment provider stands behind it: the order is made and stays unpaid.
        ("pay/buyGoods", r => Ok(new { orderInfo = JsonSerializer.Serialize(new { orderId = $"order{++_orders}", map = r.P("map"), channel = r.P("channel"), state = "unpaid" }) })),
    };

    // Answers: "info" present only when the reply class declares it.
    private static object Ok(object info = null) =>
        info == null ? new { result = 1, description = "成功", systemTime = Now } : new { result = 1, description = "成功", systemTime = Now, info };

    private static object Err(string description) => new { result = 0, description, systemTime = Now };

    private object SendCode(Req r)
    {
        string phone = r.P("phone") ?? "";
        if (phone.Length != 11 || !phone.All(char.IsAsciiDigit)) return Err("手机号码格式不对");
        string code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        _codes[phone] = code;
        Console.WriteLine($"verification code for {phone}: {code}");
        return Ok();
    }

    private object Login(string phone)
    {
        if (!_byPhone.TryGetValue(phone, out var u))
            _byPhone[phone] = u = new User { Uid = 10001 + _byPhone.Count, Phone = phone, CreateTime = Now, UpdateTime = Now };
        if (u.Token != null) _byToken.Remove(u.Token);
        u.Token = Guid.NewGuid().ToString("N");
        _byToken[u.Token] = u;
        return Ok(new { uid = u.Uid, token = u.Token, phone, needComplementInfo = u.Alias == "" ? 1 : 0, userInfo = UserInfo(u) });
    }

    private static object UserInfo(User u) => new
    {
        birthday = u.Birthday, headThumb = u.HeadThumb, uid = u.Uid, id = u.Uid, alias = u.Alias, name = u.Alias,
        sex = u.Sex, phone = u.Phone, token = u.Token, createTime = u.CreateTime, updateTime = u.UpdateTime, status = 1
    };

    private object Upload(Req r)
    {
        if (r.File == null || r.File.Length == 0) return Err("没有文件");
        string ext = Path.GetExtension(r.File.FileName).ToLowerInvariant(), name = Guid.NewGuid().ToString("N") + (ext == "" ? ".png" : ext);
        using var ms = new MemoryStream();
        r.File.CopyTo(ms);
        Files[name] = ms.ToArray();
        return new { result = 1, description = "成功", systemTime = Now, original = r.File.FileName, state = "SUCCESS", title = name, url = $"{r.Host}file/{name}" };
    }

    private object ClassInfo(Req r)
    {
        string level = r.P("level");
        var course = Course(r.P("typeId"));
        var lv = course == null ? null : Levels(course).FirstOrDefault(l => (string)l["level"] == level);
        if (lv == null) return Err($"没有该阶段：{level}");
        var local = new Dictionary<string, int>(); // what the app has: class id -> version (clazzRecord)
        foreach (var rec in Rows(Parse(r.P("clazzRecord")))) local[Key(rec, "classId")] = (int?)Num(rec["classVersion"]) ?? -1;
        int Update(string id, int version) => local.TryGetValue(id, out int v) && v >= 0 && v < version ? 1 : 0;

        var days = new List<object>();
        bool prevDone = true, currentSet = false;
        int i = 0;
        foreach (var d in lv["days"].AsArray())
        {
            string id = (string)d["clzId"], cover = $"{r.Host}img/{id}.png";
            int version = (int?)d["version"] ?? 1;
            bool done = r.User.Cls.TryGetValue(id, out var p) && (int)p["u_cls_is_comp"] != 0, free = (bool)d["free"];
            bool current = !done && !currentSet;
            currentSet |= current;
            i++;
            days.Add(new
            {
                classCover = cover, classGameEngineType = "U3D", classId = (int)d["classId"], className = (string)d["className"],
                classResType = "zip", classType = (string)d["classType"], classVersion = version, clzId = id, currentDay = current,
                day = i, description = (string)d["description"], exercise = false, exerciseStatus = 0, expand = false, free,
                imgUrl = cover, isPay = Paid(r.User.Phone).Contains(id) ? 1 : 0, isUpdate = Update(id, version), lessions = i,
                minSuportVersion = 0, num = i, pkgName = "com.selsatix.lesson." + id, playType = 0,
                resUrl = $"{r.Host}res/{id}_v{version}.zip", sortNo = i, state = done ? 2 : prevDone ? 1 : 0,
                title = (string)d["className"], updateTime = _started, levelNum = (int)lv["levelNum"], week = 1
            });
            prevDone = done;
        }
        var cm = _data["common"];
        string cid = (string)cm["clzId"];
        int cv = (int)cm["version"];
        var common = new
        {
            classCover = "", classGameEngineType = "U3D", classId = 0, className = (string)cm["className"], classResType = "zip",
            classVersion = cv, description = (string)cm["className"], free = true, isPay = 1, isUpdate = Update(cid, cv), lessions = 0,
            minSuportVersion = 0, pkgName = "com.selsatix.lesson." + cid, playType = 0, resUrl = $"{r.Host}res/{cid}_v{cv}.zip",
            title = (string)cm["className"], updateTime = _started
        };
        return Ok(new
        {
            levels = new { level, levelNum = (int)lv["levelNum"], startTime = _started, type = (int)course["typeId"], dayList = days },
            commonList = new[] { common }
        });
    }

    private object FindAllByLevel(Req r)
    {
        string level = r.P("level"), type = r.P("classType") ?? "";
        var lv = _data["courses"].AsArray().SelectMany(Levels).FirstOrDefault(l => (string)l["level"] == level &&
            l["days"].AsArray().Any(d => string.Equals((string)d["classType"], type, StringComparison.OrdinalIgnoreCase)));
        if (lv == null) return Err($"没有该阶段：{level}");
        return Ok(lv["days"].AsArray().Select((d, i) => new[]
        {
            new
            {
                id = (long)(int)d["classId"], pid = 0L, clzId = (long)(int)d["classId"], studyGoalSeq = i + 1, studySuggestContent = "",
                studyGoalContent = (string)d["className"], studyPointsContent = (string)d["description"], studyStageGoalContent = level,
                status = r.User.Cls.TryGetValue((string)d["clzId"], out var p) && (int)p["u_cls_is_comp"] != 0 ? 1 : 0
            }
        }).ToArray());
    }

    /// <summary>One study-history panel from the uploaded progress and logs of the classes that <paramref name="has"/> picks.</summary>
    private static object Process(User u, string name, Func<string, bool> has) => new
    {
        upTime = Now,
        className = name,
        types = new[]
        {
            new { num = u.Cls.Values.Count(c => has((string)c["u_cls_id"]) && (int)c["u_cls_is_comp"] != 0), type = "完成课程" },
            new { num = u.LogCh.Where(n => has(Key(n, "u_cls_id"))).Select(n => Key(n, "u_cls_id") + "/" + Key(n, "u_ch_id")).Distinct().Count(), type = "学习环节" },
            new { num = u.LogErrs.Count(n => has(Key(n, "u_cls_id"))), type = "答错题目" }
        },
        day = u.LogCls.Where(n => has(Key(n, "u_cls_id")))
            .Select(n => DateTimeOffset.FromUnixTimeMilliseconds(Num(n["u_be_start_time"]) ?? 0).UtcDateTime.Date).Distinct().Count()
    };

    private JsonNode Course(string typeId) => _data["courses"].AsArray().FirstOrDefault(c => ((int)c["typeId"]).ToString() == typeId);

    private static IEnumerable<JsonNode> Levels(JsonNode course) => course["levels"].AsArray();

    private JsonNode Day(string clzId) => _data["courses"].AsArray().SelectMany(Levels).SelectMany(l => l["days"].AsArray())
        .FirstOrDefault(d => string.Equals((string)d["clzId"], clzId, StringComparison.OrdinalIgnoreCase));

    private HashSet<string> Paid(string phone) => _paid.TryGetValue(phone, out var s) ? s : _paid[phone] = new HashSet<string>();

    private static Dictionary<string, object> WithUid(Dictionary<string, object> row, User u) => new(row) { ["uid"] = u.Uid };

    private static JsonNode Parse(string json)
    {
        try { return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json); }
        catch (JsonException) { return null; }
    }

    private static IEnumerable<JsonNode> Rows(JsonNode array) => array is JsonArray a ? a.OfType<JsonObject>() : Enumerable.Empty<JsonNode>();

    /// <summary>A value as text, whether the app sent it as a string or a number.</summary>
    private static string Text(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToJsonString() ?? "";

    private static long? Num(JsonNode n) => long.TryParse(Text(n), out long l) ? l : null;

    private static string Key(JsonNode row, string field) => Text(row[field]).ToLowerInvariant();

    /// <summary>An uploaded row with each field turned into the type that the app's ClsInfo/ChInfo declare.</summary>
    private static Dictionary<string, object> Typed(JsonNode row, (string Name, char Kind)[] fields) => fields.ToDictionary(f => f.Name, f => f.Kind switch
    {
        'i' => (object)(int)(Num(row[f.Name]) ?? 0), 'l' => Num(row[f.Name]) ?? 0L, _ => f.Name.EndsWith("_id") ? Key(row, f.Name) : Text(row[f.Name])
    });

    private object CheckAppUpdate(Req r)
    {
        var a = _data["app"];
        int latest = (int)a["appVersion"];
        bool need = int.TryParse(r.P("client_version"), out int mine) && mine < latest;
        return Ok(new
        {
            id = (int)a["id"], appName = (string)a["appName"], pkgName = (string)a["pkgName"], appSize = (long)a["appSize"], appVersion = latest,
            downloadUrl = (string)a["downloadUrl"], coverUrl = "", uploadUser = 0, updateTime = _started, status = 1, content = (string)a["content"],
            forceUpdate = (int)a["forceUpdate"], payCloseVersion = 0, appChannel = 0, openSubject = "", showSubjectTime = 0L,
            fullUrl = $"{r.Host}res/{(string)a["downloadUrl"]}", needUpdate = need
        });
    }
}
