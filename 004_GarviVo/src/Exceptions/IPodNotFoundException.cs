/*
 * Passes the message to the base exception and sets a fixed Category text.
 */
namespace GarviVo.Exceptions
{
    public class IPodNotFoundException : BaseCalrivioTransLibException
    {
        public IPodNotFoundException(string message)
            : base(message)
        {
            this.Category = "iPod could not be found";
        }
    }
}
