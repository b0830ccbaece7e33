namespace GarviVo.Transfer.MultipleTypeTrans
{
    /// <summary>
    /// 批量传输的内容类别
    /// </summary>
    public enum MultipleTransType
    {
        Medias,
        Ringtones,
        iBooks,
        Applications,
        VoiceMemorys,
        Photos,
        MediaFile,
        Else
    }
}
