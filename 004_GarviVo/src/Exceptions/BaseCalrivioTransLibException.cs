/*
 * Base of the library's exceptions: carries a message id that the UI looks up in its string table,
 * the parameters formatted into that string, and a settable category text.
 */
using System;

namespace GarviVo.Exceptions
{
    public class BaseCalrivioTransLibException : Exception
    {
        public BaseCalrivioTransLibException(string msgId, params string[] msgParas)
            : this(null, msgId, msgParas)
        {
        }

        public BaseCalrivioTransLibException(Exception innerException, string msgId, params string[] msgParas)
            : base(msgId, innerException)
        {
            MessageId = msgId;
            MsgParas = msgParas ?? new string[0];
        }

        public string MessageId { get; set; }

        public string[] MsgParas { get; set; }

        public string Category { get; set; }
    }
}
