/*
 * Writes diagnostic lines through ErrorsLogger about RestSharp calls: the target of the bootstrap
 * company lookup, and a one-line summary of each request and response. LogExchange accepts a null
 * client, request or response, and builds the absolute URL with BuildUrl. It appends optional
 * fields only when they carry information. An ErrorException, when present, is logged as a
 * separate error after the summary line. The methods only read the request and response objects.
 */
using System;
using System.Text;
using RestSharp;

namespace RaldeNo.Services.Core
{
    /// <summary>Log detalhado para diagnóstico de integração MS ↔ Web (fail-forward, sem alterar fluxo).</summary>
    internal static class IntegrationHttpDebugLogger
    {
        /// <summary>
        /// Logs the same URL that a GET on api/integration/companies/{id} against this base would
        /// hit; the Auth line is fixed text, not read from the client.
        /// </summary>
        public static void LogBootstrapTarget(string baseUrl, int companyId)
        {
            ErrorsLogger.Log("[HTTP DEBUG][Bootstrap] Parâmetros antes de GET empresa:");
            ErrorsLogger.Log("  BaseUrl:   " + (baseUrl ?? "(null)"));
            ErrorsLogger.Log("  CompanyId: " + companyId);
            ErrorsLogger.Log("  URL:       " + BuildUrl(baseUrl, "api/integration/companies/" + companyId));
            ErrorsLogger.Log("  Auth:      HTTP Basic — usuário = CompanyId (RestSharp HttpBasicAuthenticator)");
        }

        public static void LogExchange(string context, RestClient client, RestRequest request, IRestResponse response, long? durationMilliseconds = null)
        {
            var absoluteUrl = BuildUrl(client?.BaseUrl?.ToString(), request?.Resource);
            var sb = new StringBuilder();
            // A null request leaves the method empty, and a null response prints "(sem response)"
            // in both status fields.
            sb.Append("[HTTP DEBUG][").Append(context).Append("] ");
            sb.Append(request?.Method).Append(" ");
            sb.Append(absoluteUrl);
            sb.Append(" | HTTP=");
            sb.Append(FormatStatusCode(response));
            sb.Append(" | ResponseStatus=");
            sb.Append(response != null ? response.ResponseStatus.ToString() : "(sem response)");

            if (durationMilliseconds.HasValue)
            {
                sb.Append(" | Duração=").Append(durationMilliseconds.Value).Append("ms");
            }

            var description = response != null ? response.StatusDescription : null;
            // The description is skipped when, after trimming, it repeats the status code name
            // ignoring case, e.g. "OK" with StatusCode OK.
            if (!string.IsNullOrWhiteSpace(description))
            {
                var normalizedCode = response.StatusCode.ToString();
                if (!string.Equals(description.Trim(), normalizedCode, StringComparison.OrdinalIgnoreCase))
                {
                    sb.Append(" | Descrição=").Append(OneLine(description));
                }
            }

            if (!string.IsNullOrWhiteSpace(response != null ? response.ErrorMessage : null))
            {
                sb.Append(" | Erro=").Append(OneLine(response.ErrorMessage));
            }

            // ResponseUri is shown only when it differs from the requested URL, ignoring a
            // trailing slash and letter case, so a response from another address stands out.
            if (response != null && response.ResponseUri != null &&
                !string.Equals(response.ResponseUri.AbsoluteUri.TrimEnd('/'), absoluteUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(" | ResponseUri=").Append(response.ResponseUri);
            }

            if (!string.IsNullOrWhiteSpace(response != null ? response.ContentType : null))
            {
                sb.Append(" | ContentType=").Append(OneLine(response.ContentType));
            }

            // Negative lengths are skipped, so only a known length is printed.
            if (response != null && response.ContentLength >= 0)
            {
                sb.Append(" | ContentLength=").Append(response.ContentLength);
            }

            ErrorsLogger.Log(sb.ToString());

            if (response != null && response.ErrorException != null)
            {
                ErrorsLogger.LogError("[HTTP DEBUG]", context + " ErrorException", response.ErrorException);
            }
        }

        /// <summary>
        /// Replaces CR and LF with spaces so one log entry stays on one line; callers check for
        /// null or blank first, because a null value would throw here.
        /// </summary>
        private static string OneLine(string value)
        {
            return value.Replace("\r", " ").Replace("\n", " ");
        }

        private static string BuildUrl(string baseUrl, string resource)
        {
            if (string.IsNullOrEmpty(baseUrl))
            {
                return resource ?? "";
            }

            var normalizedBase = baseUrl.TrimEnd('/');
            var normalizedResource = (resource ?? "").TrimStart('/');
            return string.IsNullOrEmpty(normalizedResource)
                ? normalizedBase
                : normalizedBase + "/" + normalizedResource;
        }

        private static string FormatStatusCode(IRestResponse response)
        {
            if (response == null)
            {
                return "(sem response)";
            }

            var code = (int)response.StatusCode;
            // Code 0 means no HTTP status arrived, as on a timeout or connection failure, so the
            // text points to ResponseStatus and ErrorMessage; otherwise the output looks like "404
            // NotFound".
            if (code == 0)
            {
                return "0 (não recebido — ver ResponseStatus/ErrorMessage)";
            }

            return code + " " + response.StatusCode;
        }
    }
}
