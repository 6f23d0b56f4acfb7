using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace galvovia.Properties
{
  [DebuggerNonUserCode]
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  public class Resources
  {
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal Resources() { }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static ResourceManager ResourceManager
    {
      get
      {
        if (object.ReferenceEquals(resourceMan, null))
          resourceMan = new ResourceManager("galvovia.Properties.Resources", typeof(Resources).Assembly);
        return resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static CultureInfo Culture
    {
      get { return resourceCulture; }
      set { resourceCulture = value; }
    }

    public static Bitmap debug { get { return (Bitmap)ResourceManager.GetObject("debug", resourceCulture); } }
    public static Bitmap del { get { return (Bitmap)ResourceManager.GetObject("del", resourceCulture); } }
    public static Bitmap err { get { return (Bitmap)ResourceManager.GetObject("err", resourceCulture); } }
    public static Bitmap ok { get { return (Bitmap)ResourceManager.GetObject("ok", resourceCulture); } }
    public static Bitmap opt { get { return (Bitmap)ResourceManager.GetObject("opt", resourceCulture); } }
    public static Bitmap calvavik { get { return (Bitmap)ResourceManager.GetObject("calvavik", resourceCulture); } }
    public static Icon vac { get { return (Icon)ResourceManager.GetObject("vac", resourceCulture); } }
    public static Icon vac_no { get { return (Icon)ResourceManager.GetObject("vac_no", resourceCulture); } }
    public static Icon vac_ok { get { return (Icon)ResourceManager.GetObject("vac_ok", resourceCulture); } }
    public static Icon vac_ox { get { return (Icon)ResourceManager.GetObject("vac_ox", resourceCulture); } }
    public static Icon vac_xo { get { return (Icon)ResourceManager.GetObject("vac_xo", resourceCulture); } }
    public static Icon vac_xx { get { return (Icon)ResourceManager.GetObject("vac_xx", resourceCulture); } }
    public static Bitmap warn { get { return (Bitmap)ResourceManager.GetObject("warn", resourceCulture); } }
    public static Bitmap win { get { return (Bitmap)ResourceManager.GetObject("win", resourceCulture); } }
  }
}
