/*
 * Whether the library may write a device's media database.
 */
namespace GarviVo
{
    public enum CompatibilityType
    {
        Compatible,
        NotWritable,
    }
}
