/*
 * Exception that passes "Ex_FileLock" to its base and sets a fixed Category.
 */
namespace GarviVo.Exceptions
{
    public class FileLockException : BaseCalrivioTransLibException
    {
        public FileLockException()
            : base("Ex_FileLock")
        {
            Category = "File could not be locked";
        }
    }
}
