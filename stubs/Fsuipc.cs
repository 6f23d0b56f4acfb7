/*
 * Imitates the FSUIPC client over a text file rather than a running simulator. Open succeeds only
 * while fsuipc.txt exists. Reads and writes are queued under tokens counted from 0 and always
 * report success, and the first call after a Process empties the queue. Process rebuilds a 64 KB
 * memory from the file, appends each write to it and fills the reads that Get returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace galvovia
{
  /// <summary>
  /// Stand-in for the FSUIPC client. The simulator's memory is the file fsuipc.txt in the working
  /// folder, "&lt;hex offset&gt; &lt;size&gt; &lt;value&gt;" a line (later lines win), read anew by Process,
  /// which carries out the queued writes, appending them to the file, and reads.
  /// </summary>
  public class Fsuipc
  {
    private const string sim = "fsuipc.txt";
    private bool open = false, processed = false;
    private List<int> offsets = new List<int>();
    private List<byte[]> data = new List<byte[]>();
    private List<bool> writes = new List<bool>();

    public void FSUIPC_Initialization()
    {
      open = false;
    }

    public bool FSUIPC_Open(int ver, ref int result)
    {
      open = File.Exists(sim);
      result = open ? 0 : 2;
      return open;
    }

    public void FSUIPC_Close()
    {
      open = false;
    }

    public bool FSUIPC_Read(int offset, int size, ref int token, ref int result)
    {
      return Queue(offset, new byte[size], false, ref token, ref result);
    }

    public bool FSUIPC_Write(int offset, int value, ref int token, ref int result)
    {
      return Queue(offset, BitConverter.GetBytes(value), true, ref token, ref result);
    }

    public bool FSUIPC_Write(int offset, int size, ref byte[] value, ref int token, ref int result)
    {
      byte[] b = new byte[size];
      Array.Copy(value, b, size);
      return Queue(offset, b, true, ref token, ref result);
    }

    private bool Queue(int offset, byte[] b, bool write, ref int token, ref int result)
    {
      if (processed) { offsets.Clear(); data.Clear(); writes.Clear(); processed = false; }
      token = offsets.Count;
      offsets.Add(offset); data.Add(b); writes.Add(write);
      result = 0;
      return true;
    }

    public bool FSUIPC_Process(ref int result)
    {
      processed = true;
      if (!open) { result = 9; return false; }
      if (!File.Exists(sim)) { open = false; result = 2; return false; }

      byte[] mem = new byte[0x10000];
      foreach (string line in File.ReadAllLines(sim))
      {
        string[] p = line.Trim().Split(new char[] { ' ' }, 3);
        int offset, size;
        if (p.Length == 3 && int.TryParse(p[0], NumberStyles.HexNumber, null, out offset)
            && int.TryParse(p[1], out size) && size > 0 && offset + size <= 0x10000)
          Array.Copy(Value(p[2], size), 0, mem, offset, size);
      }
      for (int i = 0; i < offsets.Count; i++)
      {
        if (writes[i])
        {
          Array.Copy(data[i], 0, mem, offsets[i], data[i].Length);
          string v = data[i].Length == 4 ? BitConverter.ToInt32(data[i], 0).ToString() : Encoding.ASCII.GetString(data[i]).Split('\0')[0];
          File.AppendAllText(sim, offsets[i].ToString("X4") + " " + data[i].Length + " " + v + Environment.NewLine);
        }
        else Array.Copy(mem, offsets[i], data[i], 0, data[i].Length);
      }
      result = 0;
      return true;
    }

    private static byte[] Value(string s, int size)
    {
      long l;
      double d;
      byte[] b = new byte[Math.Max(size, 8)];
      if (long.TryParse(s, out l)) BitConverter.GetBytes(l).CopyTo(b, 0);
      else if (s.Contains(".") && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) BitConverter.GetBytes(d).CopyTo(b, 0);
      else Encoding.ASCII.GetBytes(s, 0, Math.Min(s.Length, size), b, 0);
      return b;
    }

    public bool FSUIPC_Get(ref int token, ref byte value) { value = Got(token, 1)[0]; return true; }
    public bool FSUIPC_Get(ref int token, ref short value) { value = BitConverter.ToInt16(Got(token, 2), 0); return true; }
    public bool FSUIPC_Get(ref int token, ref int value) { value = BitConverter.ToInt32(Got(token, 4), 0); return true; }
    public bool FSUIPC_Get(ref int token, ref long value) { value = BitConverter.ToInt64(Got(token, 8), 0); return true; }
    public bool FSUIPC_Get(ref int token, int size, ref byte[] value) { Array.Copy(Got(token, size), value, Math.Min(size, value.Length)); return true; }

    /// <summary>
    /// The bytes Process read for a token, zero-filled to n.
    /// </summary>
    private byte[] Got(int token, int n)
    {
      byte[] b = new byte[Math.Max(n, 8)];
      Array.Copy(data[token], b, Math.Min(n, data[token].Length));
      return b;
    }
  }
}
