/*
 * Every request goes through send, which sets its own time limit because the shared HttpClient has
 * none, and swaps any failure for a response made on the spot. Those made-up responses carry no
 * RequestMessage, and callers use that to tell them from a real server answer.
 * CheckForInternetConnection, Get and Post each pick their own limit, while
 * GetSupportedSDKVersions builds on Get. The base URLs are read from the environment once, when
 * the class is first used, and every derived URL is fixed from that point on.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace AltTesterDesktop.Networking
{
    /// <summary>
    /// Supported SDK versions as published by the vendor site; empty strings when they cannot be read.
    /// </summary>
    public class SdkVersions
    {
        public string SupportedUnitySdk = "";
        public string SupportedUnrealSdk = "";
    }

    /// <summary>
    /// HTTP access to the vendor's web services. The base URLs come from the environment variables
    /// VENDOR_URL and DOWNLOADS_URL. Get and Post never throw: a time-out gives a 408 response and a
    /// failed send a 212 response whose body is SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION.
    /// </summary>
    public static class NetworkController
    {
        public static readonly string ALTTESTERDOTCOM = setting("VENDOR_URL", "https://vendor.example");
        public static readonly string DOWNLOADS_URL = setting("DOWNLOADS_URL", "https://downloads.example");
        public static readonly string LICENSE_MIDDLEWARE_URL = ALTTESTERDOTCOM + "/license-middleware";
        public static readonly string GET_LATEST_NEWS_URL = LICENSE_MIDDLEWARE_URL + "/latest-news";
        public static readonly string SUPPORTED_SDK_VERSIONS_URL = ALTTESTERDOTCOM + "/supported-sdk-versions";
        public static readonly string TRACKING_URL = ALTTESTERDOTCOM + "/tracking";

        private const int GET_TIMEOUT_MS = 30000;
        private const int CONNECTION_CHECK_TIMEOUT_MS = 5000;
        /// <summary>
        /// The infinite timeout leaves the CancellationTokenSource in send as the only limit, so
        /// each caller can choose its own, such as 5000 ms for the connection check or 30000 ms for
        /// Get.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private static string setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            // An unset or whitespace-only variable falls back to the default. TrimEnd strips every
            // trailing slash, so a value ending in "//" still joins with "/license-middleware"
            // through exactly one slash.
            return (string.IsNullOrWhiteSpace(value) ? defaultValue : value.Trim()).TrimEnd('/');
        }

        public static async Task<bool> CheckForInternetConnection(bool printLogError)
        {
            var response = await send(() => new HttpRequestMessage(HttpMethod.Get, ALTTESTERDOTCOM + "/"), CONNECTION_CHECK_TIMEOUT_MS).ConfigureAwait(false);
            // The failed-send answer uses status 212, which IsSuccessStatusCode counts as success.
            // Only the RequestMessage check rejects it here.
            if (response.IsSuccessStatusCode && response.RequestMessage != null)
            {
                return true;
            }
            if (printLogError)
            {
                LogsUtils.Log(LogType.Error, "No internet connection: " + ALTTESTERDOTCOM + " answered " + (int)response.StatusCode + ".");
            }
            return false;
        }

        public static Task<HttpResponseMessage> Get(string url)
        {
            return send(() => new HttpRequestMessage(HttpMethod.Get, url), GET_TIMEOUT_MS);
        }

        /// <summary>
        /// Tries up to retries times (at least once) while the request times out or fails to send.
        /// The content is read once and re-created for each try, as an HttpContent is sent only once.
        /// </summary>
        public static async Task<HttpResponseMessage> Post(string url, HttpContent content, int retries, int timeoutMs)
        {
            // The body is read before the loop, so the caller's content is consumed once whatever
            // the number of tries.
            byte[] body = await content.ReadAsByteArrayAsync().ConfigureAwait(false);
            MediaTypeHeaderValue contentType = content.Headers.ContentType;
            HttpResponseMessage response = null;
            // Math.Max makes retries of 0 or less still send once. With retries = 3 and every try
            // timing out, three requests go out and the last 408 is returned.
            for (int i = 0; i < Math.Max(1, retries); i++)
            {
                response = await send(() =>
                {
                    var retryContent = new ByteArrayContent(body);
                    retryContent.Headers.ContentType = contentType;
                    return new HttpRequestMessage(HttpMethod.Post, url) { Content = retryContent };
                }, timeoutMs).ConfigureAwait(false);
                // Only the made-up answers (time-out, failed send) carry no request: a server's answer ends the tries.
                if (response.RequestMessage != null)
                {
                    break;
                }
            }
            return response;
        }

        public static async Task<SdkVersions> GetSupportedSDKVersions()
        {
            var versions = new SdkVersions();
            var response = await Get(SUPPORTED_SDK_VERSIONS_URL).ConfigureAwait(false);
            // A failed send's 212 also passes this test, so its body reaches the parser. A body
            // that is not valid JSON lands in the catch and leaves the empty versions.
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    // DeserializeObject gives null for a body of "null", and the fallback keeps
                    // the empty versions in that case.
                    versions = JsonConvert.DeserializeObject<SdkVersions>(await response.Content.ReadAsStringAsync().ConfigureAwait(false)) ?? versions;
                }
                catch (JsonException e)
                {
                    LogsUtils.Log(LogType.Warning, "The supported SDK versions could not be read: " + e.Message);
                }
            }
            // An explicit JSON null overwrites the "" defaults, so these lines put them back.
            versions.SupportedUnitySdk = versions.SupportedUnitySdk ?? "";
            versions.SupportedUnrealSdk = versions.SupportedUnrealSdk ?? "";
            return versions;
        }

        private static async Task<HttpResponseMessage> send(Func<HttpRequestMessage> createRequest, int timeoutMs)
        {
            using (var cancellation = new CancellationTokenSource(timeoutMs))
            {
                try
                {
                    // The request is built here, inside the try, so every call sends a fresh
                    // message, and an exception from the factory also becomes a 212.
                    var response = await client.SendAsync(createRequest(), cancellation.Token).ConfigureAwait(false);
                    if (response.Content == null)
                    {
                        response.Content = new StringContent("");
                    }
                    return response;
                }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                {
                    return new HttpResponseMessage(HttpStatusCode.RequestTimeout) { Content = new StringContent(SubscriptionController.ERROR_WEBREQUEST_TIMEOUT) };
                }
                catch (Exception)
                {
                    return new HttpResponseMessage((HttpStatusCode)212) { Content = new StringContent(SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION) };
                }
            }
        }
    }
}
