/*
 * The albums of a photo database (data set 2, "mhla" of "mhba"): each album's name and the ids of
 * its images, and the images themselves with their stored thumbnails.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GarviVo.Parsers.Artwork
{
    public class ImageAlbum
    {
        public string Name { get; internal set; }
        public int AlbumId { get; internal set; }
        public List<int> ImageIds { get; private set; } = new List<int>();
    }

    public class ImageAlbumList : List<ImageAlbum>
    {
        /// <summary>Thumbnails of every image by image id.</summary>
        public Dictionary<int, List<IPodImageFormat>> Images { get; private set; } = new Dictionary<int, List<IPodImageFormat>>();

        internal static ImageAlbumList From(ArtworkDB db)
        {
            ImageAlbumList list = new ImageAlbumList();
            foreach (ArtworkImage image in db.Images)
                list.Images[image.Id] = image.Formats;
            ListContainerHeader albums = db.DataSet(2);
            if (albums == null)
                return list;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                albums.Child.Write(writer);
                writer.Flush();
                stream.Position = 0;
                BinaryReader reader = new BinaryReader(stream);
                byte[] head = DbBytes.ReadHeader(reader, "mhla");
                for (int i = DbBytes.Get32(head, 8); i > 0; i--)
                    list.Add(ReadAlbum(reader));
            }
            return list;
        }

        private static ImageAlbum ReadAlbum(BinaryReader reader)
        {
            long start = reader.BaseStream.Position;
            byte[] head = DbBytes.ReadHeader(reader, "mhba");
            ImageAlbum album = new ImageAlbum { AlbumId = DbBytes.Get32(head, 20) };
            int objects = DbBytes.Get32(head, 12), items = DbBytes.Get32(head, 16);
            for (int i = 0; i < objects; i++)
            {
                long mhodStart = reader.BaseStream.Position;
                byte[] mhod = DbBytes.ReadHeader(reader, "mhod");
                if (DbBytes.Get16(mhod, 12) == 1)
                {
                    byte[] body = reader.ReadBytes(12);
                    int length = DbBytes.Get32(body, 0);
                    album.Name = (DbBytes.Get8(body, 4) == 2 ? Encoding.Unicode : Encoding.UTF8).GetString(reader.ReadBytes(length));
                }
                reader.BaseStream.Position = mhodStart + DbBytes.Get32(mhod, 8);
            }
            for (int i = 0; i < items; i++)
            {
                long itemStart = reader.BaseStream.Position;
                byte[] mhia = DbBytes.ReadHeader(reader, "mhia");
                album.ImageIds.Add(DbBytes.Get32(mhia, 16));
                reader.BaseStream.Position = itemStart + DbBytes.Get32(mhia, 8);
            }
            reader.BaseStream.Position = start + DbBytes.Get32(head, 8);
            return album;
        }
    }
}
