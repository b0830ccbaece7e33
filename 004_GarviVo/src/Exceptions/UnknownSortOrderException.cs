/*
 * Signals that a playlist uses a sort order value that is not recognised, forwarding the message
 * id and parameters to the base exception.
 */

namespace GarviVo.Exceptions
{
    /// <summary>
    /// Used for errors where a Playlist Sort Order is used, but the value is unknown.
    /// </summary>
    public class UnknownSortOrderException : BaseCalrivioTransLibException
    {

        public UnknownSortOrderException(string msgId, params string[] msgParas)
            : base(msgId, msgParas)
        {
            Category = "The playlist's Sort Order value is not supported";
        }
    }
}
