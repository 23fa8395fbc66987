/*
 * Downloads a JSON document from a fixed address under the downloads base URL and turns it into an
 * immutable record holding a version string and three per-platform download URLs.
 * FetchConfigurationAsync performs the GET, rejects a blank body, then passes the text to
 * parseConfiguration, which reads each field through getRequiredValue. Network errors, timeouts,
 * an empty body and a missing or blank key all surface as InvalidOperationException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Class used to manage the configuration of AltTester CLI app
/// </summary>
public class CLIConfiguration
{
    private static readonly string CONFIG_URL = AltTesterDesktop.Networking.NetworkController.DOWNLOADS_URL + "/cli/cli-config.json";
    private const string VERSION_KEY = "CLI_VERSION";
    private const string WINDOWS_URL_KEY = "WINDOWS_X64_URL";
    private const string MACOS_X64_URL_KEY = "MACOS_X64_URL";
    private const string MACOS_ARM64_URL_KEY = "MACOS_ARM64_URL";

    public string Version { get; }
    public string WindowsX64Url { get; }
    public string MacOSX64Url { get; }
    public string MacOSARM64Url { get; }

    public CLIConfiguration(string version, string windowsX64Url, string macOSX64Url, string macOSARM64Url)
    {
        Version = version;
        WindowsX64Url = windowsX64Url;
        MacOSX64Url = macOSX64Url;
        MacOSARM64Url = macOSARM64Url;
    }

    public static async Task<CLIConfiguration> FetchConfigurationAsync()
    {
        try
        {
            using (var client = new HttpClient())
            {
                // HttpClient reports this 30-second limit being exceeded as a
                // TaskCanceledException, which the second catch turns into the timeout message.
                client.Timeout = TimeSpan.FromSeconds(30);
                var response = await client.GetStringAsync(CONFIG_URL);
                
                // A body of only spaces or newlines counts as empty, so JSON parsing is never
                // attempted on it.
                if (string.IsNullOrWhiteSpace(response))
                {
                    throw new InvalidOperationException("Failed to fetch CLI configuration: empty response");
                }

                return parseConfiguration(response);
            }
        }
        catch (HttpRequestException ex)
        {
            // The original exception is kept as the inner exception so callers can still see the
            // underlying network cause.
            throw new InvalidOperationException($"Failed to fetch CLI configuration from {CONFIG_URL}: {ex.Message}", ex);
        }
        catch (TaskCanceledException ex)
        {
            throw new InvalidOperationException($"Timeout while fetching CLI configuration from {CONFIG_URL}", ex);
        }
    }

    private static CLIConfiguration parseConfiguration(string jsonResponse)
    {
        var json = JObject.Parse(jsonResponse);

        var version = getRequiredValue(json, VERSION_KEY, "Version");
        var windowsX64Url = getRequiredValue(json, WINDOWS_URL_KEY, "Windows download URL");
        var macOSX64Url = getRequiredValue(json, MACOS_X64_URL_KEY, "macOS x64 download URL");
        var macOSARM64Url = getRequiredValue(json, MACOS_ARM64_URL_KEY, "macOS ARM64 download URL");

        return new CLIConfiguration(version, windowsX64Url, macOSX64Url, macOSARM64Url);
    }

    private static string getRequiredValue(JObject json, string key, string description)
    {
        // A key missing from the object gives null through the ?. operator. A number is accepted
        // as its text, so 2 becomes "2".
        var value = json[key]?.ToString();
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException($"CLI configuration is missing {description}");
        }
        return value;
    }
}
