// Stand-in for the cloud storage server used by the client's tests and local runs.
//
// The real server cannot be had here. This small ASP.NET Core (Kestrel) program answers the
// requests the client sends (see README.md beside this file and ../../../shared/SERVER.md) from
// its own data on disk: accounts from accounts.txt, each account's files in a folder, a change
// journal, devices and shares in small text files (see Store.cs). It listens on 127.0.0.1:443
// (TLS) and 127.0.0.1:8080 (plain http) and serves every host name alike.
//
// Environment: CLOUD_STANDIN_DATA (data folder, default /var/lib/cloud-standin),
// CLOUD_STANDIN_BIND (127.0.0.1), CLOUD_STANDIN_HTTPS_PORT (443), CLOUD_STANDIN_HTTP_PORT (8080),
// a port of 0 turns that listener off; CLOUD_STANDIN_CERT / CLOUD_STANDIN_KEY (PEM files, default
// <data>/tls/server.pem and server.key).
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Http.Features;

namespace CloudStandin;

class Reply
{
    public int Status = 200;
    public string Type = "text/xml; charset=utf-8";
    public string Body = "";
    public string? File;         // send this file (Range honoured) instead of Body
    public string? Attachment;   // Content-Disposition file name
    public string? Cookie;       // Set-Cookie value
}

class Upload
{
    public string Temp = "";
    public int Next;          // the part number expected next
    public long LastStart;    // where the last part began, so that a resent last part replaces it
}

static class Program
{
    // One lock for all data: the client sends few requests, so requests simply take turns.
    static readonly object Gate = new object();
    static Store store = null!;
    static readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();   // sid -> account
    static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();     // web token -> account
    static readonly Dictionary<string, Upload> Uploads = new Dictionary<string, Upload>();    // account + path -> upload

    const string EmptyMd5 = "d41d8cd98f00b204e9800998ecf8427e";

    static string Env(string name, string fallback)
    {
        string? v = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(v) ? fallback : v;
    }

