using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace galvovia
{
  /// <summary>
  /// User settings stored as "key: value" lines in &lt;vaApp&gt;.ini.
  /// </summary>
  public class Opt
  {
    public bool sound = false;
    public bool warn  = false;

    public void readCfg()
    {
      if (!File.Exists(cfg))
        return;

      // Only sound is reset before parsing. warn keeps its current value unless the file turns it
      // on. Lines matching no prefix are ignored.
      string[] s = File.ReadAllLines(cfg);
      sound = false;
      foreach(string line in s){
        if(line.StartsWith("user:"))
          user = line.Substring(5).Trim();
        else if(line.StartsWith("pass:"))
          pass = Unprotect(line.Substring(5).Trim());
        else if(line.StartsWith("url:"))
          url = line.Substring(4).Trim();
        else if(line.StartsWith("sound: on"))
          sound = true;
        else if(line.StartsWith("warn: on"))
          warn = true;
      }
    }

    /// <summary>
    /// Overwrites the whole file. Values are written in the same format that readCfg parses, the
    /// password encrypted for the current user.
    /// </summary>
    public void saveCfg()
    {
      string eol = System.Environment.NewLine;
      string s = "user: " + user + eol + "pass: " + Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(pass), null, DataProtectionScope.CurrentUser)) + eol + "url: " + url + eol;

      if (sound) s += "sound: on" + eol;
      else s += "sound: off" + eol;
      if(warn) s += "warn: on" + eol;
      else s += "warn: off" + eol;

      File.WriteAllText(cfg, s);
    }

    // A password that doesn't decrypt, as a file written by hand holds, is read as it stands.
    private static string Unprotect(string v)
    {
      try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(v), null, DataProtectionScope.CurrentUser)); }
      catch { return v; }
    }

    public string user = String.Empty;
    public string pass = String.Empty;
    public string url = Common.vaSite;
    private static string cfg = Common.vaApp + ".ini";

  }

}
