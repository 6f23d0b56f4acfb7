/*
 * Checks the report line that Craft.stSend builds, the PerformanceLimits read from a "|"-separated
 * type line, and the delayed alarm of DParam.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace galvovia
{
  public class CraftTests
  {
    [Fact]
    public void stSend_puts_fields_in_order_and_each_flag_in_its_slot()
    {
      Craft c = new Craft { SimVersion = 9, lat = 63.985, lng = -22.6056, Altitude = 3000, elev = 171, IndicatedAirspeed = 180,
        GroundSpeed = 200, head = 204, VerticalSpeed = -700, touch = 120, GForce = 1.25, ZeroFuelWeight = 120000, GrossWeight = 130000,
        fuel = 10000, pay = 17000, Flaps = "5", pitch = 3, bank = -2, weather = "0:0:05:270:10.00", Power = 80, Mixture = 70,
        engine = 3, engType = '1', ground = false, gear = false, pitot = true, apMaster = true, apAppHold = true,
        stall = true, overFlaps = true, slip = true, crash = true };
      string s = c.stSend();
      Assert.StartsWith("&pirep=", s);
      // Skipping the seven characters of "&pirep=" and splitting on "|" gives 25 fields; the
      // timestamp in the second field is checked by pattern and then masked.
      string[] f = s.Substring(7).Split('|');
      Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d\.\d\d\.\d\d$"), f[1]);
      f[1] = "time";
      // The flags sit in two strings of 12 and 18 digits, one digit for each slot.
      Assert.Equal(new[] { "9", "time", "63.985", "-22.6056", "3000", "171", "180", "200", "204", "-700", "120", "1.25", "120000", "130000",
        "10000", "17000", "5", "3", "-2", "0:0:05:270:10.00", "80", "70", "300010110010", "100010000010000000", "1" }, f);

      // The other flags, each in its own slot; the first set is cleared.
      c = new Craft { ground = true, gear = true, spoiler = true, reverse = true, apHeadHold = true, apAltHold = true, overSpeed = true,
        timerate = true, overGear = true, overPitch = true, overBank = true, overDescend = true, touchNose = true, tooLow = true };
      // Leaving the prefix in only changes the first field, so the indexes below still match.
      f = c.stSend().Split('|');
      Assert.Equal("011101001100", f[22]);
      Assert.Equal("011101111100000000", f[23]);
      Assert.Equal("0", f[24]);
      // overPitch and touchNose are reported once.
      Assert.Equal("011100110100000000", c.stSend().Split('|')[23]);
    }

    [Fact]
    public void stSend_sends_nothing_while_paused()
    {
      // An empty line is what fMain.Send treats as paused.
      Assert.Equal("", new Craft { pause = true }.stSend());
    }
  }

  public class PerformanceLimitsTests : InFolder
  {

    [Fact]
    public void Flap_labels_come_from_the_detent_list_the_detent_count_or_percent()
    {
      // The expected labels fit one B738 detent per 2044 units: 6132 is three steps, the fourth
      // entry "5"; 16353 is about eight steps, "40"; 20000 runs past the list and gives "-".
      PerformanceLimits l = new PerformanceLimits();
      Assert.True(l.Init(B738));
      Assert.Equal("B738", l.icao);
      Assert.Equal("5", l.posFlaps(6132));
      Assert.Equal("40", l.posFlaps(16353));
      Assert.Equal("-", l.posFlaps(20000));
      Assert.True(l.Init("C172|40|110|0|0|0|0|0|0|0|0|1"));
      Assert.Equal("10", l.posFlaps(4088));
      Assert.True(l.LightSportAircraft);
      Assert.True(l.Init("R44||0|0|0|0|0|0|0|0|0|2"));
      Assert.Equal("50", l.posFlaps(8177));
      Assert.True(l.heli);
    }

    [Fact]
    public void Limits_warn_past_their_speeds_angles_and_rates()
    {
      PerformanceLimits l = new PerformanceLimits();
      l.Init(B738);
      // The B738 line gives flap limits of 250 at the first detent, 220 at "5" and 200 at "15",
      // gear limits of 270, 235 and 320, and a pitch limit of 11; each check warns one knot or
      // degree past its limit.
      Assert.True(l.overFlaps(2044, 251));
      Assert.True(l.overFlaps(6132, 221));
      Assert.False(l.overFlaps(6132, 219));
      Assert.True(l.overFlaps(10220, 201));
      Assert.True(l.overGear(GearStat.Extension, 271));
      Assert.True(l.overGear(GearStat.Retraction, 236));
      Assert.True(l.overGear(GearStat.Extended, 321));
      Assert.False(l.overGear(GearStat.Extended, 319));
      Assert.True(l.overPitch(12));
      Assert.False(l.overPitch(11));
      // A smaller second argument tightens the limit: bank 11 warns at 50 while 15 passes at 500,
      // and -1400 warns at 400 but not at 800.
      Assert.True(l.overBank(-21, 500));
      Assert.False(l.overBank(15, 500));
      Assert.True(l.overBank(11, 50));
      Assert.True(l.overDescend(-2100, 3000));
      Assert.True(l.overDescend(-1600, 800));
      Assert.True(l.overDescend(-1400, 400));
      Assert.False(l.overDescend(-1400, 800));
    }

    [Fact]
    public void A_line_with_the_wrong_field_count_leaves_no_limits()
    {
      PerformanceLimits l = new PerformanceLimits();
      l.Init(B738);
      // A line of three fields is refused and clears the loaded B738 limits, so every check
      // afterwards stays quiet.
      Assert.False(l.Init("B738|0,1,2,5|250"));
      Assert.False(l.init);
      Assert.False(l.overFlaps(10220, 300));
      Assert.False(l.overGear(GearStat.Extended, 400));
      Assert.False(l.overPitch(20));
    }
  }

  public class DParamTests
  {
    [Fact]
    public void Alarm_comes_after_its_delay_and_clear_idles_it()
    {
      Assert.False(new DParam(0).alarm); // idle when new
      // A 60-second delay has not run out right after Start.
      DParam d = new DParam(60);
      d.Start();
      Assert.False(d.alarm);
      // A zero delay alarms at once on Start.
      d = new DParam(0);
      d.Start();
      Assert.True(d.alarm);
      d.clear();
      Assert.False(d.alarm);
    }
  }
}
