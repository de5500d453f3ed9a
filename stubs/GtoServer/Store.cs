// Stands in for the company's VCSHost XML web service (and the third-party job systems it configures): this is
// its database. Written from the GTO app's calls, not from any real server.
//
// The store is one JSON file (store.json) in the data folder, created from seed.json on first start.
// Every table is a list of rows; a row is a set of attribute name -> text value, already in the form the app
// parses (dates yyyy-MM-ddTHH:mm:ss UTC, booleans 0/1, decimals invariant, GUIDs "D"). Keys that start with
// "_" are bookkeeping (owner engineer, engineers a permission row applies to) and never leave the server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GtoBackEnd
{
    public sealed class Engineer
    {
        public int ServerID { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public string FGas { get; set; } = string.Empty;
        public int GaldeVioCustomerKey { get; set; }
        public int GaldevioRegionKey { get; set; }
        /// <summary>Null: the company's key and name.</summary>
        public int? ClientCustomerKey { get; set; }
        public string CustomerName { get; set; }
        public bool Active { get; set; } = true;
        /// <summary>Sent once in the next successful ping, then cleared (the app wipes its data on it).</summary>
        public bool ResetRequired { get; set; }
        /// <summary>Shown by the app after a successful ping when not empty.</summary>
        public string PingMessage { get; set; } = string.Empty;
    }

    public sealed class Company
    {
        public int ClientCustomerKey { get; set; }
        public string CustomerName { get; set; } = string.Empty;
    }

    public sealed class StoreData
    {
        public Company Company { get; set; } = new Company();
        public List<Engineer> Engineers { get; set; } = new List<Engineer>();
        /// <summary>Section (table) name -> rows.</summary>
        public Dictionary<string, List<Dictionary<string, string>>> Tables { get; set; } = new Dictionary<string, List<Dictionary<string, string>>>();
        /// <summary>The third-party systems' own data (jobs, companies), as JSON.</summary>
        public JsonObject ThirdParty { get; set; } = new JsonObject();
    }

    public sealed class Store
    {
        public const string OwnerKey = "_EngineerKey";
        public const string EngineersKey = "_EngineerKeys";

        public static readonly string[] StaticSections =
        {
            "Product", "EquipmentType", "InOut", "Supplier", "Wholesaler", "VesselType",
            "VesselStockLocationType", "VesselUsageType", "JobType"
        };

        public static readonly string[] PermissionSections =
        {
            "LinkedDistributor", "EngineerData", "EngineerPermission", "ExternalCommsAuth", "ExternalCommsModel"
        };

        /// <summary>The 14 sections of GTOBaseData_V6_Full/Partial, named after the app's tables (SyncService.SyncRoutine).</summary>
        public static readonly string[] BaseSections =
        {
            "EndCustomer", "Location", "Equipment", "ClientRefrigerantJob", "JobEquipmentLink", "EquipmentLeakDetected",
            "VesselStock", "VesselStockExtra", "VesselUsage", "VesselStockLocation", "JobLinkVessel", "VesselSnapshot",
            "Voucher", "PayloadData"
        };

        /// <summary>JSON as written to files and replies: &lt;, &gt; and &amp; are left as they are, not escaped as \uXXXX.</summary>
        public static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        readonly string _file;

        public StoreData Data { get; private set; }
        public string Folder { get; }

        public Store(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            _file = Path.Combine(folder, "store.json");
            if (File.Exists(_file))
            {
                Data = JsonSerializer.Deserialize<StoreData>(File.ReadAllText(_file), FileOptions);
            }
            else
            {
                Data = FromSeed(ReadSeedText());
                Save();
            }
            foreach (var name in StaticSections.Concat(PermissionSections).Concat(BaseSections))
            {
                if (!Data.Tables.ContainsKey(name)) Data.Tables[name] = new List<Dictionary<string, string>>();
            }
        }

        public void Save()
        {
            var tmp = _file + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(Data, FileOptions));
            File.Move(tmp, _file, true);
        }

        public List<Dictionary<string, string>> Table(string name)
        {
            if (!Data.Tables.TryGetValue(name, out var rows))
            {
                rows = new List<Dictionary<string, string>>();
                Data.Tables[name] = rows;
            }
            return rows;
        }

        public Engineer FindEngineer(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName) || password == null) return null;
            return Data.Engineers.FirstOrDefault(e =>
                string.Equals(e.UserName, userName, StringComparison.OrdinalIgnoreCase) && e.Password == password);
        }

        public Engineer EngineerByKey(int key) => Data.Engineers.FirstOrDefault(e => e.ServerID == key);

        public int NextServerId(string table)
        {
            var max = 0;
            foreach (var row in Table(table))
            {
                if (row.TryGetValue("ServerID", out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) && id > max) max = id;
            }
            return max + 1;
        }

        /// <summary>A permission row applies to an engineer when it names none, or names that engineer.</summary>
        public static bool AppliesTo(Dictionary<string, string> row, int engineerKey)
        {
            if (row.TryGetValue(OwnerKey, out var owner)) return owner == engineerKey.ToString(CultureInfo.InvariantCulture);
            if (row.TryGetValue(EngineersKey, out var list))
                return list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                           .Contains(engineerKey.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public static string Now() => Format(DateTime.UtcNow);

        public static string Format(DateTime utc) => utc.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        public static bool TryParseDate(string text, out DateTime value)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value);
        }

        // ---------------------------------------------------------------- seed

        static string ReadSeedText()
        {
            var beside = Path.Combine(AppContext.BaseDirectory, "seed.json");
            if (File.Exists(beside)) return File.ReadAllText(beside);
            var assemblyDir = Path.GetDirectoryName(typeof(Store).Assembly.Location);
            if (!string.IsNullOrEmpty(assemblyDir) && File.Exists(Path.Combine(assemblyDir, "seed.json")))
                return File.ReadAllText(Path.Combine(assemblyDir, "seed.json"));
            using var stream = typeof(Store).Assembly.GetManifestResourceStream("GtoServer.seed.json")
                ?? throw new InvalidOperationException("GtoServer: seed.json not found beside the program nor embedded.");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        static StoreData FromSeed(string text)
        {
            var root = JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })!.AsObject();
            var data = new StoreData
            {
                Company = root["Company"]?.Deserialize<Company>(FileOptions) ?? new Company(),
                Engineers = root["Engineers"]?.Deserialize<List<Engineer>>(FileOptions) ?? new List<Engineer>(),
                ThirdParty = root["ThirdParty"]?.DeepClone().AsObject() ?? new JsonObject(),
            };
            var now = Now();
            foreach (var group in new[] { "StaticData", "PermissionData", "BaseData" })
            {
                if (root[group] is not JsonObject tables) continue;
                foreach (var (name, node) in tables)
                {
                    var rows = new List<Dictionary<string, string>>();
                    foreach (var item in node?.AsArray() ?? new JsonArray())
                    {
                        var row = new Dictionary<string, string>();
                        foreach (var (key, value) in item!.AsObject())
                        {
                            var s = ToText(value);
                            if (s != null) row[key] = s;
                        }
                        rows.Add(row);
                    }
                    data.Tables[name] = rows;
                    // Every row gets a key; base-data rows also get a guid, a deleted flag and a change date.
                    var next = rows.Select(r => r.TryGetValue("ServerID", out var v) && int.TryParse(v, out var i) ? i : 0).DefaultIfEmpty(0).Max() + 1;
                    foreach (var row in rows)
                    {
                        if (!row.ContainsKey("ServerID")) row["ServerID"] = (next++).ToString(CultureInfo.InvariantCulture);
                        if (group == "StaticData") continue;
                        if (!row.ContainsKey("Deleted")) row["Deleted"] = "0";
                        if (group != "BaseData") continue;
                        if (!row.ContainsKey("LocalGuid")) row["LocalGuid"] = Guid.NewGuid().ToString("D");
                        if (!row.ContainsKey("ModifiedAt")) row["ModifiedAt"] = now;
                    }
                }
            }
            return data;
        }

        /// <summary>A seed value as the text the app parses.</summary>
        static string ToText(JsonNode value)
        {
            switch (value)
            {
                case null:
                    return null;
                case JsonArray array:
                    return string.Join(",", array.Select(ToText));
                case JsonObject obj:
                    return obj.ToJsonString(JsonOut);
                case JsonValue v:
                    if (v.TryGetValue<bool>(out var b)) return b ? "1" : "0";
                    if (v.TryGetValue<string>(out var s)) return s;
                    return v.ToJsonString(JsonOut); // numbers: invariant JSON text
                default:
                    return value.ToJsonString(JsonOut);
            }
        }
    }
}
