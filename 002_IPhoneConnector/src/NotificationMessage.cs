/*
 * Device notification codes, carried in the native callback struct's msg field.
 */
namespace IPhoneConnector
{
    internal enum NotificationMessage
    {
        Connected = 1,
        Disconnected = 2,
        Unknown = 3, // just others
    }
}
