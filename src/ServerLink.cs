/*
 * Talks to a web script through form-encoded HTTP POSTs. A login exchange returns a key, and that
 * key is prefixed to every later request. Send splits each reply on '|' into status flags and
 * flight fields, which are public state overwritten by every call. Send, getTTX and loadRes all
 * log in again first when the previous exchange did not succeed. loadRes reads a resource list
 * from the server, downloads missing or newer files into local folders, and can hand a newer
 * version to updApp, which replaces the executable once the user agrees.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace galvovia {
    public class ServerLink {
        private string php = string.Empty;
        private string resDir = string.Empty;
        private string user = string.Empty;
        private string pass = string.Empty;
        private string webkey = string.Empty;
        /// <summary>
        /// Succeeded is cleared before each request, so any failure makes the next call run Connect
        /// again.
        /// </summary>
        public bool Succeeded = false, online = false, InFlight = false, AutoPilot = false;
        /// <summary>
        /// Reset to 0 on every online reply; it takes a parsed number from the last reply field
        /// only when the status is "at".
        /// </summary>
        public int fail = 0;
        public string craft = string.Empty;
        public string board = string.Empty;
        public string rtsign = string.Empty;
        public string DepartureAirport = string.Empty;
        public string dest = string.Empty;
        public string Vacancy = string.Empty;
        public string flyid = string.Empty;
        public string msg = string.Empty;
        WebClient web;

        public ServerLink(string Url, string User, string Pass) {
            // One WebClient is created here and reused for every request this object makes.
            web = new WebClient();
            Reconnect(Url,User,Pass);
        }

        public void Reconnect(string Url, string User, string Pass) {
            user = User;
            pass = Pass;
            // With an empty URL no login is attempted, and php and resDir keep whatever values
            // they had before.
            if (Url != "") {
                php = Url + "/" + Common.ReportScriptName;
                resDir = Url + "/" + Common.resDir + "/";
                Connect();
            } else {
                Succeeded = false;
                msg = "Server URL is empty. Check configuration.";
            }
        }

        /// <summary>
        /// The reply "ver" or "not" becomes error text. Any other reply is stored as the session
        /// key that Send and getTTX prefix to their requests.
        /// </summary>
        private bool Connect() {
            Succeeded = false;
            string par = string.Empty;
            try {
                par = "ver=" + Common.VersionString + "&mail=" + Uri.EscapeDataString(user);
                web.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                // The password is appended only here, so the error log written below shows par
                // without it.
                byte[] response = web.UploadData(php, "POST", Encoding.ASCII.GetBytes(par + "&pwd=" + Uri.EscapeDataString(pass)));
                msg = Encoding.ASCII.GetString(response);
                if (msg == "ver") msg = "Incompatible Calvavik FDR version";
                else if (msg == "not") msg = "No authorization";
                else {
                    webkey = msg;
                    Succeeded = true;
                }
            }
            catch (WebException we) { msg = we.Message; }
            catch(Exception e) { msg = e.Message; }
            if (!Succeeded) Common.errLog(msg + ": " + par);
            return Succeeded;
        }
        
        public bool Send(string par) {

            // par is appended straight after the key, so it needs its own leading '&' to form
            // separate fields.
            if (!Succeeded && !Connect()) return false;

            par = "key=" + webkey + par;
            // All flags are cleared before the request, so an exception leaves them all false.
            Succeeded = false; online = false; InFlight = false;AutoPilot=false;
            try {
                web.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                byte[] response = web.UploadData(php, "POST", Encoding.ASCII.GetBytes(par));
                msg = Encoding.ASCII.GetString(response);
                // A reply longer than 1024 characters is handled as if it were the "not" reply.
                if (msg.Length > 1024) msg = "not"; // stop possible buffer override
                    string[] m = msg.Split('|');
                    msg = m[0];
                    if (msg == "not") msg = "no authorization";
                    else Succeeded = true;
                    // "off" and "nofp" keep Succeeded true but leave online and InFlight false.
                    // For example, "at|A|B|C|D|E|F|12" gives InFlight and AutoPilot true, fills
                    // all seven fields, and sets flyid, msg and fail from 12.
                    if (msg != "off" && msg != "nofp") {
                        online = true;
                        short fl=0;
                        fail = 0;
                        InFlight = (msg == "on" || msg == "ok" || msg == "at");
                        AutoPilot = (msg == "at");
                        // Any other field count sets msg to "not registered", but Succeeded stays
                        // true.
                        if (m.Length == 8) {
                            craft = m[1];
                            board = m[2];
                            rtsign = m[3];
                            DepartureAirport = m[4];
                            dest = m[5];
                            Vacancy = m[6];
                            flyid = m[7];
                            msg = m[7];
                            if (AutoPilot && short.TryParse(flyid, out fl)) fail = fl;
                         }
                        else msg = "not registered";
                    }
            }
            catch (WebException we) { msg = we.Message; }
            catch (Exception e) { msg = e.Message; }
            // This also logs the normal "off" and "nofp" replies, because online is false for
            // them.
            if (!Succeeded || !online || !InFlight) Common.errLog(msg);
            return Succeeded;
        }

        /// <summary>
        /// Returns the raw reply text. craft is sent unescaped. On any failure it returns an empty
        /// string and msg is not updated.
        /// </summary>
        public string getTTX(string craft) {
            if (!Succeeded && !Connect()) return string.Empty;
            string par = string.Empty;
            try {
                par = "key=" + webkey + "&getttx=1&craft=" + craft;
                web.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                byte[] response = web.UploadData(php, "POST", Encoding.ASCII.GetBytes(par));
                msg = Encoding.ASCII.GetString(response);
                return msg;
            } catch { }
            return string.Empty;
        }

        public void loadRes() {
            if (!Succeeded && !Connect()) return;
            // The list is saved in the working directory and deleted after it is processed.
            string servList = "list.txt";
            string cur="";
            // A "name=" line changes the name passed to updApp only if it comes before the "ver="
            // line, so the order of lines in the list matters.
            string newApp = Common.vaApp + ".exe";
            HttpWebRequest dreq = null;
            HttpWebResponse dresp = null;
            DateTime dt;
            bool isDiff = false;
            try {
                web.DownloadFile(resDir + servList, servList); //take all resources list from server
                string[] vrs = File.ReadAllLines(servList, Encoding.UTF8); //read resources list
                foreach (string line in vrs) {
                    string s = line.Trim();
                    if (s != "")
                        if (s.StartsWith("name=")) { if (IsPlainName(s.Substring(5))) newApp = s.Substring(5); } //new application name - another sign of significant update
                        else if (s.StartsWith("ver=")) {
                            string v = s.Substring(4).Trim(); string[] sv = v.Split('.');
                            // The version must have three dotted integers. Anything else throws,
                            // and the outer catch then stops processing the rest of the list.
                            int major = Convert.ToInt32(sv[0]), minor = Convert.ToInt32(sv[1]), build = Convert.ToInt32(sv[2]);
                            // This compares component by component. With a current version of
                            // 1.4.2, the server value 1.5.0 triggers an update because of its
                            // minor part, while 1.4.1 does not.
                            if (major > Common.AssemblyVersion.Major || major == Common.AssemblyVersion.Major && (minor > Common.AssemblyVersion.Minor ||
                                minor == Common.AssemblyVersion.Minor && build > Common.AssemblyVersion.Build)) updApp(v,newApp);
                        } //check new app version
                        else if (s == "[logo]") cur = Common.logoDir; //change current dir ...
                        else if (s == "[sound]") cur = Common.soundDir;
                        else {
                            // All other lines are file names inside the section folder chosen by
                            // the last "[logo]" or "[sound]" header.
                            if (!IsInside(cur, s)) continue;
                            isDiff = false;
                            // A missing file is always downloaded. An existing logo is refreshed
                            // only when the server's Last-Modified time is later than the local
                            // write time. An existing sound file is never refreshed.
                            if (!File.Exists(cur + Path.DirectorySeparatorChar + s)) isDiff = true;
                            else if (cur == Common.logoDir)
                                try {
                                    // A full request is sent here only to read the Last-Modified
                                    // header. Any error leaves isDiff false, so the local file is
                                    // kept.
                                    dreq = (HttpWebRequest)WebRequest.Create(resDir + cur + "/" + s);
                                    dresp = (HttpWebResponse)dreq.GetResponse();
                                    dt = dresp.LastModified.ToUniversalTime();
                                    if (dt.CompareTo(File.GetLastWriteTimeUtc(cur + Path.DirectorySeparatorChar + s)) > 0) isDiff = true;
                                } catch { } finally { if (dresp != null) dresp.Close(); }
                            if (isDiff) try { web.DownloadFile(resDir + cur + "/" + s, cur + Path.DirectorySeparatorChar + s); } catch { }
                        }
                }
                if (File.Exists(servList)) File.Delete(servList);
            } catch { }
        }

        private static bool IsPlainName(string name) {
            // Path separators are among the invalid file name characters, so an accepted name
            // cannot point into another folder.
            return name.Length > 0 && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private static bool IsInside(string dir, string name) {
            try {
                // The trailing separator keeps a sibling folder such as "logo2" from matching
                // "logo". The length check rejects a name that resolves to the folder itself.
                string baseDir = Path.GetFullPath(dir + Path.DirectorySeparatorChar);
                string full = Path.GetFullPath(dir + Path.DirectorySeparatorChar + name);
                return full.Length > baseDir.Length && full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            } catch {
                return false;
            }
        }

        /// <summary>
        /// The file is downloaded to a .tmp name first. The current executable is then renamed with
        /// the Common.sver suffix before the new file takes its name, and the application exits so
        /// the user can restart it.
        /// </summary>
        public void updApp(string ver, string newApp) {
            string old = Common.vaApp + ".exe";
            string temp = newApp + ".tmp";
            string text = string.Empty;
            if (newApp != old) text="New name of Calvavik FDR is "+newApp+" now!\n\n";
            if (MessageBox.Show("New version " + ver + " of Calvavik FDR is available.\n" + text + "Do you want to download?", "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes) {
                try {
                    web.DownloadFile(resDir + "/" + newApp, temp);
                    File.Move(old, old + "." + Common.sver);
                    File.Move(temp, newApp);
                    MessageBox.Show("Calvavik FDR was updated successfully!\n\n"+text+"Please, restart the application!", "Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Application.Exit();
                } catch {
                    // A failure at any of the three file steps ends up here, and the application
                    // keeps running.
                    MessageBox.Show("Calvavik FDR was not updated!","Update error",MessageBoxButtons.OK,MessageBoxIcon.Error);
                }
            }
        }
    }
}
