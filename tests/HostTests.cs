/*
 * Integration tests that run the example host under Mono in a throwaway copy of its build output,
 * then check the exit code, the console output and the event log written to a local folder. Each
 * test changes the copy in one way, such as an empty user name, a deleted file or a swapped
 * module, and looks for the message logged for that case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class HostTests
{
    // Copies the example host's installation to a fresh folder, takes out one file or puts ByNameModule in the sample's
    // place, with the dependency that it asks for under NETTOOLS, runs Host.exe there under Mono and returns its exit
    // code, what it printed and the event log's text.
    static Tuple<int, string, string> RunHost(string arguments, string removedFile = null, bool byNameModule = false)
    {
        // Three levels above the tests' output folder is taken as the tests folder.
        string testsDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
        // The host's output is sought at the same relative output path under the sibling
        // examples/Host folder.
        string hostDir = Path.Combine(testsDir, "../examples/Host", AppDomain.CurrentDomain.BaseDirectory.Substring(testsDir.Length + 1));
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        foreach (string file in Directory.GetFiles(hostDir, "*", SearchOption.AllDirectories))
        {
            // Keeps subfolders such as TOOLS/UTILS/NETTOOLS; TrimStart only removes the Unix
            // separator left by the prefix.
            string copy = Path.Combine(dir, file.Substring(hostDir.Length).TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        if (removedFile != null)
            File.Delete(Path.Combine(dir, removedFile));
        if (byNameModule)
        {
            // Overwrites the sample module under the file name the host loads, so ByNameModule is
            // initialized instead.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ByNameModule.dll"), Path.Combine(dir, "TELBEVEX3.NETMODUL.DLL"), true);
            // Places the assembly that ByNameModule asks for by name in NETTOOLS, the folder
            // Sylarel.Interop.Modules.dll is resolved from.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xunit.abstractions.dll"),
                      Path.Combine(dir, "TOOLS/UTILS/NETTOOLS/xunit.abstractions.dll"));
        }
        string logDir = Path.Combine(dir, "eventlog");
        if (Directory.Exists(logDir))   // left by a run of the README's command in the host's folder
            Directory.Delete(logDir, true);

        var info = new ProcessStartInfo("mono", "Host.exe " + arguments)
        {
            WorkingDirectory = dir,
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        // Makes Mono ignore case in file paths, so upper-case names like TELBEVEX3.NETMODUL.DLL
        // still match.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        // Sends EventLog writes to .log files under logDir, which are read back after the run.
        info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + logDir;

        using (var process = Process.Start(info))
        {
            // Output is read to its end before WaitForExit, so a full pipe cannot stall the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            string log = string.Join("\n", Directory.GetFiles(logDir, "*.log", SearchOption.AllDirectories)
                                                  .Select(File.ReadAllText));
            Directory.Delete(dir, true);
            return Tuple.Create(process.ExitCode, output, log);
        }
    }

    [Fact]
    public void HostStartsAndInitializesTheModule()
    {
        var run = RunHost("Ali 1.0 TR");

        Assert.Equal(0, run.Item1);
        Assert.Contains("Ali 1.0 TR", run.Item2);
        Assert.Contains("The dependency 'Sylarel.Interop.Modules.dll' has been loaded by modul loader.", run.Item3);

        // The printed "ITest" shows that Type.GetType found the assembly placed in NETTOOLS.
        run = RunHost("Ali 1.0 TR", byNameModule: true);

        Assert.Equal(0, run.Item1);
        Assert.Contains("ITest", run.Item2);
    }

    [Fact]
    public void ModuleRefusalIsLoggedWithStackTraceOnlyUnderDebug()
    {
        // An empty first argument makes SampleModule return false from OnInit, which the host
        // turns into exit code 1.
        var run = RunHost("\"\" 1.0 TR");

        Assert.Equal(1, run.Item1);
        Assert.Contains("Yükleme işlemi modül tarafından durduruldu.", run.Item3);
        // Without -debug only the message is logged, not the stack trace.
        Assert.DoesNotContain("at Sylarel.Interop.SylarelModule.Initialize", run.Item3);

        run = RunHost("\"\" 1.0 TR -debug");

        Assert.Equal(1, run.Item1);
        Assert.Contains("System.ApplicationException: Yükleme işlemi modül tarafından durduruldu.", run.Item3);
        Assert.Contains("at Sylarel.Interop.SylarelModule.Initialize", run.Item3);
    }

    [Fact]
    public void MissingModuleIsLogged()
    {
        var run = RunHost("Ali 1.0 TR", "TELBEVEX3.NETMODUL.DLL");

        Assert.Equal(1, run.Item1);
        Assert.Contains("Modül bulunamadı.", run.Item3);
    }

    [Fact]
    public void MissingDependencyIsLogged()
    {
        var run = RunHost("Ali 1.0 TR", "TOOLS/UTILS/NETTOOLS/Sylarel.Interop.Modules.dll");

        Assert.Equal(1, run.Item1);
        Assert.Contains("The dependency 'Sylarel.Interop.Modules.dll' cannot be found.", run.Item3);
    }
}
