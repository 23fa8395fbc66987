// Test support: starts the stand-ins from stubs/ on free loopback ports and points the program's
// settings at them, runs the start (example/) as a user does, and resets the engine between tests.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<StandIns>
{
}

/// <summary>
/// The web stand-in, started once before any test, with VENDOR_URL and DOWNLOADS_URL set before
/// the program reads them.
/// </summary>
public class StandIns : IDisposable
{
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    public readonly int WebPort = FreePort();
    private readonly Process web;

    public StandIns()
    {
        // Many tests leave socket threads waiting; enough pool threads keep later tests' sockets timely.
        ThreadPool.SetMinThreads(64, 64);
        web = StartMono("WebStandIn.exe", WebPort.ToString());
        WaitForPort(WebPort);
        Environment.SetEnvironmentVariable("VENDOR_URL", "http://127.0.0.1:" + WebPort);
        Environment.SetEnvironmentVariable("DOWNLOADS_URL", "http://127.0.0.1:" + WebPort);
    }

    public void Dispose()
    {
        Stop(web);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static Process StartMono(string exe, string arguments)
    {
        var process = Process.Start(Info(exe, arguments));
        process.OutputDataReceived += (sender, e) => { };
        process.ErrorDataReceived += (sender, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    /// <summary>
    /// The start runs under its player's name (example/ ships Mono's runtime under that name), as
    /// the engine's player does; the other programs run under mono.
    /// </summary>
    private static ProcessStartInfo Info(string exe, string arguments)
    {
        string runtime = exe == "AltTesterDesktop.x86_64.exe" ? Path.Combine(Bin, "AltTesterDesktop.x86_64") : "mono";
        return new ProcessStartInfo(runtime, "\"" + Path.Combine(Bin, exe) + "\" " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
    }

    public static void Stop(Process process)
    {
        if (process != null && !process.HasExited)
        {
            process.Kill();
            process.WaitForExit(5000);
        }
    }

    public static void WaitForPort(int port)
    {
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return;
                }
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("Nothing listens on port " + port);
    }

    /// <summary>
    /// Runs the start with the given command line; returns its exit code and what it printed.
    /// </summary>
    public static (int code, string output) RunDesktop(string arguments, int timeoutMs = 60000, string exe = "AltTesterDesktop.x86_64.exe")
    {
        using (var process = Process.Start(Info(exe, arguments)))
        {
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(timeoutMs))
            {
                process.Kill();
            }
            process.WaitForExit();
            return (process.ExitCode, output.Result + error.Result);
        }
    }
}
