using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests share the working folder, as the program does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace galvovia
{
  /// <summary>
  /// Each test starts in an empty working folder, with the stand-ins of stubs/ at hand.
  /// </summary>
  public abstract class InFolder
  {
    protected const string B738 = "B738|0,1,2,5,10,15,25,30,40|250|5|220|15|200|270|235|320|11|0";
    protected static readonly string Stubs = FindStubs();

    protected InFolder()
    {
      string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work");
      if (Directory.Exists(dir)) Directory.Delete(dir, true);
      Directory.CreateDirectory(dir);
      Directory.SetCurrentDirectory(dir);
    }

    private static string FindStubs()
    {
      DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
      while (!Directory.Exists(Path.Combine(d.FullName, "stubs"))) d = d.Parent;
      return Path.Combine(d.FullName, "stubs");
    }

    // The parked aircraft of stubs/fsuipc.txt, then lines that override it.
    protected static void Sim(params string[] lines)
    {
      File.WriteAllText("fsuipc.txt", File.ReadAllText(Path.Combine(Stubs, "fsuipc.txt")) + String.Join("\n", lines) + "\n");
    }

    // The airline server stand-in on a free port.
    protected sealed class Server : IDisposable
    {
      public readonly string Url;
      private Process p;

      public Server()
      {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Url = "http://127.0.0.1:" + port;
        p = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, "server.py") + "\" " + port) { UseShellExecute = false });
        for (int i = 0; i < 100; i++)
          try { new TcpClient("127.0.0.1", port).Close(); return; } catch (SocketException) { Thread.Sleep(100); }
      }

      public void Dispose() { p.Kill(); p.WaitForExit(); }
    }
  }
}
