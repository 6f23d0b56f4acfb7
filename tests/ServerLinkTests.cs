using System.IO;
using Xunit;

namespace galvovia
{
  public class ServerLinkTests : InFolder
  {
    private const string Pilot = "pilot@calvavik.example", Crew = "crew@calvavik.example";

    [Fact]
    public void Log_in_needs_the_password_and_a_url()
    {
      using (Server s = new Server())
      {
        Assert.True(new ServerLink(s.Url, Pilot, "secret").Succeeded);
        // Characters such as &, + and % in the password still allow a login.
        Assert.True(new ServerLink(s.Url, "cadet@calvavik.example", "s&c+r%t").Succeeded);
        ServerLink link = new ServerLink(s.Url, Pilot, "wrong");
        Assert.False(link.Succeeded);
        Assert.Equal("No authorization", link.msg);
      }
      // The empty-URL message needs no running server.
      Assert.Equal("Server URL is empty. Check configuration.", new ServerLink("", Pilot, "secret").msg);
    }

    [Fact]
    public void A_report_is_logged_and_answered_with_the_booked_flight()
    {
      using (Server s = new Server())
      {
        ServerLink link = new ServerLink(s.Url, Pilot, "secret");
        string report = new Craft { lat = 63.985, lng = -22.6056 }.stSend();
        Assert.True(link.Send(report));
        Assert.True(link.InFlight);
        Assert.False(link.AutoPilot);
        Assert.Equal(new[] { "B738", "TF-CVA", "CVK101", "BIKF", "EGLL", "FO", "4711" },
          new[] { link.craft, link.board, link.rtsign, link.DepartureAirport, link.dest, link.Vacancy, link.flyid });
        Assert.EndsWith(report, File.ReadAllText("reports.log").Trim());

        // The crew account gets a different answer: autopilot allowed and fail set to 1.
        link = new ServerLink(s.Url, Crew, "secret");
        link.Send(report);
        Assert.True(link.AutoPilot);
        Assert.Equal(1, link.fail);
      }
    }

    [Fact]
    public void Limits_and_resources_come_from_the_server()
    {
      using (Server s = new Server())
      {
        ServerLink link = new ServerLink(s.Url, Pilot, "secret");
        Craft c = new Craft();
        Assert.True(c.Limits.Init(link.getTTX("B738")));
        Assert.Equal("B738", c.Limits.icao);

        // loadRes writes into these folders, which fMain creates at start.
        Directory.CreateDirectory("logo");
        Directory.CreateDirectory("sound");
        link.loadRes();
        Assert.True(File.Exists(Path.Combine("logo", "CVK.png")));
        Assert.True(File.Exists(Path.Combine("sound", "sign.wav")));
      }
    }

    [Fact]
    public void Settings_are_saved_and_read_back()
    {
      Opt o = new Opt { user = Pilot, pass = "secret", url = "http://127.0.0.1:8099", sound = true, warn = true };
      o.saveCfg();
      // The password is not stored as plain text, yet it reads back unchanged.
      Assert.DoesNotContain("secret", File.ReadAllText("calvavik.ini"));
      Opt r = new Opt();
      r.readCfg();
      Assert.Equal(new object[] { Pilot, "secret", "http://127.0.0.1:8099", true, true }, new object[] { r.user, r.pass, r.url, r.sound, r.warn });
    }
  }
}
