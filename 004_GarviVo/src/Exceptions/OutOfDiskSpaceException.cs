/*
 * Passes the message id and parameters to the base exception and sets a fixed Category text.
 */
namespace GarviVo.Exceptions
{
    public class OutOfDiskSpaceException : BaseCalrivioTransLibException
    {
        public OutOfDiskSpaceException(string msgId, params string[] msgParas)
            : base(msgId, msgParas)
        {
            this.Category = "Not enough disk space";
        }
    }
}
