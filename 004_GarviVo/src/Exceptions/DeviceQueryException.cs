/*
 * Exception for a failed device query; it passes the key "Ex_DeviceQuery" to its base and sets
 * Category to a message saying administrator rights are required.
 */
namespace GarviVo.Exceptions
{
    public class DeviceQueryException : BaseCalrivioTransLibException
    {
        public DeviceQueryException():
            base("Ex_DeviceQuery")
        {
            this.Category = "Calrivio Transfer requires administrator rights.";
        }
    }
}
