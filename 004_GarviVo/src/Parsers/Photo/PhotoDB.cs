/*
 * The photo database of iPods that hold photos (iPod_Control/Photos/Photo Database): the same
 * "mhfd" layout as the artwork database, whose data set 2 lists the photo albums ("mhba": 16
 * image count, 20 album id; a type-1 data object with its name; one "mhia" per image, 16 image
 * id). PhotoAlbumList is read when first asked for.
 */
using System.IO;
using GarviVo.Parsers.Artwork;

namespace GarviVo.Parsers.Photo
{
    public class PhotoDB
    {
        private IPod _iPod;
        private ImageAlbumList _albums;

        public PhotoDB(IPod pod)
        {
            _iPod = pod;
        }

        public ImageAlbumList PhotoAlbumList
        {
            get
            {
                if (_albums == null)
                {
                    ArtworkDB db = new ArtworkDB(_iPod, Path.Combine(_iPod.FileSystem.IPodControlPath, "Photos"), "Photo Database");
                    db.Parse();
                    _albums = ImageAlbumList.From(db);
                }
                return _albums;
            }
        }
    }
}
