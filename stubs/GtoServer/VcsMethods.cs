// Stands in for the company's VCSHost XML web service: the methods the GTO app calls, with the parameters its code
// sends and the sections and attributes its code reads. Written from the app's calls, not from any real server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GtoBackEnd
{
    public sealed partial class GtoServer
    {
        /// <summary>
        /// A save method: its table, the section the app reads PrimaryKey from, the parameter carrying the row's
        /// guid, and upload parameter names whose download attribute has another name.
        /// </summary>
        sealed class SaveSpec
        {
            public string Table;
            public string Response;
            public string GuidParameter;
            /// <summary>The row attribute that guid is matched against.</summary>
            public string KeyAttribute = "LocalGuid";
            public Dictionary<string, string> Rename = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>Parameters a row is refused without (the app then keeps it, and its children, to send again).</summary>
            public string[] Required = Array.Empty<string>();
        }

        static readonly Dictionary<string, SaveSpec> Saves = new Dictionary<string, SaveSpec>(StringComparer.OrdinalIgnoreCase)
        {
            ["GTOCustomer_V3"] = new SaveSpec { Table = "EndCustomer", Response = "SaveCustomerResponse", GuidParameter = "EndCustomer_Guid", Required = new[] { "CustomerName" } },
            ["GTOLocation_V2"] = new SaveSpec
            {
                Table = "Location", Response = "SaveLocationResponse", GuidParameter = "Location_Guid",
                Rename = { ["Postcode"] = "PostCode" }
            },
            ["GTOEquipment_V4"] = new SaveSpec
            {
                Table = "Equipment", Response = "SaveEquipmentResponse", GuidParameter = "Equipment_Guid",
                Rename = { ["DecomId"] = "DecommissionId" }
            },
            ["GTOJob_V2"] = new SaveSpec
            {
                Table = "ClientRefrigerantJob", Response = "SaveJobResponse", GuidParameter = "ClientRefrigerantJob_Guid",
                Rename = { ["SignatureBase64"] = "Signature", ["DateOnSiteUTC"] = "DateOnSite", ["DateCompletedUTC"] = "DateCompleted" }
            },
            ["GTOJobEquipmentLink"] = new SaveSpec { Table = "JobEquipmentLink", Response = "SaveJobEquipmentLinkResponse", GuidParameter = "JobEquipmentLink_Guid" },
            ["GTOEquipmentLeakDetected"] = new SaveSpec { Table = "EquipmentLeakDetected", Response = "SaveEquipmentLeakDetectedResponse", GuidParameter = "EquipmentLeakDetected_Guid" },
            ["GTOVesselStock"] = new SaveSpec
            {
                Table = "VesselStock", Response = "SaveVesselStockResponse", GuidParameter = "VesselStock_Guid",
                Rename = { ["CollectedDateUTC"] = "CollectedDate" }
            },
            // The app sends an extra with its cylinder's guid only (VesselStockExtra.SendToServer): a cylinder has one extra.
            ["GTOVesselStockExtra"] = new SaveSpec { Table = "VesselStockExtra", Response = "SaveVesselStockExtraResponse", GuidParameter = "VesselStock_Guid", KeyAttribute = "VesselStock_Guid" },
            ["GTOVesselUsage"] = new SaveSpec { Table = "VesselUsage", Response = "SaveVesselUsageResponse", GuidParameter = "VesselUsage_Guid" },
            ["GTOVesselStockLocation_V2"] = new SaveSpec
            {
                Table = "VesselStockLocation", Response = "SaveVesselStockLocationResponse", GuidParameter = "VesselStockLocation_Guid",
                Rename = { ["CreatedDateUTC"] = "CreatedDate" }
            },
            ["GTOJobLinkVessel"] = new SaveSpec
            {
                Table = "JobLinkVessel", Response = "SaveJobLinkVesselResponse", GuidParameter = "JobLinkVessel_Guid",
                Rename = { ["ReturnDateUTC"] = "ReturnDate" }
            },
            ["GTOVesselSnapshot"] = new SaveSpec
            {
                Table = "VesselSnapshot", Response = "SaveVesselSnapshotResponse", GuidParameter = "VesselSnapshot_Guid",
                Rename = { ["SnapshotDateUTC"] = "SnapshotDate" }
            },
            // GET, no guid: one return form per customer order (and engineer).
            ["SaveProjectReturnForm"] = new SaveSpec { Table = "ReturnOrderForm", Response = "SaveProjectReturnFormResponse", GuidParameter = null },
        };

        /// <summary>The JSON saves and the section each answers in.</summary>
        static readonly Dictionary<string, string> JsonSaves = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["SavePayloadData"] = "SavePayloadResponse",
            ["SaveProjectImageData"] = "SaveProjectImageDataResponse",
            ["GTOExternalCommsToken"] = "SaveExternalCommsTokenResponse",
        };

        /// <summary>Dates the app sends for "none" (1900-01-01); handed back as the app's own "none" (DateTime.MinValue).</summary>
        static readonly HashSet<string> NoneDateAttributes = new HashSet<string> { "DateCompleted", "ReturnDate" };
        const string NoneDateSent = "1900-01-01T00:00:00";
        const string NoneDateApp = "0001-01-01T00:00:00";

        (int, string) Vcs(Call call)
        {
            var m = call.Method;

            // Calls made with fixed service accounts rather than an engineer's credentials.
            if (m.Equals("EngineerForgotPassword", StringComparison.OrdinalIgnoreCase))
                return (200, ForgotPassword(call));
            if (m.Equals("GTOCylinderLookup", StringComparison.OrdinalIgnoreCase))
                return (200, CylinderLookup(call));

            call.Engineer = Store.FindEngineer(call.UserName, call.Password);
            if (call.Engineer != null && !call.Engineer.Active) call.Engineer = null;

            if (m.Equals("GTOPing", StringComparison.OrdinalIgnoreCase))
                return (200, Ping(call));

            if (call.Engineer == null)
            {
                // A refused save still names its section, with PrimaryKey 0: the app then keeps the row to send again
                // (a missing section would make it take int.MinValue as the key and drop the change).
                var response = Saves.TryGetValue(m, out var spec) ? spec.Response : JsonSaves.TryGetValue(m, out var r) ? r : null;
                return response == null
                    ? (200, Envelope(false, Message(RefusalText)))
                    : (200, Envelope(false, Message(RefusalText), Section(response, ("PrimaryKey", "0"))));
            }

            if (Saves.TryGetValue(m, out var save)) return (200, SaveRow(call, save));

            switch (m.ToUpperInvariant())
            {
                case "GTOSTATICDATA_V2": return (200, StaticData());
                case "GTOPERMISSIONDATA_V3": return (200, PermissionData(call));
                case "GTOBASEDATA_V6_FULL": return (200, BaseData(call, null));
                case "GTOBASEDATA_V6_PARTIAL":
                    DateTime? since = null;
                    if (Store.TryParseDate(call.Q("SyncUpdatedDate") ?? string.Empty, out var d)) since = d;
                    return (200, BaseData(call, since));
                case "SAVEPAYLOADDATA": return (200, SavePayload(call));
                case "SAVEPROJECTIMAGEDATA": return (200, SaveImage(call));
                case "GTOEXTERNALCOMMSTOKEN": return (200, SaveToken(call));
                case "FETCHORDERIMAGES": return (200, FetchOrderImages(call));
                case "GTOJOBSUMMARY": return (200, JobSummary(call));
                case "GTOEXCEPTION": return (200, RecordException(call));
                default: return (404, Envelope(false, Message("Unknown method " + m)));
            }
        }

        // ---------------------------------------------------------------- logon

        string Ping(Call call)
        {
            var e = call.Engineer;
            if (e == null)
                return Envelope(true, Section("PingResponse", ("Ping", RefusalText), ("Message", ""), ("ResetRequired", "0")));
            var reset = e.ResetRequired;
            if (reset)
            {
                e.ResetRequired = false; // asked once; the app wipes its data on it
                Store.Save();
            }
            return Envelope(true, Section("PingResponse", ("Ping", "Alive"), ("Message", e.PingMessage ?? ""), ("ResetRequired", B(reset))));
        }

        string ForgotPassword(Call call)
        {
            if (call.UserName != ServiceUser || call.Password != ServicePassword)
                return Envelope(false, Message(RefusalText));
            var email = (call.Q("Email") ?? string.Empty).Trim();
            var engineer = Store.Data.Engineers.FirstOrDefault(x => email.Length > 0 && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
            if (engineer == null)
                return Envelope(true, Section("ForgotPasswordResponse", ("FPStatus", "0"), ("FPMessage", "No engineer is registered with the e-mail address " + email + ".")));
            RecordMail(new JsonObject
            {
                ["Kind"] = "ForgotPassword",
                ["To"] = engineer.Email,
                ["Subject"] = "GTO password reminder",
                ["Body"] = $"Dear {engineer.FullName}, your GTO user name is {engineer.UserName} and your password is {engineer.Password}.",
                ["LocaleKey"] = call.Q("LocaleKey") ?? "",
            });
            return Envelope(true, Section("ForgotPasswordResponse", ("FPStatus", "1"), ("FPMessage", "A password reminder has been sent to " + engineer.Email + ".")));
        }

        // ---------------------------------------------------------------- downloads

        string StaticData()
        {
            return Envelope(true, Store.StaticSections.Select(name => Section(name, Store.Table(name))).ToArray<object>());
        }

        string PermissionData(Call call)
        {
            var e = call.Engineer;
            var company = Store.Data.Company;
            var engineerData = new Dictionary<string, string>
            {
                ["ServerID"] = I(e.ServerID),
                ["Deleted"] = "0",
                ["ClientCustomerKey"] = I(e.ClientCustomerKey ?? company.ClientCustomerKey),
                ["FullName"] = e.FullName,
                ["FGas"] = e.FGas,
                ["GaldeVioCustomerKey"] = I(e.GaldeVioCustomerKey),
                ["CustomerName"] = e.CustomerName ?? company.CustomerName,
                ["VCSUrl"] = call.Root + "/VCSHost/VCSHost.svc/EntitySubmit/",
                ["GaldevioRegionKey"] = I(e.GaldevioRegionKey),
            };
            var sections = new List<object>();
            foreach (var name in Store.PermissionSections)
            {
                if (name == "EngineerData")
                {
                    sections.Add(Section(name, new[] { engineerData }));
                    continue;
                }
                var rows = Store.Table(name).Where(r => Store.AppliesTo(r, e.ServerID))
                    .Select(r => r.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value?.Replace("{BaseUrl}", call.Root))));
                sections.Add(Section(name, rows));
            }
            return Envelope(true, sections.ToArray());
        }

        string BaseData(Call call, DateTime? since)
        {
            var owner = I(call.Engineer.ServerID);
            var sections = new List<object>();
            foreach (var name in Store.BaseSections)
            {
                var rows = Store.Table(name)
                    .Where(r => r.TryGetValue(Store.OwnerKey, out var o) && o == owner)
                    .Where(r => since == null || (Store.TryParseDate(r.GetValueOrDefault("ModifiedAt") ?? "", out var at) && at >= since.Value))
                    .Select(ForDownload);
                sections.Add(Section(name, rows));
            }
            return Envelope(true, sections.ToArray());
        }

        static IEnumerable<KeyValuePair<string, string>> ForDownload(Dictionary<string, string> row)
        {
            // ServerID, LocalGuid, Deleted, ModifiedAt first (BaseTableModel.SetDataFromXml), then the table's own.
            foreach (var key in new[] { "ServerID", "LocalGuid", "Deleted", "ModifiedAt" })
                if (row.TryGetValue(key, out var v)) yield return new KeyValuePair<string, string>(key, v);
            foreach (var kv in row)
            {
                if (kv.Key is "ServerID" or "LocalGuid" or "Deleted" or "ModifiedAt") continue;
                var value = NoneDateAttributes.Contains(kv.Key) && kv.Value == NoneDateSent ? NoneDateApp : kv.Value;
                yield return new KeyValuePair<string, string>(kv.Key, value);
            }
        }

        // ---------------------------------------------------------------- saves

        /// <summary>Finds the engineer's row with that guid (or other key), or adds a new one with the next ServerID.</summary>
        Dictionary<string, string> Upsert(string table, int engineerKey, string keyAttribute, string keyValue)
        {
            var owner = I(engineerKey);
            var rows = Store.Table(table);
            var row = keyValue == null ? null : rows.FirstOrDefault(r =>
                r.GetValueOrDefault(Store.OwnerKey) == owner &&
                string.Equals(r.GetValueOrDefault(keyAttribute), keyValue, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                row = new Dictionary<string, string>
                {
                    ["ServerID"] = I(Store.NextServerId(table)),
                    [Store.OwnerKey] = owner,
                    ["Deleted"] = "0",
                };
                if (keyValue != null) row[keyAttribute] = keyValue;
                rows.Add(row);
            }
            return row;
        }

        string Saved(string response, Dictionary<string, string> row)
        {
            row["ModifiedAt"] = Store.Now();
            Store.Save();
            return Envelope(true, Section(response, ("PrimaryKey", row["ServerID"])));
        }

        string SaveFailed(string response, string why)
        {
            return Envelope(false, Message(why), Section(response, ("PrimaryKey", "0")));
        }

        string SaveRow(Call call, SaveSpec spec)
        {
            foreach (var name in spec.Required)
                if (string.IsNullOrWhiteSpace(call.Q(name))) return SaveFailed(spec.Response, name + " is required.");
            Dictionary<string, string> row;
            if (spec.GuidParameter != null)
            {
                if (!Guid.TryParse(call.Q(spec.GuidParameter) ?? string.Empty, out var guid) || guid == Guid.Empty)
                    return SaveFailed(spec.Response, spec.GuidParameter + " is missing or not a GUID.");
                row = Upsert(spec.Table, call.Engineer.ServerID, spec.KeyAttribute, guid.ToString("D"));
            }
            else
            {
                var order = call.Q("CustomerOrder");
                if (string.IsNullOrWhiteSpace(order)) return SaveFailed(spec.Response, "CustomerOrder is missing.");
                row = Upsert(spec.Table, call.Engineer.ServerID, "CustomerOrder", order);
            }

            foreach (var (name, value) in call.Query)
            {
                if (spec.GuidParameter != null && name.Equals(spec.GuidParameter, StringComparison.OrdinalIgnoreCase)) continue;
                if (name.Equals("IsDeleted", StringComparison.OrdinalIgnoreCase))
                {
                    row["Deleted"] = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
                    continue;
                }
                var attribute = spec.Rename.TryGetValue(name, out var renamed) ? renamed : name;
                // A job already signed is sent again with an empty signature (the app keeps "1" for "sent"): keep it.
                if (attribute == "Signature" && string.IsNullOrEmpty(value) && row.ContainsKey("Signature")) continue;
                row[attribute] = value;
            }

            switch (spec.Table)
            {
                case "VesselStockLocation":
                    // A move to a site, a customer or stock (EngineerKey 0) leaves the cylinder with no engineer.
                    row["FullName"] = row.GetValueOrDefault("EngineerKey") is "0" or null or "" ? "" : EngineerName(row["EngineerKey"], call.Engineer);
                    break;
                case "VesselSnapshot":
                    row["EngineerName"] = EngineerName(row.GetValueOrDefault("EngineerKey"), call.Engineer);
                    break;
            }
            return Saved(spec.Response, row);
        }

        string EngineerName(string key, Engineer fallback)
        {
            if (int.TryParse(key, out var k) && Store.EngineerByKey(k) is Engineer e) return e.FullName;
            return fallback.FullName;
        }

        static JsonObject ParseJson(string body)
        {
            try
            {
                return JsonNode.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static string JsonText(JsonNode node)
        {
            if (node == null) return string.Empty;
            if (node is JsonValue v && v.TryGetValue<string>(out var s)) return s;
            return node.ToJsonString(Store.JsonOut);
        }

        string SavePayload(Call call)
        {
            const string response = "SavePayloadResponse";
            var json = ParseJson(call.Body);
            if (json == null) return SaveFailed(response, "The body is not JSON.");
            if (!Guid.TryParse(JsonText(json["localGuid"]), out var guid) || guid == Guid.Empty)
                return SaveFailed(response, "localGuid is missing or not a GUID.");
            var row = Upsert("PayloadData", call.Engineer.ServerID, "LocalGuid", guid.ToString("D"));
            row["Payload"] = json["payload"]?.ToJsonString(Store.JsonOut) ?? "{}";
            row["Result"] = json["result"]?.ToJsonString(Store.JsonOut) ?? "{}";
            row["ExternalCommsModelKey"] = JsonText(json["externalCommsModelKey"]);
            row["ClientRefrigerantJob_Guid"] = GuidText(json["clientRefrigerantJob_Guid"]);
            row["VesselStockLocation_Guid"] = GuidText(json["vesselStockLocation_Guid"]);
            row["Deleted"] = JsonText(json["deleted"]) is "1" or "true" ? "1" : "0";
            return Saved(response, row);
        }

        static string GuidText(JsonNode node) => Guid.TryParse(JsonText(node), out var g) ? g.ToString("D") : Guid.Empty.ToString("D");

        string SaveImage(Call call)
        {
            const string response = "SaveProjectImageDataResponse";
            var json = ParseJson(call.Body);
            if (json == null) return SaveFailed(response, "The body is not JSON.");
            var order = JsonText(json["customerorder"]);
            var image = json["imagepayload"] as JsonObject;
            if (string.IsNullOrWhiteSpace(order) || image == null || string.IsNullOrEmpty(JsonText(image["Image"])))
                return SaveFailed(response, "customerorder and imagepayload.Image are required.");
            // No guid is sent: every call is a new photo.
            var row = Upsert("ProjectImageData", call.Engineer.ServerID, "LocalGuid", null);
            row["LocalGuid"] = Guid.NewGuid().ToString("D");
            row["CustomerOrder"] = order;
            row["Image"] = JsonText(image["Image"]);
            row["FullName"] = JsonText(image["UploadedBy"]) is { Length: > 0 } by ? by : call.Engineer.FullName;
            return Saved(response, row);
        }

        string SaveToken(Call call)
        {
            const string response = "SaveExternalCommsTokenResponse";
            var json = ParseJson(call.Body);
            if (json == null) return SaveFailed(response, "The body is not JSON.");
            // No guid is sent: one token per engineer.
            var row = Upsert("ExternalCommsToken", call.Engineer.ServerID, Store.OwnerKey, I(call.Engineer.ServerID));
            row["AccessToken"] = JsonText(json["accessToken"]);
            row["RefreshToken"] = JsonText(json["refreshToken"]);
            row["ExpiresIn"] = JsonText(json["expiresIn"]);
            row["GeneratedDate"] = JsonText(json["generatedDate"]);
            row["Deleted"] = JsonText(json["deleted"]) is "1" or "true" ? "1" : "0";
            return Saved(response, row);
        }

        // ---------------------------------------------------------------- the rest

        string FetchOrderImages(Call call)
        {
            var order = call.Q("CustomerOrder") ?? string.Empty;
            var rows = Store.Table("ProjectImageData")
                .Where(r => r.GetValueOrDefault("Deleted") != "1" && string.Equals(r.GetValueOrDefault("CustomerOrder"), order, StringComparison.OrdinalIgnoreCase))
                .Select(r => new Dictionary<string, string>
                {
                    ["ProjectImage"] = new JsonObject { ["Image"] = r.GetValueOrDefault("Image") ?? "" }.ToJsonString(Store.JsonOut),
                    ["FullName"] = r.GetValueOrDefault("FullName") ?? "",
                });
            return Envelope(true, Section("FetchOrderImagesResponse", rows));
        }

        string JobSummary(Call call)
        {
            var to = call.Q("To") ?? string.Empty;
            if (string.IsNullOrWhiteSpace(to))
                return Envelope(true, Section("SendJobSummaryResponse", ("Success", "0"), ("Msg", "No recipient given.")));
            RecordMail(new JsonObject
            {
                ["Kind"] = "JobSummary",
                ["EngineerKey"] = call.Engineer.ServerID,
                ["To"] = to,
                ["Bcc"] = call.Q("Blind") ?? "",
                ["Subject"] = call.Q("Subject") ?? "",
                ["Body"] = call.Q("Xml") ?? "",
            });
            return Envelope(true, Section("SendJobSummaryResponse", ("Success", "1"), ("Msg", "Job summary sent to " + to + ".")));
        }

        string RecordException(Call call)
        {
            WriteLog("exceptions.log",
                $"{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss} engineer={call.Q("EngineerKey") ?? "?"} user={call.Engineer.UserName}{Environment.NewLine}" +
                $"{call.Q("ExceptionStack") ?? ""}{Environment.NewLine}---{Environment.NewLine}");
            return Envelope(true);
        }

        string CylinderLookup(Call call)
        {
            var serviceAccount = call.UserName == LookupUser && call.Password == LookupPassword;
            if (!serviceAccount && Store.FindEngineer(call.UserName, call.Password) == null)
                return Envelope(false, Message(RefusalText));
            var number = (call.Q("CylNo") ?? string.Empty).Trim();
            var stock = Store.Table("VesselStock").FirstOrDefault(r => r.GetValueOrDefault("Deleted") != "1" &&
                number.Length > 0 && string.Equals(r.GetValueOrDefault("CylinderNumber"), number, StringComparison.OrdinalIgnoreCase));
            if (stock == null) return Envelope(true, Section("GTOCylinderLookup_Fetch", Array.Empty<Dictionary<string, string>>()));

            var product = Store.Table("Product").FirstOrDefault(p => p.GetValueOrDefault("ServerID") == stock.GetValueOrDefault("ProductKey"));
            // The customer: the account of the site the cylinder last went to, if any.
            var lastSite = Store.Table("VesselStockLocation")
                .Where(l => l.GetValueOrDefault("Deleted") != "1" && l.GetValueOrDefault("VesselStock_Guid") == stock.GetValueOrDefault("LocalGuid")
                            && Guid.TryParse(l.GetValueOrDefault("Location_Guid"), out var g) && g != Guid.Empty)
                .OrderBy(l => l.GetValueOrDefault("CreatedDate")).LastOrDefault();
            var site = lastSite == null ? null : Store.Table("Location").FirstOrDefault(l => l.GetValueOrDefault("LocalGuid") == lastSite["Location_Guid"]);
            var customer = site == null ? null : Store.Table("EndCustomer").FirstOrDefault(c => c.GetValueOrDefault("LocalGuid") == site.GetValueOrDefault("EndCustomer_Guid"));

            return Envelope(true, Section("GTOCylinderLookup_Fetch",
                ("RentalDispatchId", stock["ServerID"]),
                ("CylinderNumber", stock.GetValueOrDefault("CylinderNumber") ?? ""),
                ("Product", product?.GetValueOrDefault("ProductName") ?? ""),
                ("Size", stock.GetValueOrDefault("Capacity") ?? "0"),
                ("CustomerNumber", customer?.GetValueOrDefault("AccountCode") ?? ""),
                ("CylinderType", stock.GetValueOrDefault("VesselTypeKey") ?? "0")));
        }

        void RecordMail(JsonObject mail)
        {
            mail["Date"] = Store.Now();
            WriteLog("outbox.jsonl", mail.ToJsonString(Store.JsonOut) + Environment.NewLine);
        }
    }
}
