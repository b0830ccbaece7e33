/*
 * Raised when a track to be added is already on the device; ExistingTrack is the track found there,
 * so that callers can add that one to a playlist instead.
 */
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Exceptions
{
    public class TrackAlreadyExistsException : BaseCalrivioTransLibException
    {
        public TrackAlreadyExistsException(Track existingTrack, string msgId, params string[] msgParas)
            : base(msgId, msgParas)
        {
            ExistingTrack = existingTrack;
            this.Category = "Track already exists";
        }

        public Track ExistingTrack { get; set; }
    }
}
