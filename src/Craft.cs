using System;
using System.Text;
using System.Windows.Forms;

namespace galvovia
{
  /// <summary>
  /// Current aircraft state, refreshed from the simulator and serialized into one pirep record per
  /// send.
  /// </summary>
  public class Craft
  {
    public int  SimVersion; // simulator version
    public bool AutoTakeoff;   // auto Takeoff flap/gear
    public bool approach;   // auto Takeoff/landing
    public int  engine;     // 0 -no, 1-1st, 2-2st
    public bool spoiler;    // spoiler out
    public bool overSpeed;  // Overspeed warning
    public bool overFlaps;  // Flaps overspeed warning
    public bool overGear;   // Gear overspeed warning
    public bool touchNose;  // Touch nose
    public bool overPitch;  // Pitch more then TailStrike
    public bool overBank;   // Bank warning
    public bool overDescend;// Descend warning
    public bool tooLow;     // Too Low Terrain
    public bool timerate;   // set timerate
    public bool pause;      // pause craft
    public bool stall;      // stall craft
    public bool crash;      // crash caraft
    public bool slip;       // slip/skid ball
    public bool pitot;      // pitot heat
    public bool reverse;    // engine reverse
    public bool apMaster;   // AutoPilot ON
    public bool apHeadHold; // lateral mode
    public bool apAltHold;  // vertical mode
    public bool apAppHold;  // approach mode

    public PerformanceLimits Limits = new PerformanceLimits();

    public double lat;      // WGS84 latitude
    public double lng;      // WGS84 longitude
    public int Altitude;    // altitude in feets
    public int elev;        // ground elevation
    public int RadarAltitude; // radio altitude
    public int IndicatedAirspeed; // indicated airspeed, knots
    public int GroundSpeed; // ground speed, knots
    public int head;        // vector degree
    public int VerticalSpeed; // vertical speed, feets per minute
    public int ZeroFuelWeight; // zero-fuel weight
    public int GrossWeight; // gross weight
    public int fuel;        // fuel weight
    public int pitch;       // pitch, grad
    public int bank;        // bank, grad
    public int Mixture;     // throotle 1 position, percent
    public int Power;       // engine 1 power: prop lever, N1 or thrust lever, percent
    public int touch;       // touchdown VS, fpm
    public int maxtouch;    // touchdown VS max, fpm
    public double GForce;   // touchdown G force
    public double MaxGForce; // touchdown G force max
    public long  pay;        // payload weight
    public int flaps;       // flaps position %


    public bool ground = true; // on ground
    public bool gear   = true; // gear is down
    public char engType  = '0';// engine Type
    public string weather = ""; // simweather
    public string Flaps = "0";// flaps string

    /// <summary>
    /// Fixed-width flag strings. Each slot is addressed by a pos value and holds a '0' or '1'
    /// character, except the engine and engine-type slots.
    /// </summary>
    private StringBuilder warn = new StringBuilder("000000000000000000");
    private StringBuilder state = new StringBuilder("000000000000");
    private enum pos { engines, ground, gear, flaps, pitot, reverse, engtype, apmaster, aphead, apalt, appapp,
                       stall = 0, speed, timerate, overgear, overflaps, pitch, bank, descend, noseogear, low, slip }

    /// <summary>
    /// Builds the "&amp;pirep=" query fragment with pipe-separated fields in a fixed order the
    /// server parses by position. Adding or reordering fields changes the format. Returns "" while
    /// paused so no report is sent.
    /// </summary>
    public string stSend()
    {
      if (pause) return ""; // no send when pause

      // Approach is true only in the air. Example: radar altitude 2000 with flaps set gives true,
      // and 2000 with flaps up gives false unless AutoTakeoff is set.
      approach = !ground && ((RadarAltitude < 2500 && flaps > 0) || RadarAltitude < 1000 || (AutoTakeoff && RadarAltitude < 3000));

      string sSend = "&pirep=";

      string dt = DateTime.UtcNow.ToString("yyyy-MM-dd HH.mm.ss");
      // Flags are rebuilt from scratch each call, so a warning that has cleared is no longer
      // reported.
      state.Replace('1', '0');
      warn.Replace('1', '0');

      // Only the first character is kept, so the engine value must be a single digit.
      state[(int)pos.engines] = engine.ToString()[0];
      if(ground) state[(int)pos.ground] = '1';
      if(gear)   state[(int)pos.gear] = '1';
      if(spoiler)state[(int)pos.flaps] = '1';
      if(pitot)  state[(int)pos.pitot] = '1';
      if(reverse)state[(int)pos.reverse] = '1';

      state[(int)pos.engtype] = engType;

      if(apMaster)state[(int)pos.apmaster] = '1';
      if(apHeadHold)state[(int)pos.aphead] = '1';
      if(apAltHold)state[(int)pos.apalt] = '1';
      if(apAppHold)state[(int)pos.appapp] = '1';

      if(stall) warn[(int)pos.stall] = '1';
      if (overSpeed) warn[(int)pos.speed] = '1';
      if (timerate)  warn[(int)pos.timerate] = '1';
      if(overGear) warn[(int)pos.overgear] = '1';
      if(overFlaps) warn[(int)pos.overflaps] = '1';
      if(overPitch) warn[(int)pos.pitch] = '1';
      if(overBank) warn[(int)pos.bank] = '1';
      if(overDescend) warn[(int)pos.descend] = '1';
      if(touchNose) warn[(int)pos.noseogear] = '1';
      if(tooLow) warn[(int)pos.low] = '1';
      if(slip) warn[(int)pos.slip] = '1';

      sSend += SimVersion + "|";            // simulator version
      sSend += dt + "|";                    // UTC time
      // Coordinates use invariant-style formatting with 1 to 4 decimals, e.g. 55.75 gives "55.75".
      sSend += lat.ToString("0.0###", Common.culture) + "|";                   // latitude
      sSend += lng.ToString("0.0###", Common.culture) + "|";                   // longitude
      sSend += Altitude.ToString() + "|";               // altitude
      sSend += elev.ToString() + "|";                   // ground elevation
      sSend += IndicatedAirspeed.ToString() + "|";      // IAS, knot
      sSend += GroundSpeed.ToString() + "|";            // ground speed, knot
      sSend += head.ToString() + "|";                   // vector degree
      sSend += VerticalSpeed.ToString() + "|";          // vertical speed, fpm
      sSend += touch.ToString() + "|";                  // touchdown vs, fpm
      sSend += GForce.ToString("0.00", Common.culture) + "|";                  // G-factor
      sSend += ZeroFuelWeight.ToString() + "|";         // ZFW
      sSend += GrossWeight.ToString() + "|";            // gross weight
      sSend += fuel.ToString() + "|";                   // fuel weight
      sSend += pay.ToString() + "|";                    // payload weight kg
      sSend += Flaps + "|";                 // flap position
      sSend += pitch.ToString() + "|";                  // pitch
      sSend += bank.ToString() + "|";                   // bank
      sSend += weather + "|";                           // weather
      sSend += Power.ToString() + "|";                  // engine power %
      sSend += Mixture.ToString() + "|";                // throttle %
      sSend += state + "|";                             // states
      sSend += warn + "|";                              // warnings
      sSend += (crash)?"1":"0";

      // These two are latched events. Clearing them after building the report means each one is
      // reported only once.
      overPitch = false; // once a flight
      touchNose = false; // once a flight

      return sSend;
    }
  }
}
