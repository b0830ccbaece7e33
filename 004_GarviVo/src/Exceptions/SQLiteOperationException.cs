/*
 * Passes the message id and parameters to the base exception and sets a fixed Category text.
 */
namespace GarviVo.Exceptions
{
    public class SQLiteOperationException : BaseCalrivioTransLibException
    {
        public SQLiteOperationException(string msgId, params string[] msgParas)
            : base(msgId, msgParas)
        {
            this.Category = "A device database could not be written";
        }
    }
}
