// Stand-in for the mods web service (not the maker's code): a small HTTP server on 127.0.0.1 that
// answers the routes the agent's IAddonServiceClient calls, computed from a JSON catalogue
// ({"games":[],"mods":[],"files":[],"minecraftVersions":[],"modloaders":[]}, objects in the
// service's JSON shape). The timestamps are the catalogue file's last write time. Sync groups
// (legacy/addonsync) are kept in memory from the requests that create and change them. A crash
// log registered with POST legacy/crashlog is answered the address crashlog/N on this server; the
// zip PUT there is kept as crashlogs/N.zip beside the catalogue.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddonService
{
    public class AddonServiceStub
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _cataloguePath;
        private readonly JArray _groups = new JArray();
        private int _nextId = 1;
        private readonly string _address;
        private int _crashlogs;

        public AddonServiceStub(int port, string cataloguePath)
        {
            _cataloguePath = cataloguePath;
            _address = $"http://127.0.0.1:{port}/";
            CrashlogFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(cataloguePath)), "crashlogs");
            _listener.Prefixes.Add(_address);
        }

        public string CrashlogFolder { get; }

        public static void Main(string[] args)
        {
            int port = 5071;
            string catalogue = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--catalogue") catalogue = args[i + 1];
            }
            var stub = new AddonServiceStub(port, catalogue);
            stub.Start();
            Console.WriteLine($"Addon service stand-in on http://127.0.0.1:{port} serving {catalogue}; crash log uploads go to {stub.CrashlogFolder}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop() => _listener.Close();

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath.Trim('/');
                Match upload = Regex.Match(path, @"^crashlog/(\d+)$");
                if (context.Request.HttpMethod == "PUT" && upload.Success)
                {
                    // Only an address this server answered takes an upload; the zip is kept byte for byte.
                    response.StatusCode = int.Parse(upload.Groups[1].Value) <= _crashlogs ? 200 : 404;
                    if (response.StatusCode == 200)
                    {
                        Directory.CreateDirectory(CrashlogFolder);
                        using (var file = File.Create(Path.Combine(CrashlogFolder, upload.Groups[1].Value + ".zip")))
                            context.Request.InputStream.CopyTo(file);
                    }
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                // The catalogue is read on each request, so a run can change it while the stand-in runs.
                var catalogue = JObject.Parse(File.ReadAllText(_cataloguePath));
                var result = Answer(context.Request.HttpMethod, path, context.Request.QueryString["supportsAddons"], body, catalogue);
                response.StatusCode = result == null ? 404 : 200;
                var bytes = Encoding.UTF8.GetBytes(result == null ? "" : result.ToString(Formatting.None));
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                response.StatusCode = 400;
            }
            finally
            {
                response.Close();
            }
        }

        private JToken Answer(string method, string path, string supportsAddons, string body, JObject catalogue)
        {
            var games = Items(catalogue, "games");
            var mods = Items(catalogue, "mods");
            var files = Items(catalogue, "files");
            var loaders = Items(catalogue, "modloaders");
            var timestamp = new JValue(File.GetLastWriteTimeUtc(_cataloguePath));
            Match m;

            if (path.StartsWith("legacy/addonsync"))
                lock (_groups)
                    return Sync(path, string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body));

            if (method == "GET")
            {
                if (path == "legacy/game")
                    return new JArray(games.Where(g => supportsAddons != "true" || (bool?)g["supportsAddons"] == true));
                if (path == "legacy/game/timestamp" || path == "v1/minecraft/version/timestamp" || path == "v1/minecraft/modloader/timestamp")
                    return timestamp;
                if (path == "v1/minecraft/version")
                    return Data(new JArray(Items(catalogue, "minecraftVersions")));
                if (path == "v1/minecraft/modloader")
                    return Data(new JArray(loaders));
                if ((m = Regex.Match(path, @"^v1/minecraft/modloader/(.+)$")).Success)
                    return Data(loaders.FirstOrDefault(l => (string)l["name"] == Uri.UnescapeDataString(m.Groups[1].Value)));
                if ((m = Regex.Match(path, @"^v2/mods/(\d+)$")).Success)
                    return Data(mods.FirstOrDefault(x => (int)x["id"] == int.Parse(m.Groups[1].Value)));
                if ((m = Regex.Match(path, @"^v1/mods/(\d+)/files$")).Success)
                    return new JObject { ["data"] = new JArray(files.Where(f => (int)f["modId"] == int.Parse(m.Groups[1].Value))) };
                if ((m = Regex.Match(path, @"^v1/mods/(\d+)/files/(\d+)(/download-info)?$")).Success)
                {
                    var file = files.FirstOrDefault(f => (int)f["modId"] == int.Parse(m.Groups[1].Value) && (int)f["id"] == int.Parse(m.Groups[2].Value));
                    if (file == null || !m.Groups[3].Success)
                        return Data(file);
                    // A plain download of the file itself: type 1 (Default), from its downloadUrl.
                    return Data(new JArray(new JObject
                    {
                        ["type"] = 1, ["fileLength"] = file["fileLength"], ["fileSizeOnDisk"] = file["fileLength"],
                        ["downloadUrl"] = file["downloadUrl"], ["hashes"] = file["hashes"]
                    }));
                }
            }
            else if (method == "POST")
            {
                var request = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
                if (path == "legacy/crashlog")
                    return _address + "crashlog/" + Interlocked.Increment(ref _crashlogs);
                if (path == "v2/mods/get-mods-by-ids")
                    return Data(new JArray(mods.Where(x => Ids(request, "modIds").Contains((long)x["id"]))));
                if (path == "v1/mods/files")
                    return Data(new JArray(files.Where(f => Ids(request, "fileIds").Contains((long)f["id"]))));
                if ((m = Regex.Match(path, @"^v1/fingerprints/fuzzy/(\d+)$")).Success)
                {
                    // A file matches a folder when one of its modules has the folder's name and one
                    // of the folder's fingerprints.
                    var folders = (request["fingerprints"] as JArray ?? new JArray()).ToArray();
                    var matches = files
                        .Where(f => (f["modules"] as JArray ?? new JArray()).Any(mod => folders.Any(d =>
                            (string)d["foldername"] == (string)mod["name"] && Ids((JObject)d, "fingerprints").Contains((long)mod["fingerprint"]))))
                        .Select(f => new { File = f, Mod = mods.FirstOrDefault(x => (int)x["id"] == (int)f["modId"]) })
                        .Where(x => x.Mod != null && (int)x.Mod["gameId"] == int.Parse(m.Groups[1].Value))
                        .Select(x => new JObject
                        {
                            ["id"] = x.Mod["id"], ["file"] = x.File,
                            ["latestFiles"] = new JArray(files.Where(f => (int)f["modId"] == (int)x.Mod["id"]))
                        });
                    return Data(new JObject { ["fuzzyMatches"] = new JArray(matches) });
                }
                if ((m = Regex.Match(path, @"^v1/fingerprints/(\d+)$")).Success)
                {
                    // Exact matches: files of the game's mods whose fingerprint was asked for.
                    var gameId = int.Parse(m.Groups[1].Value);
                    var asked = Ids(request, "fingerprints");
                    var matches = files
                        .Where(f => asked.Contains((long)f["fileFingerprint"]))
                        .Select(f => new { File = f, Mod = mods.FirstOrDefault(x => (int)x["id"] == (int)f["modId"]) })
                        .Where(x => x.Mod != null && (int)x.Mod["gameId"] == gameId)
                        .Select(x => new JObject
                        {
                            ["id"] = x.Mod["id"], ["file"] = x.File,
                            ["latestFiles"] = new JArray(files.Where(f => (int)f["modId"] == (int)x.Mod["id"]))
                        });
                    // The answer has only isCacheBuilt, exactMatches and partialMatches; the
                    // public service's fingerprint match result also carries fingerprint lists
                    // such as exactFingerprints and unmatchedFingerprints.
                    return Data(new JObject { ["isCacheBuilt"] = true, ["exactMatches"] = new JArray(matches), ["partialMatches"] = new JArray() });
                }
            }
            return null;
        }

        // Statuses are the service's enum values: 0 is Success; 2 is GroupNotFound (GroupAlreadyExists
        // for create); 3 is AlreadyInGroup for join and ComputerNotFound for leave; a backup answers
        // 1 (Failure) without a group and 4 (NoChangeDetected) for the fingerprint it already holds.
        private JToken Sync(string path, JObject request)
        {
            var group = _groups.FirstOrDefault(g => (int)g["instanceId"] == ((int?)request["instanceId"] ?? 0));
            switch (path)
            {
                case "legacy/addonsync":
                    return _groups.DeepClone();
                case "legacy/addonsync/group/create":
                    var existing = _groups.FirstOrDefault(g => (string)g["instanceName"] == (string)request["instanceName"] && (int)g["gameId"] == (int)request["gameId"]);
                    if (existing != null)
                        return new JObject { ["instanceId"] = existing["instanceId"], ["status"] = 2 };
                    group = new JObject
                    {
                        ["instanceId"] = _nextId++, ["instanceName"] = request["instanceName"], ["gameId"] = request["gameId"],
                        ["computers"] = new JArray(), ["addons"] = new JArray()
                    };
                    _groups.Add(group);
                    AddComputer(group, request);
                    return new JObject { ["instanceId"] = group["instanceId"], ["status"] = 0 };
                case "legacy/addonsync/group/join":
                    if (group == null) return 2;
                    if (group["computers"].Any(c => (string)c["instanceGuid"] == (string)request["instanceGuid"])) return 3;
                    AddComputer(group, request);
                    return 0;
                case "legacy/addonsync/group/leave":
                    if (group == null) return 2;
                    var computer = group["computers"].FirstOrDefault(c => (int)c["computerId"] == (int)request["computerId"]);
                    if (computer == null) return 3;
                    computer.Remove();
                    return 0;
                case "legacy/addonsync/snapshot":
                    if (group == null) return 2;
                    group["addons"] = request["addons"] ?? new JArray();
                    return 0;
                case "legacy/addonsync/transactions":
                    if (group == null) return 2;
                    var addons = (JArray)group["addons"];
                    foreach (var t in request["transactions"] ?? new JArray())
                    {
                        addons.Where(a => (int)a["addonId"] == (int)t["addonId"]).ToList().ForEach(a => a.Remove());
                        // 1 is Delete; Install (0) and Update (2) leave the addon at the transaction's file.
                        if ((int)t["type"] != 1)
                            addons.Add(new JObject { ["addonId"] = t["addonId"], ["fileId"] = t["fileId"] });
                    }
                    return 0;
                case "legacy/addonsync/backup":
                    if (group == null) return 1;
                    if ((long?)group["lastBackupFingerprint"] == (long)request["fingerprint"]) return 4;
                    group["lastBackupFingerprint"] = request["fingerprint"];
                    group["lastBackupScreenWidth"] = request["screenWidth"];
                    group["lastBackupScreenHeight"] = request["screenHeight"];
                    group["lastBackupDate"] = DateTime.UtcNow;
                    return 0;
            }
            return null;
        }

        private void AddComputer(JToken group, JObject request)
        {
            ((JArray)group["computers"]).Add(new JObject
            {
                ["computerId"] = _nextId++, ["computerName"] = request["computerName"],
                ["instanceGuid"] = request["instanceGuid"], ["instanceLabel"] = request["instanceLabel"]
            });
        }

        private static JToken[] Items(JObject catalogue, string name) => (catalogue[name] as JArray)?.ToArray() ?? new JToken[0];

        private static long[] Ids(JObject request, string name) => (request[name] as JArray)?.Select(x => (long)x).ToArray() ?? new long[0];

        private static JToken Data(JToken data) => data == null ? null : new JObject { ["data"] = data };
    }
}
