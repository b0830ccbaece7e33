/*
 * One asset named in a sync message: its id and its media type text.
 */
namespace GarviVo.Transfer.Entity
{
    public class ParamsAssetEntity
    {
        public string AssetID { get; set; }
        public string MediaTypeStr { get; set; }
    }
}
