using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace galvovia
{
  public class fMainTests : InFolder
  {
    [Fact]
    public void The_window_reads_the_simulator_reports_and_shows_the_flight()
    {
      using (Server s = new Server())
      {
        File.WriteAllText("calvavik.ini", "user: pilot@calvavik.example\npass: secret\nurl: " + s.Url + "\n");
        Sim();
        using (fMain f = new fMain())
        {
          f.Show();
          Stopwatch w = Stopwatch.StartNew();
          while (!File.Exists("reports.log") && w.ElapsedMilliseconds < 15000) Application.DoEvents();
          // One more pass lets the labels catch up with the report.
          Application.DoEvents();
          Assert.Contains("&pirep=8|", File.ReadAllText("reports.log"));
          Assert.Contains(f.Controls.Cast<Control>(), c => c.Text.Contains("CVK101   BIKF - EGLL"));
          Assert.Contains(f.Controls.Cast<Control>(), c => c.Text.Contains("Altitude 171 ft"));
          f.Close();
        }
      }
    }
  }
}
