/*
 * Exception for an unsupported iTunes version that sets its category text when constructed.
 */
namespace GarviVo.Exceptions
{
  public class iTunesNotSupport : BaseCalrivioTransLibException
  {
    public iTunesNotSupport(string msgID, params string[] msgParas)
      : base(msgID, msgParas)
    {
      this.Category = "Not support itunes version";
    }
  }
}
