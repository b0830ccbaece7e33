/*
 * Passes the message id and parameters to the base exception and sets a fixed Category text.
 */
namespace GarviVo.Exceptions
{
    public class InvalidIPodDriveException : BaseCalrivioTransLibException
    {
        public InvalidIPodDriveException(string msgId, params string[] msgParas)
            : base(msgId, msgParas)
        {
            this.Category = "The drive is not an iPod";
        }
    }
}
