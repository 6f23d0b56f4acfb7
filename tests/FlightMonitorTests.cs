using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace galvovia
{
  public class FlightMonitorTests : InFolder
  {
    /// <summary>
    /// Each is an "offset size value" line that overrides the parked state.
    /// </summary>
    private const string InAir = "0366 2 0", At3000ft = "0570 8 3927317969789";
    private FlightMonitor fm;
    private Craft c = new Craft();

    /// <summary>
    /// The file must exist before the monitor is built, so that the monitor opens.
    /// </summary>
    private void Open(params string[] lines)
    {
      Sim(lines);
      fm = new FlightMonitor();
      c.Limits.Init(B738);
    }

    [Fact]
    public void One_frame_gives_the_aircraft_state()
    {
      Open(InAir, At3000ft, "02BC 4 23040", "02C8 4 -1041", "0BDC 4 6132");
      Assert.True(fm.Process(ref c, true, 0));
      Assert.Equal(63.985, c.lat, 4);
      Assert.Equal(-22.6056, c.lng, 4);
      Assert.Equal(3000, c.Altitude);
      Assert.Equal(2829, c.RadarAltitude);
      Assert.Equal(180, c.IndicatedAirspeed);
      Assert.Equal(204, c.head);
      Assert.Equal(-800, c.VerticalSpeed);
      Assert.Equal("5", c.Flaps);
      Assert.True(c.gear);
      Assert.Equal(17000, c.pay);
      Assert.False(c.ground);
      Assert.True(fm.alarm); // lift-off
    }

    [Fact]
    public void A_flaps_overspeed_and_a_gear_retraction_hold_for_their_delays()
    {
      Open(InAir, At3000ft, "02BC 4 29440", "0BDC 4 10220", "0BE8 4 0");
      fm.Process(ref c, true, 0);
      Assert.False(c.overFlaps);
      Assert.True(c.gear);
      // Long enough for both delays to run out before the second frame.
      Thread.Sleep(5200);
      fm.Process(ref c, true, 0);
      Assert.True(fm.alarm);
      Assert.True(c.overFlaps);
      Assert.False(c.gear);
      Assert.False(c.overGear);
    }

    [Fact]
    public void A_touchdown_records_its_rate_and_G()
    {
      Open(InAir, At3000ft);
      fm.Process(ref c, true, 0);
      // Sim rewrites the whole file, so the in-air lines are gone and the parked state returns
      // with these two values.
      Sim("030C 4 -400", "11B8 4 780");
      fm.Process(ref c, true, 0);
      Assert.True(fm.alarm);
      Assert.True(c.ground);
      Assert.Equal(307, c.touch);
      Assert.Equal(1.25, c.GForce);
    }

    [Fact]
    public void A_pause_returns_before_the_state_is_read()
    {
      Open("0264 2 1");
      Assert.True(fm.Process(ref c, true, 0));
      Assert.True(c.pause);
      Assert.Equal(0, c.Altitude);
    }

    [Fact]
    public void Time_acceleration_and_a_long_pause_set_timerate()
    {
      Open("0C1A 2 512");
      // Swaps the private delay for one of a second, so the sleep below outlasts it.
      typeof(FlightMonitor).GetField("alarmTimerate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fm, new DParam(1));
      fm.Process(ref c, true, 0);
      Thread.Sleep(1100);
      fm.Process(ref c, true, 0);
      Assert.True(c.timerate);
      // A pause on its own keeps timerate raised.
      Sim("0264 2 1");
      fm.Process(ref c, true, 0);
      Assert.True(c.timerate);
    }

    [Fact]
    public void ShowMsg_and_a_failure_write_land_in_the_simulator()
    {
      Open();
      fm.ShowMsg("Flaps overspeed", 10, false);
      c.IndicatedAirspeed = 41;
      fm.Process(ref c, true, 2);
      string[] sim = File.ReadAllLines("fsuipc.txt");
      Assert.Contains("3380 128 Calvavik FDR: Flaps overspeed", sim);
      Assert.Contains("32FA 4 10", sim);
      Assert.Contains("0928 4 0", sim);
    }

    [Fact]
    public void Without_the_simulator_file_the_link_is_not_open()
    {
      // The fresh working folder has no fsuipc.txt yet.
      fm = new FlightMonitor();
      Assert.False(fm.IsOpen);
      Assert.Equal("Cannot link to FSUIPC or WideClient", fm.msg);
      Open();
      Assert.True(fm.IsOpen);
      // Once the file is gone, the next frame fails and the link is marked closed.
      File.Delete("fsuipc.txt");
      Assert.False(fm.Process(ref c, true, 0));
      Assert.False(fm.IsOpen);
    }
  }
}
