/*
 * Holds a track length in milliseconds and derives whole seconds by truncation. Its display string
 * is built once at construction, and instances compare by milliseconds.
 */
namespace GarviVo.DataTypes
{
  using GarviVo.Parsers;

  public class IPodTrackLength : System.IComparable
  {
    private uint _trackLengthMSecs;
    private string _trackLengthMinsSecs;

    public IPodTrackLength(uint trackLengthInMSecs)
    {
      this._trackLengthMSecs = trackLengthInMSecs;
      this._trackLengthMinsSecs = Helpers.GetTimeString(
        (long)this.Seconds);
    }

    /// <summary>
    /// A negative value wraps to a large unsigned length.
    /// </summary>
    public IPodTrackLength(int trackLengthInMSecs)
      : this((uint)trackLengthInMSecs)
    {
    }

    /// <summary>
    /// Integer division truncates, so 61999 ms gives 61.
    /// </summary>
    public uint Seconds
    { get { return this._trackLengthMSecs / 1000; } }

    public uint MilliSeconds
    { get { return this._trackLengthMSecs; } }

    public override string ToString()
    {
      return this._trackLengthMinsSecs;
    }

    public int CompareTo(object obj)
    {
      return this._trackLengthMSecs.CompareTo(((IPodTrackLength)obj).MilliSeconds);
    }
  }
}
