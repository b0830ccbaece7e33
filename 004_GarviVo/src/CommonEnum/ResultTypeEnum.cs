/*
 * Outcome recorded for one item of a transfer job.
 */
namespace GarviVo.CommonEnum
{
    public enum ResultTypeEnum
    {
        Success,
        Failed,
        Error,
        Exist,
        NotExist,
        Ignore,
    }
}
