/*
 * Two trace levels: Normal, and All.
 */
namespace IPhoneConnector
{
    public enum TraceLevel
    {
        Normal,
        All,
    }
}
