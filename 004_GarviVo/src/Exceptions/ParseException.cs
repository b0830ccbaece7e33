/*
 * Wraps an underlying exception with a message id and parameters, under the category for an
 * unreadable iPod database.
 */
namespace GarviVo.Exceptions
{
  using System;

  /// <summary>
  /// Class intended to wrap the various underlying exceptions.
  /// </summary>
  public class ParseException : BaseCalrivioTransLibException
  {
    public ParseException(Exception innerException, string msgId,params string[] msgParas)
      : base(innerException, msgId, msgParas)
    {
      this.Category = "Your iPod database could not be read";
    }
  }
}
