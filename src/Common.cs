/*
 * Shared settings and small static helpers: identity strings, version strings built from the
 * executing assembly, an en-US culture, polling and sending intervals, warning delays, a debug
 * error log, logo loading and sound playback. Static fields are set once, when the class is first
 * used. File paths are relative to the current working directory.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Media;
using System.Reflection;
using System.Globalization;

namespace galvovia
{

  public class Common
  {
    public const string vaTitle = "Calvavik Flight Data Recorder";
    public const string vaAgent = "Calvavik FDR";
    public const string vaSite = "https://calvavik.example/galvovia-core/";
    public static string vaApp = "calvavik";
    public static Image vaTop = Properties.Resources.calvavik;
    public static Version AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
    /// <summary>
    /// Only Major, Minor and Build are used: version 2.1.7 gives sver "2.1.7" and VersionString
    /// "217".
    /// </summary>
    public static string sver = String.Format("{0}.{1}.{2}", AssemblyVersion.Major, AssemblyVersion.Minor, AssemblyVersion.Build);
    public static string VersionString = String.Format("{0}{1}{2}", AssemblyVersion.Major, AssemblyVersion.Minor, AssemblyVersion.Build);

    /// <summary>
    /// Craft and PerformanceLimits format and parse decimals with this culture, so the decimal
    /// separator is a dot whatever the machine's locale.
    /// </summary>
    public static CultureInfo culture = new CultureInfo("en-US");

    public static bool Debug = false;

    public const string ReportScriptName = "agent3.php";
    public const string resDir = "agent";
    public const string logoDir = "logo";
    public const string soundDir = "sound";

    public const int tRead    = 250; // FSUIPC read time ms
    public const int tReadIdle= 1000; // FSUIPC idle read time ms
    public const int tReadNo  = 10000; // FSUIPC reconnect time ms
    public const int tSend    = 30;  // server send time sec
    public const int tSendApp = 10;  // server send app time sec
    public const int tNote    = 120; // message send time sec

    // Warning delays in seconds
    public const int delLand = 2;
    public const int delGear = 2;
    public const int delSpeed= 5;
    public const int delDescend=3;
    public const int delBank = 3;
    public const int delSlip = 3;
    public const int delSpoiler = 2;
    public const int delTimerate = 300;

    /// <summary>
    /// Writes only when Debug is set. Each call appends one CRLF-ended line stamped with local
    /// time, and File.AppendAllText creates err.log if it is absent.
    /// </summary>
    public static void errLog(string msg)
    {
      if(!Debug) return;
      string dt = DateTime.Now.ToString("yyyy.MM.dd HH:mm ");
      File.AppendAllText(err,dt + msg + eol);
    }
    private const string eol = "\r\n";
    private const string err = "err.log";

    /// <summary>
    /// Loads logo/&lt;icao&gt;.png. Any failure, such as a missing file or a bad image, returns
    /// null, so callers must check for it.
    /// </summary>
    public static Bitmap Logo(string icao)
    {
      try{
        return new Bitmap(logoDir + Path.DirectorySeparatorChar + icao + ".png");
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Type 1 plays ok, 2 plays no and 3 plays warn; 0 and any other value play sign.
    /// </summary>
    public static void Beep(int type=0)
    {
      SoundPlayer s = new SoundPlayer();
      switch(type){
        case 0: s.SoundLocation = soundDir + Path.DirectorySeparatorChar + "sign.wav"; break;
        case 1: s.SoundLocation = soundDir + Path.DirectorySeparatorChar + "ok.wav"; break;
        case 2: s.SoundLocation = soundDir + Path.DirectorySeparatorChar + "no.wav"; break;
        case 3: s.SoundLocation = soundDir + Path.DirectorySeparatorChar + "warn.wav"; break;
        default: s.SoundLocation = soundDir + Path.DirectorySeparatorChar + "sign.wav"; break;
      }
      // Load reads the file synchronously, then Play plays it asynchronously. Errors, such as a
      // missing file, are swallowed and no sound plays.
      try{
        s.Load();
        s.Play();
      } catch { }
    }


  }
}
