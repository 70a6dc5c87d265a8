using System.Diagnostics;
using FusionClassInterop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-in controller of stubs/ in its own process, on a loopback address; it keeps the
/// messages it received.
/// </summary>
public class StandIn : IDisposable
{
    private Process m_process;
    /// <summary>
    /// Filled on the process's output thread and read by tests, so every access locks it.
    /// </summary>
    private List<string> m_lines = new List<string>();

    public StandIn(string p_strDataFile, string p_strAddress)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet");
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ForecourtController.dll"));
        info.ArgumentList.Add(p_strDataFile);
        info.ArgumentList.Add(p_strAddress);
        info.RedirectStandardOutput = true;
        m_process = Process.Start(info);
        // A null Data marks the end of the output stream and is not stored.
        m_process.OutputDataReceived += (sender, e) => { if (e.Data != null) { lock (m_lines) { m_lines.Add(e.Data); } } };
        m_process.BeginOutputReadLine();
        // The first output line is taken as the sign the process started; after 20 seconds without
        // one, the constructor fails the test.
        Assert.True(WaitFor(() => Lines().Count > 0, 20000), "the stand-in did not start");
    }

    public List<string> Lines()
    {
        lock (m_lines)
        {
            // A copy, so callers can iterate while new output keeps arriving.
            return new List<string>(m_lines);
        }
    }

    /// <summary>
    /// The messages received with the given event, parsed.
    /// </summary>
    public List<FusionMsg> Received(string p_strEvent)
    {
        List<FusionMsg> retVal = new List<FusionMsg>();
        foreach (string line in Lines())
        {
            // The pipes on both sides make a name match only as a whole field, so
            // "REQ_FCRT_PUMPS_CONFIG" does not match a longer event that starts with it.
            if (line.Contains("|" + p_strEvent + "|"))
            {
                retVal.Add(new FusionMsg(line));
            }
        }
        return retVal;
    }

    public FusionMsg WaitForReceived(string p_strEvent)
    {
        // WaitFor's result is ignored; the Assert below gives the failure its message. The last
        // match, the latest received, is returned.
        WaitFor(() => Received(p_strEvent).Count > 0, 5000);
        List<FusionMsg> received = Received(p_strEvent);
        Assert.True(received.Count > 0, p_strEvent + " not received");
        return received[received.Count - 1];
    }

    /// <summary>
    /// Checks before sleeping, so a condition already true returns at once. Otherwise it polls
    /// every 50 ms and returns false once the wall-clock deadline has passed.
    /// </summary>
    public static bool WaitFor(Func<bool> p_condition, int p_iMilliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(p_iMilliseconds);
        while (!p_condition())
        {
            if (DateTime.Now > end)
            {
                return false;
            }
            Thread.Sleep(50);
        }
        return true;
    }

    public void Dispose()
    {
        // WaitForExit makes sure the process has ended before RestartController starts the next
        // one on the same address.
        if (!m_process.HasExited)
        {
            m_process.Kill();
            m_process.WaitForExit();
        }
    }
}

/// <summary>
/// One stand-in with the sample forecourt on 127.0.0.1 for the whole run, the tests' working
/// folder, and the library's one connection.
/// </summary>
public class ControllerFixture : IDisposable
{
    public const string Address = "127.0.0.1";
    public static readonly string RepoRoot = FindRepoRoot();
    public StandIn Controller;
    private FusionInterop m_fusion;

    public ControllerFixture()
    {
        // A uniquely named folder made current, so the log, settings and FTIps.txt files of the
        // run are written there.
        string folder = Path.Combine(Path.GetTempPath(), "fusion-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        Controller = new StandIn(SampleData, Address);
    }

    public static string SampleData
    {
        get { return Path.Combine(RepoRoot, "stubs", "forecourt.txt"); }
    }

    /// <summary>
    /// A caller's object on the sample controller, with the shortest timeout it takes.
    /// </summary>
    public FusionInterop Connect()
    {
        if (m_fusion == null)
        {
            m_fusion = new FusionInterop();
        }
        // The FusionInterop is kept between calls and connected again only if its status reports
        // no connection.
        if (!m_fusion.ConnectionStatus())
        {
            m_fusion.Connection(Address);
        }
        m_fusion.SetTimeout(500);
        Assert.True(m_fusion.ConnectionStatus(), "not connected to the stand-in");
        return m_fusion;
    }

    /// <summary>
    /// Closes the connection, waits for its thread to stop and removes the addresses file.
    /// </summary>
    public void Disconnect()
    {
        if (m_fusion != null)
        {
            m_fusion.Close();
            m_fusion = null;
        }
        // With null, Close only waits and deletes FTIps.txt.
        Close(null);
    }

    public static void Close(FusionInterop p_fusion)
    {
        if (p_fusion != null)
        {
            p_fusion.Close();
        }
        Thread.Sleep(3500);
        File.Delete("FTIps.txt");
    }

    public void RestartController()
    {
        Controller.Dispose();
        Controller = new StandIn(SampleData, Address);
    }

    public void Dispose()
    {
        Disconnect();
        Controller.Dispose();
    }

    private static string FindRepoRoot()
    {
        string dir = AppContext.BaseDirectory;
        // Climbs from the test output folder toward the root. If no stubs/forecourt.txt is found,
        // GetDirectoryName ends at null and Path.Combine throws.
        while (!File.Exists(Path.Combine(dir, "stubs", "forecourt.txt")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }
}

/// <summary>
/// Empty on purpose: its attributes have xUnit build one ControllerFixture for every class marked
/// [Collection("Controller")] and dispose it after them.
/// </summary>
[CollectionDefinition("Controller")]
public class ControllerCollection : ICollectionFixture<ControllerFixture>
{
}
