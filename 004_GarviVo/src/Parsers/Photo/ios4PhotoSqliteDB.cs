/*
 * Supplies the iOS 4 form of the all-albums query to AbstractPhotoSqliteDB and passes dbPath on to
 * it.
 */
using System.Linq;
using System.Text;

namespace GarviVo.Parsers.Photo
{ 
    /// <summary>
    /// 该类用于处理IOS4设备解析照片信息.
    /// IOS4设备中的照片信息全部以sqlite数据库记录.
    /// </summary>
    public class Ios4PhotoSqliteDB : AbstractPhotoSqliteDB
    {
        public Ios4PhotoSqliteDB(string dbPath) : base(dbPath) { }

        /// <summary>
        /// 根据IOS4设备数据库结构进行查询.
        /// </summary>
        /// <returns></returns>
        protected override string CreateAllAlbumSql()
        {
            // Each row pairs an album with one of its photos: the album's key, kind and title,
            // then the photo's fields, the PhotoExtras value whose identifier is 3, and a constant
            // IsZDB of 0. Rows are grouped by album and ordered by thumbnailIndex within each
            // album.
            StringBuilder sbSql = new StringBuilder();

            sbSql.Append("select a.primaryKey,a.kind,a.title,");
            sbSql.Append("c.type,c.title,c.captureTime,");
            sbSql.Append("c.width,c.height,c.thumbnailIndex,");
            sbSql.Append("c.orientation,c.directory,c.filename,");
            sbSql.Append("c.duration,c.recordModDate,d.value, 0 as IsZDB ");
            sbSql.Append("from PhotoAlbum a left outer join PhotoAlbumToPhotoJoin b on a.primaryKey = b.left,");
            sbSql.Append("Photo c, PhotoExtras d ");
            sbSql.Append("where ");
            sbSql.Append("b.right = c.primaryKey AND ");
            sbSql.Append("c. primaryKey = d.foreignKey AND ");
            sbSql.Append("d.identifier = 3 ");
            sbSql.Append("order by a.primaryKey,c.thumbnailIndex");

            return sbSql.ToString();
        }
    }
}
