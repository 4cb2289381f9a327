// Stand-in for the internal web API that the core library's repositories and the validator call
// (api/integration/...). It cannot be had here, so this small HttpListener console answers the
// same endpoints on 127.0.0.1: companies come from a JSON data file, HTTP Basic auth with the
// company id as user; what it is sent is kept in memory and printed.
// Usage: mono InternalApi.exe <port> <companies.json>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InternalApi
{
    internal static class Program
    {
        // Formato de data que os repositórios leem (dd/MM/yyyy HH:mm:ss).
        private static readonly JsonSerializerSettings Output = new JsonSerializerSettings { DateFormatString = "dd/MM/yyyy HH:mm:ss" };

        private static readonly Dictionary<int, JObject> Companies = new Dictionary<int, JObject>();
        private static readonly List<JObject> Accesses = new List<JObject>();
        private static readonly Dictionary<string, string> Stored = new Dictionary<string, string>();

        private static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Uso: InternalApi.exe <porta> <companies.json>");
                Environment.Exit(2);
            }

            foreach (JObject entry in JArray.Parse(File.ReadAllText(args[1])))
            {
                Companies[(int)entry["Id"]] = entry;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Internal API stand-in em http://127.0.0.1:{0}/ com {1} empresa(s).", args[0], Companies.Count);

            while (true)
            {
                var context = listener.GetContext();
                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                int status;
                string answer;
                try
                {
                    answer = Handle(context.Request, body, out status);
                }
                catch (Exception exception)
                {
                    status = 400;
                    answer = exception.Message;
                }

                Console.WriteLine("{0} {1} {2}-> {3}", context.Request.HttpMethod, context.Request.Url.PathAndQuery,
                    body.Length > 0 ? body + " " : string.Empty, status);

                var bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Handle(HttpListenerRequest request, string body, out int status)
        {
            status = 200;
            var path = request.Url.AbsolutePath.Trim('/');
            var parts = path.Split('/');

            // Basic auth: usuário = id da empresa. Empresa desconhecida 404, senha errada 401.
            var company = Authenticate(request.Headers["Authorization"], out status);
            if (company == null || parts.Length < 3 || parts[0] != "api" || parts[1] != "integration")
            {
                status = company == null ? status : 404;
                return null;
            }

            var companyId = (int)company["Id"];
            var method = request.HttpMethod;
            var resource = string.Join("/", parts.Skip(2));

            if (method == "GET" && parts[2] == "companies" && parts.Length == 4)
            {
                if (parts[3] != companyId.ToString())
                {
                    status = 404;
                    return null;
                }

                return company["Company"].ToString(Formatting.None);
            }

            if (parts[2] == "accesses")
            {
                return HandleAccesses(request, method, parts, body, companyId, out status);
            }

            if (method == "GET" && resource == "pms/apphits/rooming-list")
            {
                return RoomingList(company, out status);
            }

            if ((method == "PUT" && (resource == "accountStatements" || resource == "linkstatus" || resource == "pmscommunicationstatus"
                    || resource == "integrationservicestatus" || resource == "logsservicestatus"))
                || (method == "POST" && resource == "commands"))
            {
                var value = body.Length > 0 ? body : request.Url.Query;
                Stored[companyId + " " + resource] = value;
                Console.WriteLine("  empresa {0} {1} = {2}", companyId, resource, value);
                return null;
            }

            status = 404;
            return null;
        }

        private static JObject Authenticate(string header, out int status)
        {
            status = 401;
            if (header == null || !header.StartsWith("Basic "))
            {
                return null;
            }

            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            var separator = pair.IndexOf(':');
            int id;
            JObject company;
            if (separator < 0 || !int.TryParse(pair.Substring(0, separator), out id) || !Companies.TryGetValue(id, out company))
            {
                status = 404;
                return null;
            }

            if ((string)company["Password"] != pair.Substring(separator + 1))
            {
                return null;
            }

            status = 200;
            return company;
        }

        private static string HandleAccesses(HttpListenerRequest request, string method, string[] parts, string body, int companyId, out int status)
        {
            status = 200;
            if (method == "GET" && parts.Length == 3)
            {
                var filter = request.QueryString["status"];
                var apartment = request.QueryString["apartment"];
                var login = request.QueryString["login"];
                var found = Accesses.Where(a => (int)a["CompanyId"] == companyId
                        && (filter == null || filter == "All" || filter == (((int)a["Status"]) == 0 ? "Open" : "Closed"))
                        && (apartment == null || apartment == (string)a["Apartment"])
                        && (login == null || login == (string)a["Login"]))
                    .Select(a => { var copy = (JObject)a.DeepClone(); copy.Remove("CompanyId"); return copy; });

                return JsonConvert.SerializeObject(found, Output);
            }

            if (method == "POST" && parts.Length == 3)
            {
                var access = JObject.Parse(body);
                access["Id"] = Accesses.Count + 1;
                access["CompanyId"] = companyId;
                Accesses.Add(access);
                return JsonConvert.SerializeObject(access["Id"]);
            }

            var closing = parts.Length == 5 && parts[3] == "close";
            int id;
            var existing = method == "PUT" && int.TryParse(parts[parts.Length - 1], out id) && (closing || parts.Length == 4)
                ? Accesses.FirstOrDefault(a => (int)a["Id"] == id && (int)a["CompanyId"] == companyId)
                : null;
            if (existing == null)
            {
                status = 404;
                return null;
            }

            if (closing)
            {
                existing["Status"] = 1;
            }
            else
            {
                existing.Merge(JObject.Parse(body));
                existing["Id"] = int.Parse(parts[3]);
                existing["CompanyId"] = companyId;
            }

            return null;
        }

        // Responde pela configuração da empresa: 409 quando o PMS não é App Hits, 502 quando as
        // configurações da App Hits estão incompletas.
        private static string RoomingList(JObject company, out int status)
        {
            var integration = company["Company"]["IntegrationConfiguration"] as JObject;
            var pms = integration == null ? null : integration["Pms"];
            if (pms == null || (pms.Type == JTokenType.Integer ? (int)pms != 15 : !string.Equals((string)pms, "AppHits", StringComparison.OrdinalIgnoreCase)))
            {
                status = 409;
                return "{\"Message\":\"A empresa não está integrada à App Hits.\"}";
            }

            var settings = integration["AppHitsApi"] as JObject;
            if (settings == null || string.IsNullOrEmpty((string)settings["IntegrationUrl"]) || string.IsNullOrEmpty((string)settings["TenantName"])
                || string.IsNullOrEmpty((string)settings["SsoKey"]) || !((int?)settings["PropertyCode"] > 0) || !((int?)settings["ApplicationCode"] > 0))
            {
                status = 502;
                return "{\"Message\":\"Configurações da App Hits incompletas.\"}";
            }

            status = 200;
            return "[]";
        }
    }
}
