// Fixture: the stand-in adapter (stubs/, a stand-in for an ELM327-style adapter and the vehicle
// behind it, not a real one) served on its own socat pty pair by stubs/start-adapter.sh.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PELVALIN.Tests;

public sealed class StandInAdapter : IDisposable
{
    readonly Process process;
    readonly string folder = Directory.CreateTempSubdirectory("standin-").FullName;

    /// <summary>The library-side port, for Devbus.Create.</summary>
    public string PortName { get; }

    public StandInAdapter() : this("") { }

    /// <param name="options">Options for the stand-in, e.g. "--no-banner" or "--plain-elm".
    /// Internal: xunit wants a class fixture to have one public constructor.</param>
    internal StandInAdapter(string options)
    {
        PortName = Path.Combine(folder, "port");
        var start = new ProcessStartInfo("setsid") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { "bash", Script(), PortName }.Concat(options.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            start.ArgumentList.Add(a);
        var ready = new TaskCompletionSource();
        var errors = new System.Text.StringBuilder();
        process = new Process { StartInfo = start };
        process.OutputDataReceived += (_, e) =>
        {
            if (e.Data == "ready") ready.TrySetResult();
            else if (e.Data == null) ready.TrySetException(new InvalidOperationException("stand-in adapter ended: " + errors));
        };
        process.ErrorDataReceived += (_, e) => { lock (errors) errors.AppendLine(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!ready.Task.Wait(TimeSpan.FromMinutes(3)) || !File.Exists(PortName))
        {
            Dispose();
            throw new TimeoutException("stand-in adapter not ready: " + errors);
        }
    }

    /// <summary>stubs/start-adapter.sh, found from this file's path or the working folders.</summary>
    static string Script([CallerFilePath] string source = "")
    {
        foreach (var from in new[] { Path.GetDirectoryName(source), AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (var d = from; !string.IsNullOrEmpty(d); d = Path.GetDirectoryName(d))
                if (File.Exists(Path.Combine(d, "stubs", "start-adapter.sh")))
                    return Path.Combine(d, "stubs", "start-adapter.sh");
        throw new FileNotFoundException("stubs/start-adapter.sh");
    }

    [DllImport("libc", SetLastError = true)]
    static extern int kill(int pid, int signal);

    /// <summary>Stops the script, socat and the stand-in: setsid made the script a group leader.</summary>
    public void Dispose()
    {
        if (!process.HasExited)
        {
            kill(-process.Id, 15);
            if (!process.WaitForExit(5000)) kill(-process.Id, 9);
            process.WaitForExit();
        }
        process.Dispose();
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }
}