    public static void Main(string[] args)
    {
        string data = Env("CLOUD_STANDIN_DATA", "/var/lib/cloud-standin");
        store = new Store(data);
        IPAddress bind = IPAddress.Parse(Env("CLOUD_STANDIN_BIND", "127.0.0.1"));
        int httpsPort = int.Parse(Env("CLOUD_STANDIN_HTTPS_PORT", "443"));
        int httpPort = int.Parse(Env("CLOUD_STANDIN_HTTP_PORT", "8080"));
        string certFile = Env("CLOUD_STANDIN_CERT", Path.Combine(data, "tls", "server.pem"));
        string keyFile = Env("CLOUD_STANDIN_KEY", Path.Combine(data, "tls", "server.key"));

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.Configure<FormOptions>(o => { o.MultipartBodyLengthLimit = long.MaxValue; });
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.Limits.MaxRequestBodySize = null;
            if (httpPort > 0) k.Listen(bind, httpPort);
            if (httpsPort > 0)
            {
                if (System.IO.File.Exists(certFile) && System.IO.File.Exists(keyFile))
                {
                    var cert = X509Certificate2.CreateFromPemFile(certFile, keyFile);
                    k.Listen(bind, httpsPort, o => o.UseHttps(cert));
                }
                else
                {
                    Console.WriteLine("no certificate at {0}: https is off (run stubs/setup)", certFile);
                    httpsPort = 0;
                }
            }
        });
        var app = builder.Build();
        app.Run(Handle);
        Console.WriteLine("cloud storage stand-in: data {0}, https port {1}, http port {2}", data, httpsPort, httpPort);
        app.Run();
    }

    static async Task Handle(HttpContext ctx)
    {
        HttpRequest req = ctx.Request;
        string path = req.Path.Value ?? "";
        var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var kv in req.Query) p[kv.Key] = kv.Value.Count > 0 ? kv.Value[0] ?? "" : "";
        byte[]? part = null;
        bool partTooBig = false;
        string body = "";
        if (req.HasFormContentType)
        {
            IFormCollection form = await req.ReadFormAsync();
            foreach (var kv in form)
                if (!p.ContainsKey(kv.Key)) p[kv.Key] = kv.Value.Count > 0 ? kv.Value[0] ?? "" : "";
            if (form.Files.Count > 0)
            {
                IFormFile f = form.Files[0];
                if (f.Length > store.UploadLimit()) partTooBig = true;
                else
                {
                    var ms = new MemoryStream();
                    await f.CopyToAsync(ms);
                    part = ms.ToArray();
                }
            }
        }
        else if (HttpMethods.IsPost(req.Method))
        {
            using (var reader = new StreamReader(req.Body, Encoding.UTF8)) body = await reader.ReadToEndAsync();
        }

        Reply reply;
        lock (Gate)
        {
            try
            {
                reply = Dispatch(ctx, path, p, part, partTooBig, body);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error in {0}: {1}", path, ex);
                reply = Xml("-1", "", ex.Message);
                reply.Status = 500;
            }
        }
        Console.WriteLine("{0} {1} {2}{3} -> {4}", DateTime.Now.ToString("HH:mm:ss"), req.Method, path,
            p.TryGetValue("act", out string? act) ? " act=" + act : "", reply.Status);
        await Send(ctx, reply);
    }

    static async Task Send(HttpContext ctx, Reply r)
    {
        HttpResponse res = ctx.Response;
        if (r.Cookie != null) res.Headers.Append("Set-Cookie", r.Cookie);
        if (r.File == null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(r.Body);
            res.StatusCode = r.Status;
            res.ContentType = r.Type;
            res.ContentLength = bytes.Length;
            await res.Body.WriteAsync(bytes);
            return;
        }
        FileStream fs;
        try { fs = System.IO.File.OpenRead(r.File); }
        catch (IOException) { res.StatusCode = 404; return; }
        using (fs)
        {
            long size = fs.Length, start = 0, end = size - 1;
            bool partial = false;
            string range = ctx.Request.Headers.Range.ToString().Trim();
            if (range.StartsWith("bytes=") && !range.Contains(','))
            {
                string[] be = range.Substring(6).Split('-');
                if (be.Length == 2 && long.TryParse(be[0], out start))
                {
                    if (long.TryParse(be[1], out long e)) end = Math.Min(e, size - 1);
                    partial = true;
                }
                else if (be.Length == 2 && be[0] == "" && long.TryParse(be[1], out long suffix))
                {
                    start = Math.Max(0, size - suffix);
                    partial = true;
                }
                if (partial && (start >= size || start > end))
                {
                    res.StatusCode = 416;
                    res.Headers.ContentRange = "bytes */" + size;
                    return;
                }
            }
            res.StatusCode = partial ? 206 : 200;
            res.ContentType = "application/octet-stream";
            res.ContentLength = end - start + 1;
            if (partial) res.Headers.ContentRange = "bytes " + start + "-" + end + "/" + size;
            if (r.Attachment != null) res.Headers.ContentDisposition = "attachment; filename=\"" + r.Attachment + "\"";
            fs.Position = start;
            long left = end - start + 1;
            byte[] buffer = new byte[81920];
            while (left > 0)
            {
                int n = await fs.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, left));
                if (n <= 0) break;
                await res.Body.WriteAsync(buffer.AsMemory(0, n));
                left -= n;
            }
        }
    }

    static Reply Xml(string code, string inner = "", string message = "")
    {
        return new Reply
        {
            Body = "<spaceapi><actionresult><resultcode>" + code + "</resultcode>" +
                   (message == "" ? "<message/>" : "<message>" + X(message) + "</message>") +
                   "</actionresult>" + inner + "</spaceapi>"
        };
    }

    static Reply Status(int status, string code, string message)
    {
        Reply r = Xml(code, "", message);
        r.Status = status;
        return r;
    }

    static string X(string? s) => SecurityElement.Escape(s ?? "") ?? "";

    static Reply Dispatch(HttpContext ctx, string path, Dictionary<string, string> p, byte[]? part, bool partTooBig, string body)
    {
        string P(string name) => p.TryGetValue(name, out string? v) ? v : "";

        if (path.StartsWith("/cloud/update/"))
            return UpdateFile(Uri.UnescapeDataString(path.Substring("/cloud/update/".Length)));
        if (path == "/cloud/validatepcclient.jsp")
            return WebPage(P("token"), P("path"));
        if (path != "/cloud/xml" && path != "/cloud/filedownload" && path != "/cloud/pcclienttoken")
            return new Reply { Status = 404, Type = "text/plain", Body = "not found" };

        string act = P("act");
        if (path == "/cloud/xml")
        {
            switch (act)
            {
                case "login": return Login(P("username"), P("password"));
                case "uploadlimit": return Xml("0", "<upload><filesizemax>" + store.UploadLimit() + "</filesizemax></upload>");
                case "clientversion": return ClientVersion(ctx.Request);
                case "messagelist": return MessageList();
                case "eventlog":
                    Console.WriteLine("{0} eventlog uuid={1} event={2}", DateTime.Now.ToString("HH:mm:ss"), P("uuid"), P("event"));
                    return Xml("0");
            }
        }

        // Everything else needs a session: the sid parameter, else the CLOUDSID cookie.
        string sid = P("sid");
        if (sid == "") sid = ctx.Request.Cookies["CLOUDSID"] ?? "";
        if (!Sessions.TryGetValue(sid, out string? name))
        {
            if (path == "/cloud/filedownload") return new Reply { Status = 401, Type = "text/plain", Body = "session not found" };
            return Xml(act == "uploaditem" ? "50204" : "50021", "", "session not found");
        }
        Account a = store.Get(name);
        store.Scan(a);

        if (path == "/cloud/filedownload")
        {
            string? lp = LPath.Norm(P("path"));
            if (lp == null || !a.State.TryGetValue(lp, out Entry? e) || e.Dir)
                return new Reply { Status = 404, Type = "text/plain", Body = "no such file" };
            return new Reply { File = store.Disk(a, lp) };
        }
        if (path == "/cloud/pcclienttoken")
        {
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = a.Name;
            return Xml("0", "<token>" + token + "</token>");
        }

        switch (act)
        {
            case "storageinfo": return Xml("0", UserXml(a));
            case "createdevice": return CreateDevice(a, P("devicename"));
            case "deletedevice": return DeleteDevice(a, P("devicename"));
            case "renamedevice": return RenameDevice(a, P("deviceid"), P("devicename"));
            case "iteminfo": return ItemInfo(a, P("path"));
            case "itemlist": return ItemList(a, P("parentpath"), P("start"), P("count"));
            case "synccheckfolders": return SyncCheckFolders(a, P("deviceid"), P("lastsyncdate"), P("parentpath"));
            case "synccheckfiles": return SyncCheckFiles(a, P("deviceid"), P("lastsyncdate"), P("parentpath"));
            case "checkchange": return CheckChange(a, P("checkdatetime"));
            case "uploaditem": return UploadItem(a, p, part, partTooBig);
            case "move": return Move(a, P("srclist"), body, P("destdir"));
            case "rename": return Rename(a, P("path"), P("newname"));
            case "mkdir": return MkDir(a, P("dstpath"));
            case "mkfile": return MkFile(a, P("path"), P("md5"));
            case "retrievesharelist": return ShareList(a, P("itemid"));
            case "addshare": return AddShare(a, P("itemid"), P("email"), P("permission"));
            case "deleteshare": return DeleteShare(a, P("itemid"), P("email"));
        }
        return Xml("-1", "", "unknown act: " + act);
    }

    // ---- account and devices ----

    static string UserXml(Account a)
    {
        return "<user><email>" + X(a.Name) + "</email><accountquota>" + store.Quota(a) + "</accountquota><storageusage>" +
               store.Used(a) + "</storageusage></user>";
    }

    static Reply Login(string username, string password)
    {
        string? name = store.CheckLogin(username, password);
        if (name == null) return Xml("50001", "", "bad user name or password");
        Account a = store.Get(name);
        store.Scan(a);
        string sid = Guid.NewGuid().ToString("N");
        Sessions[sid] = a.Name;
        Reply r = Xml("0", "<session><sid>" + sid + "</sid><updatedate>" + store.Stamp() + "</updatedate></session>" + UserXml(a));
        r.Cookie = "CLOUDSID=" + sid + "; path=/";
        return r;
    }

    static Reply CreateDevice(Account a, string deviceName)
    {
        if (deviceName.Trim() == "" || deviceName.Contains('\t') || deviceName.Contains('\n')) return Xml("-1", "", "bad device name");
        if (a.Devices.Any(d => string.Equals(d[1], deviceName, StringComparison.OrdinalIgnoreCase)))
            return Xml("50006", "", "device name taken");
        string id = Guid.NewGuid().ToString("N");
        a.Devices.Add(new[] { id, deviceName });
        store.SaveDevices(a);
        return Xml("0", "<device><deviceid>" + id + "</deviceid></device>");
    }

    static Reply DeleteDevice(Account a, string deviceName)
    {
        if (a.Devices.RemoveAll(d => string.Equals(d[1], deviceName, StringComparison.OrdinalIgnoreCase)) == 0)
            return Xml("50007", "", "device not found");
        store.SaveDevices(a);
        return Xml("0");
    }

    static Reply RenameDevice(Account a, string deviceId, string deviceName)
    {
        string[]? device = a.Devices.FirstOrDefault(d => d[0] == deviceId);
        if (device == null) return Xml("50007", "", "device not found");
        if (deviceName.Trim() == "" || deviceName.Contains('\t') || deviceName.Contains('\n')) return Xml("-1", "", "bad device name");
        if (a.Devices.Any(d => d != device && string.Equals(d[1], deviceName, StringComparison.OrdinalIgnoreCase)))
            return Xml("50006", "", "device name taken");
        device[1] = deviceName;
        store.SaveDevices(a);
        return Xml("0");
    }

    // ---- items and changes ----

    static string Item(Account a, string path, bool dir, long size, string md5, string date, string status)
    {
        return "<clouditem><id>" + store.Id(a, path) + "</id><name>" + X(LPath.Name(path)) + "</name><logicalpath>" + X(path) +
               "</logicalpath><structuraltype>" + (dir ? "FOLDER" : "FILE") + "</structuraltype><availability>YES</availability><md5code>" +
               (dir ? "" : md5) + "</md5code><updatedate>" + date + "</updatedate><filesize>" + (dir ? 0 : size) + "</filesize><status>" +
               status + "</status></clouditem>";
    }

    static string Item(Account a, string path, Entry e) => Item(a, path, e.Dir, e.Size, e.Md5, e.Date, "NORMAL");

    static string Deleted(Account a, Change c) => Item(a, c.Path, c.Dir, c.Size, c.Md5, c.Time, "DELETE");

    static List<Change> ChangesSince(Account a, string since)
    {
        return a.Journal.Where(c => since == "" || string.CompareOrdinal(c.Time, since) > 0).ToList();
    }

    static Reply ItemInfo(Account a, string path)
    {
        string? lp = LPath.Norm(path);
        if (lp == null || !a.State.TryGetValue(lp, out Entry? e)) return Xml("50202", "", "item not found");
        return Xml("0", Item(a, lp, e));
    }

    static Reply ItemList(Account a, string parentPath, string start, string count)
    {
        string? folder = LPath.Norm(parentPath);
        if (folder == null || !a.State.TryGetValue(folder, out Entry? f) || !f.Dir) return Xml("50202", "", "folder not found");
        int.TryParse(start, out int skip);
        int.TryParse(count, out int take);
        var children = a.State.Keys.Where(k => LPath.Parent(k) == folder).OrderBy(k => k, StringComparer.Ordinal).Skip(Math.Max(0, skip)).ToList();
        if (take > 0) children = children.Take(take).ToList();
        var sb = new StringBuilder("<session><updatedate>" + store.Stamp() + "</updatedate></session><clouditems>");
        foreach (string k in children) sb.Append(Item(a, k, a.State[k]));
        return Xml("0", sb.Append("</clouditems>").ToString());
    }

    static bool DeviceKnown(Account a, string deviceId) => a.Devices.Any(d => d[0] == deviceId);

    static Reply SyncCheckFolders(Account a, string deviceId, string since, string parentPath)
    {
        if (!DeviceKnown(a, deviceId)) return Xml("50007", "", "device not found");
        string top = LPath.Norm(parentPath) ?? LPath.Root;
        var folders = new SortedDictionary<string, Change>(StringComparer.Ordinal);   // folder -> its latest change
        foreach (Change c in ChangesSince(a, since))
        {
            if (!LPath.Under(c.Path, top)) continue;
            if (c.Dir) folders[c.Path] = c;
            string? parent = LPath.Parent(c.Path);
            if (parent != null && LPath.Under(parent, top) && !folders.ContainsKey(parent))
                folders[parent] = new Change { Time = c.Time, Kind = "changed", Dir = true, Path = parent };
        }
        if (folders.Count == 0) return Xml("-1", "", "no change");
        var sb = new StringBuilder("<session><updatedate>" + store.Stamp() + "</updatedate></session><clouditems>");
        foreach (var kv in folders)
        {
            if (a.State.TryGetValue(kv.Key, out Entry? e) && e.Dir) sb.Append(Item(a, kv.Key, e));
            else sb.Append(Deleted(a, kv.Value));
        }
        return Xml("0", sb.Append("</clouditems>").ToString());
    }

    static Reply SyncCheckFiles(Account a, string deviceId, string since, string parentPath)
    {
        if (!DeviceKnown(a, deviceId)) return Xml("50007", "", "device not found");
        string folder = LPath.Norm(parentPath) ?? LPath.Root;
        var files = new SortedDictionary<string, Change>(StringComparer.Ordinal);   // file -> its latest change
        foreach (Change c in ChangesSince(a, since))
            if (!c.Dir && LPath.Parent(c.Path) == folder) files[c.Path] = c;
        var sb = new StringBuilder("<session><updatedate>" + store.Stamp() + "</updatedate></session><clouditems>");
        foreach (var kv in files)
        {
            if (a.State.TryGetValue(kv.Key, out Entry? e) && !e.Dir) sb.Append(Item(a, kv.Key, e));
            else sb.Append(Deleted(a, kv.Value.Kind == "deleted" ? kv.Value : new Change { Time = kv.Value.Time, Path = kv.Key }));
        }
        return Xml("0", sb.Append("</clouditems>").ToString());
    }

    static Reply CheckChange(Account a, string since)
    {
        var deleted = new SortedDictionary<string, bool>(StringComparer.Ordinal);   // path -> is a folder
        var updated = new SortedSet<string>(StringComparer.Ordinal);
        foreach (Change c in ChangesSince(a, since))
        {
            if (c.Kind == "deleted" && !a.State.ContainsKey(c.Path)) deleted[c.Path] = c.Dir;
            if (c.Kind != "deleted" && a.State.ContainsKey(c.Path)) updated.Add(c.Path);
        }
        // A client that has never checked has nothing to delete, and gets everything there is.
        if (since == "")
        {
            deleted.Clear();
            updated = new SortedSet<string>(a.State.Keys.Where(k => k != LPath.Root), StringComparer.Ordinal);
        }
        var sb = new StringBuilder("<storage><deletedlist>");
        foreach (var kv in deleted)
            sb.Append("<item><path>" + X(kv.Key) + "</path><isdir>" + (kv.Value ? "true" : "false") + "</isdir></item>");
        sb.Append("</deletedlist><updatedlist>");
        foreach (string k in updated)
        {
            Entry e = a.State[k];
            sb.Append("<item><path>" + X(k) + "</path><md5code>" + e.Md5 + "</md5code><isdir>" + (e.Dir ? "true" : "false") + "</isdir></item>");
        }
        return new Reply { Body = sb.Append("</updatedlist></storage>").ToString() };
    }

    // ---- changing files ----

    static Reply UploadItem(Account a, Dictionary<string, string> p, byte[]? part, bool partTooBig)
    {
        string? folder = LPath.Norm(p.GetValueOrDefault("path"));
        string fileName = p.GetValueOrDefault("filename") ?? "";
        if (folder == null || !LPath.GoodName(fileName)) return Xml("50204", "", "bad path or file name");
        if (!long.TryParse(p.GetValueOrDefault("filesize"), out long fileSize) ||
            !int.TryParse(p.GetValueOrDefault("partno"), out int partNo) ||
            !int.TryParse(p.GetValueOrDefault("totalpart"), out int totalPart))
            return Xml("50204", "", "bad filesize, partno or totalpart");
        if (partTooBig || fileSize > store.UploadLimit()) return Xml("50204", "", "file too large");
        part ??= new byte[0];

        string target = LPath.Join(folder, fileName);
        string key = a.Name + "\n" + target;
        Uploads.TryGetValue(key, out Upload? u);
        if (partNo == 1)
        {
            long existing = a.State.TryGetValue(target, out Entry? e) && !e.Dir ? e.Size : 0;
            if (store.Used(a) + fileSize - existing > store.Quota(a)) return Xml("50304", "", "over quota");
            if (u != null) File.Delete(u.Temp);   // part 1 again: start over
            string parts = Path.Combine(a.Folder, "parts");
            Directory.CreateDirectory(parts);
            u = new Upload { Temp = Path.Combine(parts, Guid.NewGuid().ToString("N")), Next = 1 };
            Uploads[key] = u;
        }
        if (u == null && partNo >= totalPart && a.State.TryGetValue(target, out Entry? done) &&
            done.Md5 == (p.GetValueOrDefault("newmd5") ?? "").ToLowerInvariant())
            return Xml("0");   // the last part again after the file was put in place
        if (u == null || (partNo != u.Next && partNo != u.Next - 1)) return Xml("50204", "", "part out of order");
        using (var fs = new FileStream(u.Temp, FileMode.OpenOrCreate, FileAccess.Write))
        {
            if (partNo == u.Next) u.LastStart = fs.Length;   // else: the last part again, it replaces itself
            fs.SetLength(u.LastStart);
            fs.Position = u.LastStart;
            fs.Write(part, 0, part.Length);
        }
        u.Next = partNo + 1;
        if (partNo < totalPart) return Xml("0");

        Uploads.Remove(key);
        string disk = store.Disk(a, target);
        try
        {
            if (Directory.Exists(disk)) throw new IOException("a folder has that name");
            Directory.CreateDirectory(Path.GetDirectoryName(disk)!);
            File.Move(u.Temp, disk, true);
        }
        catch (IOException ex)
        {
            File.Delete(u.Temp);
            return Xml("50204", "", ex.Message);
        }
        store.Scan(a);
        return Xml("0");
    }

    static bool Exists(string disk) => File.Exists(disk) || Directory.Exists(disk);

    static void MoveItem(string from, string to)
    {
        if (Directory.Exists(from)) Directory.Move(from, to);
        else File.Move(from, to);
    }

    // With an empty destdir the items are deleted; else they are moved into destdir, keeping their
    // names and leaving out any whose name is taken there ("exists ignore").
    static Reply Move(Account a, string srcList, string body, string destDir)
    {
        var sources = new List<string>(srcList.Split('\n'));
        sources.AddRange(WebUtility.UrlDecode(body).Split('\n'));
        string? dest = null;
        if (destDir != "")
        {
            dest = LPath.Norm(destDir);
            if (dest == null || !Directory.Exists(store.Disk(a, dest))) return Status(400, "-1", "destination folder not found");
        }
        foreach (string src in sources.Select(s => s.TrimEnd('\r')).Distinct())
        {
            string? lp = LPath.Norm(src);
            if (lp == null || lp == LPath.Root) continue;
            string disk = store.Disk(a, lp);
            if (dest == null)
            {
                if (Directory.Exists(disk)) Directory.Delete(disk, true);
                else if (File.Exists(disk)) File.Delete(disk);
            }
            else
            {
                string target = LPath.Join(dest, LPath.Name(lp));
                if (!Exists(disk) || Exists(store.Disk(a, target)) || LPath.Under(dest, lp)) continue;
                MoveItem(disk, store.Disk(a, target));
            }
        }
        store.Scan(a);
        return Xml("0");
    }

    static Reply Rename(Account a, string path, string newName)
    {
        string? lp = LPath.Norm(path);
        newName = newName.Substring(newName.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        if (lp == null || lp == LPath.Root || !LPath.GoodName(newName)) return Status(400, "-1", "bad path or name");
        string disk = store.Disk(a, lp);
        if (!Exists(disk)) return Status(404, "50202", "item not found");
        string target = LPath.Join(LPath.Parent(lp)!, newName);
        if (target == lp) return Xml("0");
        if (Exists(store.Disk(a, target))) return Status(409, "-1", "name taken");
        MoveItem(disk, store.Disk(a, target));
        store.Scan(a);
        return Xml("0");
    }

    static Reply MkDir(Account a, string path)
    {
        string? lp = LPath.Norm(path);
        if (lp == null) return Status(400, "-1", "bad path");
        string disk = store.Disk(a, lp);
        if (Directory.Exists(disk)) return Xml("0");
        if (File.Exists(disk)) return Status(409, "-1", "a file has that name");
        if (!Directory.Exists(store.Disk(a, LPath.Parent(lp)!))) return Status(400, "-1", "parent folder not found");
        Directory.CreateDirectory(disk);
        store.Scan(a);
        return Xml("0");
    }

    // A file whose content has the given MD5: empty, or a copy of a file the account has already.
    static Reply MkFile(Account a, string path, string md5)
    {
        string? lp = LPath.Norm(path);
        md5 = md5.Trim().ToLowerInvariant();
        if (lp == null || lp == LPath.Root) return Status(400, "-1", "bad path");
        string disk = store.Disk(a, lp);
        if (Directory.Exists(disk)) return Status(409, "-1", "a folder has that name");
        string? source = null;
        if (md5 != EmptyMd5)
        {
            source = a.State.Where(kv => !kv.Value.Dir && kv.Value.Md5 == md5).Select(kv => kv.Key).FirstOrDefault();
            if (source == null) return Status(404, "50202", "no file with that md5");
            if (source == lp) return Xml("0");
        }
        try { Directory.CreateDirectory(Path.GetDirectoryName(disk)!); }
        catch (IOException) { return Status(409, "-1", "a file is in the way"); }
        if (source == null) File.WriteAllBytes(disk, new byte[0]);
        else File.Copy(store.Disk(a, source), disk, true);
        store.Scan(a);
        return Xml("0");
    }

    // ---- shares ----

    static bool ItemExists(Account a, string id) => a.PathOfId.TryGetValue(id, out string? lp) && a.State.ContainsKey(lp);

    static Reply ShareList(Account a, string itemId)
    {
        if (!ItemExists(a, itemId)) return Xml("-1", "", "item not found");
        var shares = a.Shares.Where(s => s[0] == itemId).ToList();
        var sb = new StringBuilder("<shareelist><total>" + shares.Count + "</total></shareelist><sharees>");
        foreach (string[] s in shares) sb.Append("<sharee><email>" + X(s[2]) + "</email><permission>" + s[1] + "</permission></sharee>");
        return Xml("0", sb.Append("</sharees>").ToString());
    }

    static Reply AddShare(Account a, string itemId, string email, string permission)
    {
        permission = permission.Trim().ToUpperInvariant().Replace("/", "");
        email = email.Trim();
        if (!ItemExists(a, itemId)) return Xml("-1", "", "item not found");
        if (email == "" || email.Contains('\t') || email.Contains('\n') || (permission != "R" && permission != "RW"))
            return Xml("-1", "", "bad email or permission");
        a.Shares.RemoveAll(s => s[0] == itemId && string.Equals(s[2], email, StringComparison.OrdinalIgnoreCase));
        a.Shares.Add(new[] { itemId, permission, email });
        store.SaveShares(a);
        return Xml("0");
    }

    static Reply DeleteShare(Account a, string itemId, string email)
    {
        if (!ItemExists(a, itemId)) return Xml("-1", "", "item not found");
        a.Shares.RemoveAll(s => s[0] == itemId && string.Equals(s[2], email.Trim(), StringComparison.OrdinalIgnoreCase));
        store.SaveShares(a);
        return Xml("0");
    }

    // ---- update, messages, web page ----

    static Dictionary<string, string> ReadVersionFile()
    {
        var v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string file = Path.Combine(store.Data, "update", "version.txt");
        if (!File.Exists(file)) return v;
        foreach (string line in File.ReadAllLines(file))
        {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith("#")) v[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
        return v;
    }

    // The reply is URL-encoded whole: the client URL-decodes it before parsing.
    static Reply ClientVersion(HttpRequest req)
    {
        var v = ReadVersionFile();
        string file = v.GetValueOrDefault("file") ?? "";
        string version = v.GetValueOrDefault("version") ?? "";
        string interval = v.GetValueOrDefault("interval") ?? "60";
        string disk = Path.Combine(store.Data, "update", file);
        bool offer = version != "" && LPath.GoodName(file) && File.Exists(disk);
        string url = "", md5 = "";
        if (offer)
        {
            url = v.GetValueOrDefault("url") ?? req.Scheme + "://" + req.Host + "/cloud/update/" + Uri.EscapeDataString(file);
            md5 = Store.Md5File(disk);
        }
        string xml = "<spaceapi><actionresult><resultcode>0</resultcode><message/></actionresult><clientversion><version>" + X(offer ? version : "") +
                     "</version><url>" + X(url) + "</url><effective>" + (offer ? "Y" : "N") + "</effective><forceupgrade>" +
                     (offer && (v.GetValueOrDefault("forceupgrade") ?? "N").ToUpperInvariant() == "Y" ? "Y" : "N") +
                     "</forceupgrade><md5>" + md5 + "</md5><interval>" + X(interval) + "</interval></clientversion></spaceapi>";
        return new Reply { Type = "text/plain; charset=utf-8", Body = WebUtility.UrlEncode(xml) };
    }

    static Reply UpdateFile(string file)
    {
        string disk = Path.Combine(store.Data, "update", file);
        if (!LPath.GoodName(file) || !File.Exists(disk)) return new Reply { Status = 404, Type = "text/plain", Body = "not found" };
        return new Reply { File = disk, Attachment = file };
    }

    static Reply MessageList()
    {
        var sb = new StringBuilder("<spaceapi><actionresult><resultcode>0</resultcode><message/></actionresult><cloudmessage><list>");
        string file = Path.Combine(store.Data, "messages.txt");
        if (File.Exists(file))
        {
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split('|', 3);
                if (f.Length < 2 || line.TrimStart().StartsWith("#")) continue;
                sb.Append("<item><resultcode>" + X(f[0].Trim()) + "</resultcode><messageen>" + X(f[1]) + "</messageen><messagecn>" +
                          X(f.Length > 2 ? f[2] : "") + "</messagecn></item>");
            }
        }
        sb.Append("</list></cloudmessage></spaceapi>");
        return new Reply { Type = "text/plain; charset=utf-8", Body = WebUtility.UrlEncode(sb.ToString()) };
    }

    // The page a one-use token from /cloud/pcclienttoken opens: the items of a folder.
    static Reply WebPage(string token, string path)
    {
        if (!Tokens.Remove(token, out string? name))
            return new Reply { Status = 403, Type = "text/html; charset=utf-8", Body = "<html><body><h1>403 Forbidden</h1><p>Unknown or used token.</p></body></html>" };
        Account a = store.Get(name);
        store.Scan(a);
        string? folder = LPath.Norm(path == "" ? LPath.Root : path);
        if (folder != null && a.State.TryGetValue(folder, out Entry? e) && !e.Dir) folder = LPath.Parent(folder);
        var sb = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Cloud Storage</title></head><body>");
        sb.Append("<h1>Cloud Storage \u2013 signed in as " + X(a.Name) + "</h1>");
        if (folder == null || !a.State.ContainsKey(folder))
            sb.Append("<p>" + X(path) + " was not found.</p>");
        else
        {
            sb.Append("<h2>" + X(folder) + "</h2><table><tr><th>name</th><th>type</th><th>size</th><th>updated</th></tr>");
            foreach (string k in a.State.Keys.Where(k => LPath.Parent(k) == folder).OrderBy(k => k, StringComparer.Ordinal))
            {
                Entry c = a.State[k];
                sb.Append("<tr><td>" + X(LPath.Name(k)) + "</td><td>" + (c.Dir ? "folder" : "file") + "</td><td>" + (c.Dir ? "" : c.Size.ToString()) +
                          "</td><td>" + c.Date + "</td></tr>");
            }
            sb.Append("</table>");
        }
        return new Reply { Type = "text/html; charset=utf-8", Body = sb.Append("</body></html>").ToString() };
    }
}
