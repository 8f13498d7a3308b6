// The stand-in's data on disk: accounts, each account's files, change journal, devices, shares
// and item ids. Every method here is called with Program.Gate held, so nothing here locks.
//
// Layout of the data folder:
//   accounts.txt                    name password quota-in-bytes, one account a line (# comments)
//   uploadlimit.txt                 optional: the largest file an upload may send (bytes)
//   messages.txt                    optional: code|english|chinese lines for act=messagelist
//   update/version.txt + installer  optional: the update offered by act=clientversion
//   accounts/<name>/files/          the account's /SPACE/CLOUD/ folder: the files themselves
//   accounts/<name>/state.txt       what the last scan saw (type, size, time, md5, updatedate, path)
//   accounts/<name>/journal.txt     changes: time, created|changed|deleted, D|F, size, md5, path
//   accounts/<name>/devices.txt     id, name
//   accounts/<name>/shares.txt      item id, R|RW, email
//   accounts/<name>/ids.txt         item id, logical path
//   accounts/<name>/parts/          uploads in progress
using System.Security.Cryptography;
using System.Text;

namespace CloudStandin;

class Entry
{
    public bool Dir;
    public long Size;
    public long MTicks;
    public string Md5 = "";
    public string Date = "";   // yyyyMMddHHmmssfff of its last change (folders: also of a direct child's)
}

class Change
{
    public string Time = "";
    public string Kind = "";   // created, changed, deleted
    public bool Dir;
    public long Size;
    public string Md5 = "";
    public string Path = "";
}

class Account
{
    public string Name = "";
    public string Folder = "";   // accounts/<name>
    public string Files = "";    // accounts/<name>/files = /SPACE/CLOUD/
    public Dictionary<string, Entry> State = new Dictionary<string, Entry>(StringComparer.Ordinal);
    public List<Change> Journal = new List<Change>();
    public List<string[]> Devices = new List<string[]>();   // { id, name }
    public List<string[]> Shares = new List<string[]>();    // { item id, permission, email }
    public Dictionary<string, string> IdOfPath = new Dictionary<string, string>(StringComparer.Ordinal);
    public Dictionary<string, string> PathOfId = new Dictionary<string, string>(StringComparer.Ordinal);
    public long NextId = 1;
}

static class LPath
{
    public const string Root = "/SPACE/CLOUD/";

    // Canonical form of an incoming logical path, or null when it is not under the root or has a
    // bad segment (such as ".."). The root is "/SPACE/CLOUD/", everything else has no trailing '/'.
    public static string? Norm(string? p)
    {
        if (p == null) return null;
        if (p == "/SPACE/CLOUD") return Root;
        if (!p.StartsWith(Root, StringComparison.Ordinal)) return null;
        var segments = new List<string>();
        foreach (string s in p.Substring(Root.Length).Split('/'))
        {
            if (s == "") continue;
            if (!GoodName(s)) return null;
            segments.Add(s);
        }
        return Root + string.Join("/", segments);
    }

    public static bool GoodName(string? name)
    {
        if (string.IsNullOrEmpty(name) || name == "." || name == "..") return false;
        foreach (char c in name)
            if (c == '/' || c == '\\' || c < ' ') return false;
        return true;
    }

    public static string Join(string folder, string name)
    {
        return folder == Root ? Root + name : folder + "/" + name;
    }

    public static string? Parent(string p)
    {
        if (p == Root) return null;
        string parent = p.Substring(0, p.LastIndexOf('/'));
        return parent == "/SPACE/CLOUD" ? Root : parent;
    }

    public static string Name(string p)
    {
        return p == Root ? "CLOUD" : p.Substring(p.LastIndexOf('/') + 1);
    }

    // True when p is folder itself or lies somewhere below it.
    public static bool Under(string p, string folder)
    {
        return folder == Root || p == folder || p.StartsWith(folder + "/", StringComparison.Ordinal);
    }
}

class Store
{
    public string Data;
    Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
    DateTime lastStamp = DateTime.MinValue;

    public Store(string data)
    {
        Data = data;
        Directory.CreateDirectory(Path.Combine(Data, "accounts"));
    }

