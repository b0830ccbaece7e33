namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// 传输方向
    /// </summary>
    public enum TransTypeEnum
    {
        Unknown,
        /// <summary>
        /// 电脑到设备
        /// </summary>
        Import,
        /// <summary>
        /// 设备到电脑或iTunes
        /// </summary>
        Export,
        /// <summary>
        /// 设备到设备
        /// </summary>
        ToDevice
    }
}
