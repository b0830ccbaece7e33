/*
 * Exception built from a message id with no arguments, whose category marks an album-art failure.
 */
using System.Resources;
using GarviVo.Parsers.PlayCounts;

namespace GarviVo.Exceptions
{
    public class NoSupportedArtworkException: BaseCalrivioTransLibException
    {
        public NoSupportedArtworkException(string msgId):base(msgId, new string[0]) 
        {
            this.Category = "Album art could not be added";
        }
    }
}