    // Server local time as yyyyMMddHHmmssfff, strictly later than any stamp given before, so that
    // a change made after a reply's updatedate always compares greater than it.
    public string Stamp()
    {
        DateTime t = DateTime.Now;
        t = new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerMillisecond);
        if (t <= lastStamp) t = lastStamp.AddMilliseconds(1);
        lastStamp = t;
        return t.ToString("yyyyMMddHHmmssfff");
    }

    // accounts.txt, read anew on each call: name -> (password, quota)
    public Dictionary<string, (string Password, long Quota)> ReadAccounts()
    {
        var result = new Dictionary<string, (string, long)>(StringComparer.OrdinalIgnoreCase);
        string file = Path.Combine(Data, "accounts.txt");
        if (!File.Exists(file)) return result;
        foreach (string line in File.ReadAllLines(file))
        {
            if (line.TrimStart().StartsWith("#")) continue;
            string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 2) continue;
            long quota = 10L * 1024 * 1024 * 1024;
            if (f.Length > 2) long.TryParse(f[2], out quota);
            result[f[0]] = (f[1], quota);
        }
        return result;
    }

    // The canonical account name (as written in accounts.txt) when name and password match, else null.
    public string? CheckLogin(string name, string password)
    {
        foreach (var kv in ReadAccounts())
            if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase) && kv.Value.Password == password)
                return kv.Key;
        return null;
    }

    public long Quota(Account a)
    {
        return ReadAccounts().TryGetValue(a.Name, out var acc) ? acc.Quota : 0;
    }

    public long Used(Account a)
    {
        long used = 0;
        foreach (Entry e in a.State.Values)
            if (!e.Dir) used += e.Size;
        return used;
    }

    public long UploadLimit()
    {
        string file = Path.Combine(Data, "uploadlimit.txt");
        if (File.Exists(file) && long.TryParse(File.ReadAllText(file).Trim(), out long limit)) return limit;
        return 104857600;
    }

    public string Disk(Account a, string logicalPath)
    {
        return logicalPath == LPath.Root ? a.Files : Path.Combine(a.Files, logicalPath.Substring(LPath.Root.Length));
    }

    public Account Get(string name)
    {
        if (accounts.TryGetValue(name, out Account? a)) return a;
        var safe = new StringBuilder();
        foreach (char c in name)
            safe.Append(char.IsLetterOrDigit(c) || c == '@' || c == '.' || c == '-' || c == '_' ? c : '_');
        a = new Account { Name = name, Folder = Path.Combine(Data, "accounts", safe.ToString()) };
        a.Files = Path.Combine(a.Folder, "files");
        Directory.CreateDirectory(a.Files);

        foreach (string[] f in ReadTable(a, "state.txt", 6))
            a.State[f[5]] = new Entry { Dir = f[0] == "D", Size = long.Parse(f[1]), MTicks = long.Parse(f[2]), Md5 = f[3], Date = f[4] };
        foreach (string[] f in ReadTable(a, "journal.txt", 6))
        {
            a.Journal.Add(new Change { Time = f[0], Kind = f[1], Dir = f[2] == "D", Size = long.Parse(f[3]), Md5 = f[4], Path = f[5] });
            if (DateTime.TryParseExact(f[0], "yyyyMMddHHmmssfff", null, System.Globalization.DateTimeStyles.None, out DateTime t) && t > lastStamp)
                lastStamp = t;
        }
        a.Devices = ReadTable(a, "devices.txt", 2);
        a.Shares = ReadTable(a, "shares.txt", 3);
        foreach (string[] f in ReadTable(a, "ids.txt", 2))
        {
            a.IdOfPath[f[1]] = f[0];
            a.PathOfId[f[0]] = f[1];
            if (long.TryParse(f[0], out long n) && n >= a.NextId) a.NextId = n + 1;
        }
        accounts[name] = a;
        return a;
    }

    // Lines of a tab separated file of the account; the last field takes the rest of the line.
    List<string[]> ReadTable(Account a, string file, int fields)
    {
        var rows = new List<string[]>();
        string path = Path.Combine(a.Folder, file);
        if (!File.Exists(path)) return rows;
        foreach (string line in File.ReadAllLines(path))
        {
            string[] f = line.Split('\t', fields);
            if (f.Length == fields) rows.Add(f);
        }
        return rows;
    }

    public void SaveDevices(Account a)
    {
        File.WriteAllLines(Path.Combine(a.Folder, "devices.txt"), a.Devices.Select(d => d[0] + "\t" + d[1]));
    }

    public void SaveShares(Account a)
    {
        File.WriteAllLines(Path.Combine(a.Folder, "shares.txt"), a.Shares.Select(s => s[0] + "\t" + s[1] + "\t" + s[2]));
    }

    // The item id of a logical path: given once, kept in ids.txt, the same for as long as the path lives.
    public string Id(Account a, string path)
    {
        if (a.IdOfPath.TryGetValue(path, out string? id)) return id;
        id = (a.NextId++).ToString();
        a.IdOfPath[path] = id;
        a.PathOfId[id] = path;
        File.AppendAllText(Path.Combine(a.Folder, "ids.txt"), id + "\t" + path + "\n");
        return id;
    }

    // Compares the account's folder on disk with what the last scan saw and journals every
    // difference. The requests that change files only change the disk and then call this, so
    // files put into the folder by hand are picked up the same way.
    public void Scan(Account a)
    {
        var seen = new Dictionary<string, FileSystemInfo>(StringComparer.Ordinal);
        Walk(new DirectoryInfo(a.Files), LPath.Root, seen);
        var changes = new List<Change>();
        string? stamp = null;
        bool dirty = false;

        if (!a.State.ContainsKey(LPath.Root))
        {
            a.State[LPath.Root] = new Entry { Dir = true, Date = Stamp() };
            dirty = true;
        }
        foreach (string path in a.State.Keys.ToList())
        {
            if (path == LPath.Root) continue;
            Entry old = a.State[path];
            if (seen.TryGetValue(path, out FileSystemInfo? info) && (info is DirectoryInfo) == old.Dir) continue;
            stamp ??= Stamp();
            changes.Add(new Change { Time = stamp, Kind = "deleted", Dir = old.Dir, Size = old.Size, Md5 = old.Md5, Path = path });
            a.State.Remove(path);
        }
        foreach (var kv in seen.OrderBy(kv => kv.Key, StringComparer.Ordinal))
        {
            bool dir = kv.Value is DirectoryInfo;
            long size = dir ? 0 : ((FileInfo)kv.Value).Length;
            long mticks = dir ? 0 : kv.Value.LastWriteTimeUtc.Ticks;
            a.State.TryGetValue(kv.Key, out Entry? old);
            if (old != null && (dir || (old.Size == size && old.MTicks == mticks))) continue;
            string md5 = "";
            if (!dir)
            {
                try { md5 = Md5File(kv.Value.FullName); }
                catch (IOException) { continue; }   // gone or busy: the next scan sees it
            }
            if (old != null && old.Md5 == md5)
            {
                old.Size = size;   // touched but the same content: no change to report
                old.MTicks = mticks;
                dirty = true;
                continue;
            }
            stamp ??= Stamp();
            a.State[kv.Key] = new Entry { Dir = dir, Size = size, MTicks = mticks, Md5 = md5, Date = stamp };
            changes.Add(new Change { Time = stamp, Kind = old == null ? "created" : "changed", Dir = dir, Size = size, Md5 = md5, Path = kv.Key });
        }
        foreach (Change c in changes)
        {
            string? parent = LPath.Parent(c.Path);
            if (parent != null && a.State.TryGetValue(parent, out Entry? p)) p.Date = c.Time;
        }
        if (changes.Count > 0)
        {
            a.Journal.AddRange(changes);
            File.AppendAllLines(Path.Combine(a.Folder, "journal.txt"),
                changes.Select(c => c.Time + "\t" + c.Kind + "\t" + (c.Dir ? "D" : "F") + "\t" + c.Size + "\t" + c.Md5 + "\t" + c.Path));
            Console.WriteLine("{0} {1}: {2}", DateTime.Now.ToString("HH:mm:ss"), a.Name,
                string.Join(", ", changes.Select(c => c.Kind + " " + c.Path)));
        }
        if (changes.Count > 0 || dirty)
        {
            File.WriteAllLines(Path.Combine(a.Folder, "state.txt"), a.State.Select(kv =>
                (kv.Value.Dir ? "D" : "F") + "\t" + kv.Value.Size + "\t" + kv.Value.MTicks + "\t" + kv.Value.Md5 + "\t" + kv.Value.Date + "\t" + kv.Key));
        }
    }

    void Walk(DirectoryInfo dir, string logicalPath, Dictionary<string, FileSystemInfo> seen)
    {
        foreach (FileSystemInfo info in dir.EnumerateFileSystemInfos())
        {
            if (!LPath.GoodName(info.Name) || info.LinkTarget != null) continue;
            string path = LPath.Join(logicalPath, info.Name);
            seen[path] = info;
            if (info is DirectoryInfo sub) Walk(sub, path, seen);
        }
    }

    public static string Md5File(string file)
    {
        using (FileStream fs = File.OpenRead(file))
            return Convert.ToHexString(MD5.HashData(fs)).ToLowerInvariant();
    }
}
