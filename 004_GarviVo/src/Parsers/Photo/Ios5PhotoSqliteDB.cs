/*
 * Supplies the album-and-photo query that the base photo database class runs for this database
 * layout. The constructor hands the path straight to the base, so only the SQL text differs here.
 */
using System.Text;

namespace GarviVo.Parsers.Photo
{
    public class Ios5PhotoSqliteDB : AbstractPhotoSqliteDB
    {
        public Ios5PhotoSqliteDB(string dbPath)
            : base(dbPath)
        { }
        protected override string CreateAllAlbumSql()
        {
            StringBuilder sql = new StringBuilder();
            // The left outer join keeps albums that have no assets as rows whose photo columns are
            // null.
            sql.Append("select a.Z_PK,a.ZKIND,a.ZTITLE,");
            sql.Append("p.ZKIND,p.ZTITLE,p.ZDATECREATED,");
            sql.Append("p.ZWIDTH,p.ZHEIGHT,p.ZTHUMBNAILINDEX,");
            sql.Append("p.ZORIENTATION,p.ZDIRECTORY,p.ZFILENAME,");
            // A constant 1 in the IsZDB column marks every row returned by this query.
            sql.Append("p.ZDURATION,p.ZMODIFICATIONDATE,p.ZORIGINALFILESIZE,1 as IsZDB ");
            //根据专辑分类查询照片
            sql.Append("from ZGENERICALBUM a left outer join ");
            sql.Append("(select b.Z_6ALBUMS, ");
            sql.Append("    c.ZKIND,c.ZTITLE,c.ZDATECREATED, ");
            sql.Append("    c.ZWIDTH,c.ZHEIGHT,c.ZTHUMBNAILINDEX, ");
            sql.Append("    c.ZORIENTATION,c.ZDIRECTORY,c.ZFILENAME, ");
            sql.Append("    D.ZDURATION,c.ZMODIFICATIONDATE,d.ZORIGINALFILESIZE ");
            sql.Append("  from Z_6ASSETS b, ");
            sql.Append("      ZGENERICASSET c, ZADDITIONALASSETATTRIBUTES d ");
            sql.Append("   where ");
            sql.Append("       b.Z_11ASSETS = c.Z_PK AND ");
            sql.Append("  c.ZADDITIONALATTRIBUTES = d.Z_PK) p ");
            sql.Append("on a.Z_PK = p.Z_6ALBUMS ");
            sql.Append("where ");
            // Albums whose ZKIND is in the listed set are left out entirely.
            sql.Append("a.ZKIND NOT IN (1501,1503,1552,1600,1601,1602,3571,3572,3573) ");
            // Sorting by album key and then thumbnail index gives each album's photos together, in
            // order.
            sql.Append("order by a.Z_PK,p.ZthumbnailIndex");
            return sql.ToString();
        }
    }
}
