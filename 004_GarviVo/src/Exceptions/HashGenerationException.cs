/*
 * Reports a failed hash generation over the device's media database, passing message ID and
 * parameters to the base class under a fixed category.
 */
namespace GarviVo.Exceptions
{
    public class HashGenerationException : BaseCalrivioTransLibException
    {
        public HashGenerationException(string msgID, params string[] msgParas)
            : base(msgID, msgParas)
        {
            Category = "iPod database hash generation failed";
        }
    }
}
