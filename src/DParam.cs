/*
 * Delay timer: Start arms a deadline delay seconds ahead, alarm turns true once UTC time reaches
 * it, and clear disarms it.
 */
using System;

namespace galvovia
{
  public class DParam
  {
    public DParam(int d) { delay = d; }

    private int delay;
    private DateTime time = DateTime.MaxValue;

    public void Start()
    {
      // Only an unarmed timer is armed, so repeated Start calls keep the first deadline.
      if (time.CompareTo(DateTime.MaxValue) == 0)
        time = DateTime.UtcNow.AddSeconds(delay);
    }

    public void clear()
    {
      time = DateTime.MaxValue;
    }

    public bool alarm { get { return time.CompareTo(DateTime.UtcNow) <= 0; } }
  }

}
