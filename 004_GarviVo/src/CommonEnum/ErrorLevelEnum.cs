/*
 * How a job message is shown: a plain message or reminder, a question to confirm, a warning, an
 * error, or the end of the job (success, stop, ignored item).
 */
namespace GarviVo.CommonEnum
{
    public enum ErrorLevelEnum
    {
        Message,
        Remind,
        Confrim,
        Warning,
        Error,
        Success,
        Stop,
        Ignore,
    }
}
