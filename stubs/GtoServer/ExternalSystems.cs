// Stands in for the third-party job systems that the company's VCSHost web service configures for an engineer
// (ExternalCommsAuth / ExternalCommsModel rows): an API-key job system, a simPRO-style system and the systems that
// take completed-job and cylinder-pickup payloads (Default and SolmeTec shapes). Written from the GTO app's calls
// (ExternalCommsAccess, ExternalAuthApiKey.CreateMessage, ExternalListViewModel, ExternalJobListViewModel,
// ExtermalJobItemViewModel, LogonViewModel.GetClientBuildDetails, PayloadData.SendToServer), not from any real server.
//
// Served under /external/ of this same program; the seeded ExternalCommsAuth.BaseUrl and absolute
// ExternalCommsModel.Endpoint values say "{BaseUrl}", which the permission download replaces with this server's address.
//   GET  /external/apikey/jobs/<search>?apikey=KEY   JSON array of jobs (fields named as the model's ActionMappingJson says)
//   POST /external/simpro/jobs/lookup                body {"CompanyID":n,"JobID":n} (or {"Username":u}) -> {"Data":{job}}
//   POST /external/simpro/company/details            body {} -> {"Data":{"MultiCompany":"true","Companies":[{ID,Name}]}}
//   POST /external/<system>/oauth2/token             OAuth 2 token endpoint (form body): grant_type=client_credentials with the
//                                                    client_id/client_secret of an ExternalCommsAuth row, or grant_type=refresh_token
//                                                    with a refresh token it issued (which it then revokes) -> {access_token,
//                                                    token_type, expires_in, refresh_token}; ThirdParty.TokenSeconds = lifetime (3600)
//   POST /external/<anything else>                   a payload delivered: recorded, answered {"Message":"..."}
// Every other call must carry a known key: ?<ApiKeyName>=<ApiKey> of a stored ExternalCommsAuth row, or
// "Authorization: Bearer <that ApiKey, or an unexpired access token the token endpoint issued>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace GtoBackEnd
{
    public sealed partial class GtoServer
    {
        (int, string) External(HttpListenerRequest request, string path, string body, string root)
        {
            if (request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase) && path.EndsWith("/oauth2/token", StringComparison.OrdinalIgnoreCase))
                return Token(ParseQuery(body));

            var query = ParseQuery(request.Url.Query);
            if (!ExternalKeyAccepted(query, request.Headers["Authorization"]))
                return (401, Json(new JsonObject { ["Message"] = "Invalid or missing API key." }));

            var third = Store.Data.ThirdParty;
            var rest = path.Substring("/external/".Length);
            var verb = request.HttpMethod.ToUpperInvariant();
            var json = ParseJson(body);

            if (verb == "GET" && rest.StartsWith("apikey/jobs", StringComparison.OrdinalIgnoreCase))
            {
                var search = Uri.UnescapeDataString(rest.Substring("apikey/jobs".Length).Trim('/')).Trim();
                var jobs = (third["ApiKeyJobs"] as JsonArray ?? new JsonArray())
                    .OfType<JsonObject>()
                    .Where(j => search.Length == 0 || j.Any(kv => kv.Value is JsonValue v &&
                        v.ToString().IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0));
                return (200, new JsonArray(jobs.Select(j => (JsonNode)j.DeepClone()).ToArray()).ToJsonString(Store.JsonOut));
            }

            if (verb == "POST" && rest.Equals("simpro/jobs/lookup", StringComparison.OrdinalIgnoreCase))
            {
                var jobs = (third["SimProJobs"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
                var jobId = JsonText(json?["JobID"]);
                var companyId = JsonText(json?["CompanyID"]);
                JsonObject job;
                if (jobId.Length > 0)
                {
                    job = jobs.FirstOrDefault(j => JsonText(j["ID"]) == jobId &&
                        (companyId.Length == 0 || companyId == "0" || JsonText(j["CompanyID"]) == companyId));
                }
                else
                {
                    // {"Username":u} carries no job number: answer that engineer's first job, if any is assigned.
                    var user = JsonText(json?["Username"]);
                    job = jobs.FirstOrDefault(j => string.Equals(JsonText(j["Username"]), user, StringComparison.OrdinalIgnoreCase));
                }
                return job == null
                    ? (404, Json(new JsonObject { ["Message"] = "Job " + jobId + " was not found." }))
                    : (200, Json(new JsonObject { ["Data"] = job.DeepClone() }));
            }

            if (verb == "POST" && rest.Equals("simpro/company/details", StringComparison.OrdinalIgnoreCase))
            {
                var companies = third["SimProCompanies"] as JsonArray ?? new JsonArray();
                return (200, Json(new JsonObject
                {
                    ["Data"] = new JsonObject
                    {
                        ["MultiCompany"] = companies.Count > 1 ? "true" : "false",
                        ["Companies"] = companies.DeepClone(),
                    }
                }));
            }

            if (verb == "POST") return (200, Deliver(rest, body, json));

            return (404, Json(new JsonObject { ["Message"] = "Not found: " + path }));
        }

        bool ExternalKeyAccepted(Dictionary<string, string> query, string authorization)
        {
            var bearer = authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? authorization.Substring(7).Trim() : null;
            foreach (var auth in Store.Table("ExternalCommsAuth"))
            {
                var key = auth.GetValueOrDefault("ApiKey");
                var name = auth.GetValueOrDefault("ApiKeyName");
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(name) && query.TryGetValue(name, out var given) && given == key) return true;
                if (!string.IsNullOrEmpty(bearer) && (bearer == key || bearer == auth.GetValueOrDefault("AccessToken"))) return true;
            }
            var now = DateTime.UtcNow;
            return !string.IsNullOrEmpty(bearer) && Tokens().OfType<JsonObject>().Any(t => JsonText(t["AccessToken"]) == bearer
                && JsonText(t["Revoked"]) != "true" && DateTime.Parse(JsonText(t["ExpiresAt"]), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) > now);
        }

        JsonArray Tokens()
        {
            var third = Store.Data.ThirdParty;
            if (third["Tokens"] is not JsonArray tokens)
            {
                tokens = new JsonArray();
                third["Tokens"] = tokens;
            }
            return tokens;
        }

        /// <summary>The OAuth 2 token endpoint: signs a client in, or swaps a refresh token for a new pair.</summary>
        (int, string) Token(Dictionary<string, string> form)
        {
            var grant = form.GetValueOrDefault("grant_type") ?? string.Empty;
            var tokens = Tokens();
            string clientId;
            if (grant == "client_credentials")
            {
                clientId = form.GetValueOrDefault("client_id") ?? string.Empty;
                var secret = form.GetValueOrDefault("client_secret") ?? string.Empty;
                if (clientId.Length == 0 || !Store.Table("ExternalCommsAuth").Any(a => a.GetValueOrDefault("ClientId") == clientId && a.GetValueOrDefault("ClientSecret") == secret))
                    return (401, Json(new JsonObject { ["error"] = "invalid_client", ["error_description"] = "The client id or secret is not recognised." }));
            }
            else if (grant == "refresh_token")
            {
                var old = tokens.OfType<JsonObject>().FirstOrDefault(t => JsonText(t["RefreshToken"]) == (form.GetValueOrDefault("refresh_token") ?? "") && JsonText(t["Revoked"]) != "true");
                if (old == null)
                    return (400, Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "The refresh token is not valid." }));
                old["Revoked"] = "true";
                clientId = JsonText(old["ClientId"]);
            }
            else
            {
                return (400, Json(new JsonObject { ["error"] = "unsupported_grant_type", ["error_description"] = "Unsupported grant type: " + grant }));
            }

            var seconds = int.TryParse(JsonText(Store.Data.ThirdParty["TokenSeconds"]), out var s) && s > 0 ? s : 3600;
            var token = new JsonObject
            {
                ["AccessToken"] = "at-" + Guid.NewGuid().ToString("N"),
                ["RefreshToken"] = "rt-" + Guid.NewGuid().ToString("N"),
                ["ClientId"] = clientId,
                ["Grant"] = grant,
                ["ExpiresAt"] = DateTime.UtcNow.AddSeconds(seconds).ToString("o", CultureInfo.InvariantCulture),
            };
            tokens.Add(token);
            Store.Save();
            return (200, Json(new JsonObject
            {
                ["access_token"] = JsonText(token["AccessToken"]),
                ["token_type"] = "Bearer",
                ["expires_in"] = seconds,
                ["refresh_token"] = JsonText(token["RefreshToken"]),
            }));
        }

        /// <summary>A completed-job or cylinder-pickup payload: recorded in the store and in external-deliveries.jsonl.</summary>
        string Deliver(string endpoint, string body, JsonObject json)
        {
            var third = Store.Data.ThirdParty;
            if (third["Deliveries"] is not JsonArray deliveries)
            {
                deliveries = new JsonArray();
                third["Deliveries"] = deliveries;
            }
            if (json == null) return Json(new JsonObject { ["Message"] = "The payload is not JSON." });

            // The order's reference in either payload shape: Default {JobNumber}, SolmeTec {WorkOrder/FSID},
            // cylinder pickups {SerialNumber}.
            var reference = new[] { "JobNumber", "WorkOrder", "FSID" }.Select(k => JsonText(json[k])).FirstOrDefault(s => s.Length > 0);
            string message;
            if (reference != null && deliveries.OfType<JsonObject>().Any(d => JsonText(d["Endpoint"]) == endpoint && JsonText(d["Reference"]) == reference))
            {
                message = "This Order has already been created in the system";
            }
            else
            {
                var delivery = new JsonObject
                {
                    ["Id"] = deliveries.Count + 1,
                    ["Date"] = Store.Now(),
                    ["Endpoint"] = endpoint,
                    ["Reference"] = reference ?? JsonText(json["SerialNumber"]),
                    ["Payload"] = json.DeepClone(),
                };
                deliveries.Add(delivery);
                Store.Save();
                WriteLog("external-deliveries.jsonl", delivery.ToJsonString(Store.JsonOut) + Environment.NewLine);
                message = reference != null
                    ? "Order " + reference + " received."
                    : json["SerialNumber"] != null ? "Cylinder " + JsonText(json["SerialNumber"]) + " pickup received." : "Payload received.";
            }
            return Json(new JsonObject { ["Message"] = message, ["Id"] = deliveries.Count });
        }

        static string Json(JsonNode node) => node.ToJsonString(Store.JsonOut);
    }
}
