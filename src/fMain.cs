/*
 * Builds the window by hand, loads the saved settings into the boxes, opens both links and then
 * lets a timer drive the work. Each Tick hands the shared Craft to FlightMonitor.Process. When
 * that returns true, Tick redraws the state line and warnings, raises a popup on alarm and calls
 * Send once a report is due. Send refreshes the flight line, the airline logo and the aircraft
 * limits from the server's answer. ShowLinks retunes the timer and the tray icon, and the options
 * button runs Save, which stores the settings and reconnects.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using galvovia.Properties;

namespace galvovia
{
  /// <summary>
  /// Main window: reads the settings, joins the simulator link, the aircraft state and the server
  /// link on one timer, and shows them.
  /// </summary>
  public class fMain : Form
  {
    private Opt opt = new Opt();
    /// <summary>
    /// Filled in place by FlightMonitor.Process on each tick and read by Warnings and Send; its
    /// Limits are reloaded whenever the server books another aircraft type.
    /// </summary>
    private Craft craft = new Craft();
    private FlightMonitor fm;
    private ServerLink link;
    private Timer timer = new Timer();
    /// <summary>
    /// MinValue makes the first report and the first server note due at once.
    /// </summary>
    private DateTime sent = DateTime.MinValue, noted = DateTime.MinValue;
    private NotifyIcon tray = new NotifyIcon();

    private TextBox eMail = new TextBox(), ePass = new TextBox { PasswordChar = '*' }, eUrl = new TextBox();
    private CheckBox cSound = new CheckBox { Text = "Sound" }, cWarn = new CheckBox { Text = "Warnings" };
    /// <summary>
    /// Clicking it runs Save, so it both stores the settings and logs in again.
    /// </summary>
    private Button bOpt = new Button { Image = Resources.opt };
    /// <summary>
    /// A toggle button whose checked state is copied into Common.Debug.
    /// </summary>
    private CheckBox cDebug = new CheckBox { Image = Resources.debug, Appearance = Appearance.Button };
    private Label lServer = new Label(), lSim = new Label(), lFlight = new Label(), lState = new Label(), lWarn = new Label();
    private PictureBox pLogo = new PictureBox(), pWarn = new PictureBox { Image = Resources.ok };

    public fMain()
    {
      Text = Common.vaTitle + " " + Common.sver;
      Icon = Resources.vac;
      ClientSize = new Size(400, 282);
      // Put uses a height of 23 unless one is given.
      Put(new PictureBox { Image = Common.vaTop }, 0, 0, 400, 60);
      Put(new Label { Text = "E-mail" }, 8, 69, 60); Put(eMail, 70, 66, 210); Put(cSound, 292, 66, 100);
      Put(new Label { Text = "Password" }, 8, 95, 60); Put(ePass, 70, 92, 210); Put(cWarn, 292, 92, 100);
      Put(new Label { Text = "Server" }, 8, 121, 60); Put(eUrl, 70, 118, 210); Put(bOpt, 292, 117, 28); Put(cDebug, 324, 117, 28);
      Put(lServer, 8, 150, 384); Put(lSim, 8, 172, 384);
      Put(pLogo, 8, 194, 52, 20); Put(lFlight, 64, 196, 328);
      Put(lState, 8, 220, 384, 36);
      Put(pWarn, 8, 256, 20, 20); Put(lWarn, 30, 258, 362);

      // The settings are read before the ServerLink is built, because the link takes its URL, user
      // and password from them.
      opt.readCfg();
      eMail.Text = opt.user; ePass.Text = opt.pass; eUrl.Text = opt.url;
      cSound.Checked = opt.sound; cWarn.Checked = opt.warn;
      bOpt.Click += Save;
      cDebug.CheckedChanged += (s, e) => Common.Debug = cDebug.Checked;

      // loadRes downloads into these folders.
      Directory.CreateDirectory(Common.logoDir);
      Directory.CreateDirectory(Common.soundDir);
      fm = new FlightMonitor();
      link = new ServerLink(opt.url, opt.user, opt.pass);
      Login();

      tray.Text = Common.vaAgent;
      // Runs once before the tray shows and the timer starts, so the icon and the first interval
      // are already set.
      ShowLinks();
      tray.Visible = true;
      timer.Tick += Tick;
      timer.Start();
      // The timer is stopped before the monitor is closed, so no Tick can read through a closed
      // link.
      FormClosed += (s, e) => { timer.Stop(); fm.Close(); tray.Visible = false; };
    }

    /// <summary>
    /// Places a control at x, y with width w and height h, and adds it to the form.
    /// </summary>
    private void Put(Control c, int x, int y, int w, int h = 23)
    {
      c.SetBounds(x, y, w, h);
      Controls.Add(c);
    }

    /// <summary>
    /// Copies the boxes into the settings, writes them, reconnects with the new URL and account and
    /// logs in again, so edits take effect without a restart.
    /// </summary>
    private void Save(object sender, EventArgs e)
    {
      opt.user = eMail.Text; opt.pass = ePass.Text; opt.url = eUrl.Text;
      opt.sound = cSound.Checked; opt.warn = cWarn.Checked;
      opt.saveCfg();
      link.Reconnect(opt.url, opt.user, opt.pass);
      Login();
      ShowLinks();
    }

    /// <summary>
    /// Resources are fetched only after a successful login; the server message is shown either way.
    /// </summary>
    private void Login()
    {
      if (link.Succeeded) link.loadRes();
      lServer.Text = "Server: " + link.msg;
    }

    /// <summary>
    /// One read of the simulator, or a reconnect while it is not open; a report when one is due
    /// or an alarm is raised.
    /// </summary>
    private void Tick(object sender, EventArgs e)
    {
      // When Process returns false, the labels keep their last values and no report is sent on
      // this tick.
      if (!fm.IsOpen) fm.Reset();
      else if (fm.Process(ref craft, true, link.fail))
      {
        lState.Text = String.Format("Altitude {0} ft   IAS {1} kt   Heading {2}   VS {3} fpm\nFlaps {4}   Gear {5}   Fuel {6}   {7}",
          craft.Altitude, craft.IndicatedAirspeed, craft.head, craft.VerticalSpeed, craft.Flaps,
          craft.gear ? "down" : "up", craft.fuel, craft.ground ? "On the ground" : "In the air");
        string w = Warnings();
        lWarn.Text = w;
        // An empty warning text means no warning is raised, because Warnings trims the trailing
        // spaces.
        pWarn.Image = (w == "") ? Resources.ok : Resources.warn;
        // A popup appears only on an alarm, with warnings turned on and some warning active;
        // opt.sound decides whether it plays a sound.
        if (fm.alarm && opt.warn && w != "") fm.ShowMsg(w, 10, opt.sound, 3);
        // A report goes out at once on an alarm, or else when tSend seconds (tSendApp on approach)
        // have passed since the last try; with sent at MinValue, the first frame always sends.
        if (fm.alarm || DateTime.UtcNow >= sent.AddSeconds(craft.approach ? Common.tSendApp : Common.tSend)) Send();
      }
      ShowLinks();
    }

    private void Send()
    {
      // The time is taken before the pause check, so a paused craft waits a full interval before
      // the next try instead of retrying on every tick.
      sent = DateTime.UtcNow;
      string par = craft.stSend();
      if (par == "") return; // paused

      link.Send(par);
      lServer.Text = "Server: " + link.msg;
      lFlight.Text = link.rtsign + "   " + link.DepartureAirport + " - " + link.dest + "   " + link.craft + " " + link.board + "   " + link.Vacancy + "   " + link.flyid;
      // Tag holds the callsign whose logo is shown, so the logo is looked up only when the
      // callsign changes; for CVK101 the letters CVK pick the logo, and a shorter callsign clears
      // it.
      if (link.rtsign != (string)pLogo.Tag)
      {
        pLogo.Tag = link.rtsign;
        pLogo.Image = (link.rtsign.Length >= 3) ? Common.Logo(link.rtsign.Substring(0, 3)) : null;
      }
      // A non-empty server message pops up at most once every tNote seconds, however often reports
      // are answered.
      if (link.msg != "" && DateTime.UtcNow >= noted.AddSeconds(Common.tNote))
      {
        noted = DateTime.UtcNow;
        fm.ShowMsg(link.msg, 10, opt.sound);
      }
      // Limits are fetched only when the booked type differs from the loaded one; with B738 booked
      // and B738 loaded, nothing is requested.
      if (link.craft != "" && link.craft != craft.Limits.icao) craft.Limits.Init(link.getTTX(link.craft));
    }

    /// <summary>
    /// Each raised flag adds its name and two spaces, and Trim drops the trailing pair, so
    /// overSpeed plus stall gives "Overspeed  Stall" and no flag gives an empty string.
    /// </summary>
    private string Warnings()
    {
      string w = "";
      if (craft.overSpeed) w += "Overspeed  ";
      if (craft.overFlaps) w += "Flaps overspeed  ";
      if (craft.overGear) w += "Gear overspeed  ";
      if (craft.overPitch) w += "Tail strike  ";
      if (craft.overBank) w += "Bank  ";
      if (craft.overDescend) w += "Descent rate  ";
      if (craft.tooLow) w += "Too low  ";
      if (craft.slip) w += "Slip  ";
      if (craft.stall) w += "Stall  ";
      if (craft.crash) w += "Crash  ";
      if (craft.timerate) w += "Time rate  ";
      return w.Trim();
    }

    /// <summary>
    /// The simulator's message, the timer's pace and the tray icon follow the state of both links.
    /// </summary>
    private void ShowLinks()
    {
      lSim.Text = "Simulator: " + fm.msg;
      // Three paces: tReadNo while the simulator is closed, tRead during a flight the server knows
      // of, and tReadIdle otherwise.
      timer.Interval = !fm.IsOpen ? Common.tReadNo : link.InFlight ? Common.tRead : Common.tReadIdle;
      // Four icons: simulator closed with the server up or down, server down with the simulator
      // open, and both links up in or out of a flight.
      if (!fm.IsOpen) tray.Icon = link.Succeeded ? Resources.vac_xo : Resources.vac_xx;
      else if (!link.Succeeded) tray.Icon = Resources.vac_ox;
      else tray.Icon = link.InFlight ? Resources.vac_ok : Resources.vac_no;
    }
  }
}
