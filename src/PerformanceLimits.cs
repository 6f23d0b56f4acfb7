/*
 * Keeps one aircraft's limits, parsed from a pipe-separated string, and checks live values against
 * them. Init clears the numeric limits before parsing, so a failed call leaves them zero and the
 * checks that use them report nothing. initFlaps maps flap detents onto the raw 0–16353 scale, and
 * posFlaps turns a raw value back into a label. overBank and overDescend use fixed thresholds.
 */
using System;

namespace galvovia
{
  public class PerformanceLimits
  {
    public bool init = false;

    public bool LightSportAircraft = false;
    public bool heli = false;

    public string icao = String.Empty;

    private const int maxFlap = 16353;
    private int kFlaps = 1;

    private int flap0v = 0;
    private int flap1v = 0;
    private int flap2v = 0;
    private int flap1 = 0;
    private int flap2 = 0;
    private int gearDown = 0;
    private int gearUp = 0;
    private int gearExt = 0;
    private double pitchTailStrike = 0;

    private string[] Flaps;
    private int nFlaps = 0;

    public bool Init(string ttx)
    {
      init = false;
      flap0v = 0;
      flap1v = 0;
      flap2v = 0;
      flap1 = 0;
      flap2 = 0;
      nFlaps = 0;
      kFlaps = 1;
      gearDown = 0;
      gearUp = 0;
      gearExt = 0;
      pitchTailStrike = 0;

      // Field order: icao, flap list, f0v, f1, f1v, f2, f2v, gear extension, retraction and
      // extended limits, tail-strike pitch, and a type flag where 1 sets LightSportAircraft and 2
      // sets heli.
      string[] s = ttx.Split('|');
      // On a wrong field count, icao, LightSportAircraft and heli keep their earlier values.
      if (s.Length != 12)
        return false;

      icao = s[0];
      initFlaps(s[1], s[2], s[3], s[4], s[5], s[6]);
      gearDown = Convert.ToInt32(s[7]);
      gearUp = Convert.ToInt32(s[8]);
      gearExt = Convert.ToInt32(s[9]);
      pitchTailStrike = Convert.ToDouble(s[10], Common.culture);
      LightSportAircraft = (s[11] == "1");
      heli = (s[11] == "2");

      init = true;
      return true;
    }

    private void initFlaps(string s, string f0v, string f1, string f1v, string f2, string f2v)
    {
      if (f0v != "0")
        flap0v = Convert.ToInt32(f0v);

      if (s == String.Empty)
        return;

      if (s.Contains(","))
      {
        Flaps = s.Split(',');
        nFlaps = Flaps.Length;
        // Example: "0,5,15,30" gives nFlaps 4 and kFlaps 16353/3 = 5451, so the detents sit at 0,
        // 5451, 10902 and 16353.
        kFlaps = maxFlap / (nFlaps - 1);
      }
      else
      {
        nFlaps = 1;
        try
        {
          // "5" makes kFlaps 3270. "0" or text fails and leaves nFlaps 0, so posFlaps then reports
          // a percentage.
          kFlaps = maxFlap / Convert.ToInt32(s);
        }
        catch
        {
          nFlaps = 0;
        }
      }
      if (f1 != "0" && f1v != "0")
      {
        flap1v = Convert.ToInt32(f1v);
        if (f2 != "0" && f2v != "0")
          flap2v = Convert.ToInt32(f2v);

        // Detent index times kFlaps gives the raw limit position: with the list above, f1 "15"
        // sets flap1 to 10902.
        for (int i = 1; i < nFlaps; i++)
        {
          if (Flaps[i] == f1)
            flap1 = i * kFlaps;

          if (flap2v != 0 && Flaps[i] == f2)
            flap2 = i * kFlaps;
        }
      }
    }

    public string posFlaps(int val)
    {
      // Raw 8176 gives 817600 / 16353 = 49.
      if (nFlaps == 0)
        return (val * 100 / maxFlap).ToString();

      // Rounding picks the nearest detent: 10000 / 5451 = 1.83 rounds to 2, which gives "15". An
      // index outside the list gives "-".
      int n = (int)Math.Round((double)val / kFlaps);
      if (nFlaps == 1)
        return n.ToString();

      string s;
      try
      {
        s = Flaps[n];
      }
      catch
      {
        s = "-";
      }
      return s;
    }

    public bool overFlaps(int flap, int speed)
    {
      // Flap checks run only when flap0v is set. Any speed above flap0v then counts, whatever the
      // flap position.
      if (flap0v > 0)
      {
        if (speed > flap0v)
          return true;

        if (flap1v > 0 && flap >= flap1 && speed > flap1v)
          return true;

        if (flap2v > 0 && flap >= flap2 && speed > flap2v)
          return true;
      }
      return false;
    }

    public bool overGear(GearStat gear, int speed)
    {
      if (gear == GearStat.Extension && gearDown > 0)
        if (speed > gearDown)
          return true;

      if (gear == GearStat.Retraction && gearUp > 0)
        if (speed > gearUp)
          return true;

      if (gear == GearStat.Extended && gearExt > 0)
        if (speed > gearExt)
          return true;

      return false;
    }

    public bool overPitch(int pitch)
    {
      if (pitchTailStrike > 0)
        if (pitch > pitchTailStrike)
          return true;

      return false;
    }

    /// <summary>
    /// Example: bank -15 with rAlt 80 returns true, and with rAlt 500 returns false.
    /// </summary>
    public bool overBank(int bank, int rAlt)
    {
      if (Math.Abs(bank) > 20)
        return true;

      if (rAlt < 100 && Math.Abs(bank) > 10)
        return true;

      return false;
    }

    /// <summary>
    /// Example: vs -1400 returns true with rAlt 400 and false with rAlt 800.
    /// </summary>
    public bool overDescend(int vs, int rAlt)
    {
      if (vs < -2000)
        return true;

      if (rAlt < 1000 && vs < -1500)
        return true;

      if (rAlt < 500 && vs < -1300)
        return true;

      return false;
    }
  }
}
