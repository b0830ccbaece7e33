/*
 * Marks an operation the library refuses by design; both constructors pass the message id to the
 * base exception and set the same category text.
 */
namespace GarviVo.Exceptions
{
    /// <summary>
    /// The current operation is not permitted by design.
    /// </summary>
    public class OperationNotAllowedException : BaseCalrivioTransLibException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OperationNotAllowedException(string msgId) :base(msgId)
		{
			Category = "Operation not allowed";
		}

        public OperationNotAllowedException(string msgId, params string[] msgParas)
            : base(msgId, msgParas)
        {
            Category = "Operation not allowed";
        }

    }
}
