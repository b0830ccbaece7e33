/*
 * The image list of an artwork or photo database and its records. An image ("mhii": 16 id,
 * 20 persistent id of its track, 48 source size) holds one data object of type 2 per thumbnail,
 * each wrapping an "mhni" (16 format id, 20 offset in the file, 24 size, 32 height, 34 width) with
 * a type-3 data object naming the .ithmb file in UTF-16. Records read are written back as read;
 * new ones are built. The file list ("mhif": 16 format id, 20 image size) gains an entry for each
 * format first used.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GarviVo.Parsers.Artwork
{
    internal class ArtworkImage
    {
        private byte[] _raw;
        private byte[] _head;
        private List<IPodImageFormat> _formats = new List<IPodImageFormat>();

        internal int Id { get { return DbBytes.Get32(_head, 16); } }
        internal long SongId { get { return DbBytes.Get64(_head, 20); } }
        internal List<IPodImageFormat> Formats { get { return _formats; } }

        internal static ArtworkImage Create(int id, long songId, int sourceSize)
        {
            ArtworkImage image = new ArtworkImage();
            image._head = DbBytes.NewHeader("mhii", 0x98);
            DbBytes.Set32(image._head, 16, id);
            DbBytes.Set64(image._head, 20, songId);
            DbBytes.Set32(image._head, 48, sourceSize);
            return image;
        }

        internal void AddFormat(IPodImageFormat format)
        {
            _formats.Add(format);
            _raw = null;
        }

        internal static ArtworkImage Read(BinaryReader reader)
        {
            ArtworkImage image = new ArtworkImage();
            long start = reader.BaseStream.Position;
            image._head = DbBytes.ReadHeader(reader, "mhii");
            int children = DbBytes.Get32(image._head, 12);
            for (int i = 0; i < children; i++)
            {
                long mhodStart = reader.BaseStream.Position;
                byte[] mhod = DbBytes.ReadHeader(reader, "mhod");
                if (DbBytes.Get16(mhod, 12) == 2 || DbBytes.Get16(mhod, 12) == 5)
                {
                    byte[] mhni = DbBytes.ReadHeader(reader, "mhni");
                    string name = null;
                    if (DbBytes.Get32(mhni, 12) > 0)
                    {
                        byte[] nameHead = DbBytes.ReadHeader(reader, "mhod");
                        byte[] body = reader.ReadBytes(DbBytes.Get32(nameHead, 8) - nameHead.Length);
                        int length = DbBytes.Get32(body, 0);
                        name = (DbBytes.Get32(body, 4) == 2 ? Encoding.Unicode : Encoding.UTF8).GetString(body, 12, length);
                    }
                    image._formats.Add(new IPodImageFormat(DbBytes.Get32(mhni, 16), name, DbBytes.Get32(mhni, 20),
                        DbBytes.Get32(mhni, 24), DbBytes.Get16(mhni, 34), DbBytes.Get16(mhni, 32)));
                }
                reader.BaseStream.Position = mhodStart + DbBytes.Get32(mhod, 8);
            }
            int total = DbBytes.Get32(image._head, 8);
            reader.BaseStream.Position = start;
            image._raw = reader.ReadBytes(total);
            return image;
        }

        internal byte[] ToBytes()
        {
            if (_raw != null)
                return _raw;
            List<byte> children = new List<byte>();
            foreach (IPodImageFormat format in _formats)
            {
                byte[] name = Encoding.Unicode.GetBytes(format.FileName);
                byte[] nameMhod = DbBytes.NewHeader("mhod", 0x18);
                int pad = (4 - name.Length % 4) % 4;
                DbBytes.Set32(nameMhod, 8, 0x18 + 12 + name.Length + pad);
                DbBytes.Set16(nameMhod, 12, 3);
                byte[] nameBody = new byte[12 + name.Length + pad];
                DbBytes.Set32(nameBody, 0, name.Length);
                DbBytes.Set32(nameBody, 4, 2);
                name.CopyTo(nameBody, 12);
                byte[] mhni = DbBytes.NewHeader("mhni", 0x4C);
                DbBytes.Set32(mhni, 8, 0x4C + nameMhod.Length + nameBody.Length);
                DbBytes.Set32(mhni, 12, 1);
                DbBytes.Set32(mhni, 16, format.FormatId);
                DbBytes.Set32(mhni, 20, format.Offset);
                DbBytes.Set32(mhni, 24, format.Size);
                DbBytes.Set16(mhni, 32, format.Height);
                DbBytes.Set16(mhni, 34, format.Width);
                byte[] mhod = DbBytes.NewHeader("mhod", 0x18);
                DbBytes.Set32(mhod, 8, 0x18 + DbBytes.Get32(mhni, 8));
                DbBytes.Set16(mhod, 12, 2);
                children.AddRange(mhod.Concat(mhni).Concat(nameMhod).Concat(nameBody));
            }
            DbBytes.Set32(_head, 8, _head.Length + children.Count);
            DbBytes.Set32(_head, 12, _formats.Count);
            return _head.Concat(children).ToArray();
        }
    }

    internal class ImageListContainer : BaseDatabaseElement
    {
        private ListContainerHeader _header;
        private byte[] _head;
        internal List<ArtworkImage> Images = new List<ArtworkImage>();

        public ImageListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            _head = DbBytes.ReadHeader(reader, "mhli");
            int count = DbBytes.Get32(_head, 8);
            for (int i = 0; i < count; i++)
                Images.Add(ArtworkImage.Read(reader));
        }

        internal override void Write(BinaryWriter writer)
        {
            DbBytes.Set32(_head, 8, Images.Count);
            writer.Write(_head);
            foreach (ArtworkImage image in Images)
                writer.Write(image.ToBytes());
        }

        internal override int GetSectionSize()
        {
            return _header.HeaderSize + _head.Length + Images.Sum(i => i.ToBytes().Length);
        }
    }

    internal class FileListContainer : BaseDatabaseElement
    {
        private ListContainerHeader _header;
        private byte[] _head;
        private List<byte[]> _files = new List<byte[]>();

        public FileListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            _head = DbBytes.ReadHeader(reader, "mhlf");
            int count = DbBytes.Get32(_head, 8);
            for (int i = 0; i < count; i++)
            {
                byte[] head = DbBytes.ReadHeader(reader, "mhif");
                byte[] rest = reader.ReadBytes(DbBytes.Get32(head, 8) - head.Length);
                _files.Add(head.Concat(rest).ToArray());
            }
        }

        internal void Ensure(SupportedArtworkFormat format)
        {
            if (_files.Any(f => DbBytes.Get32(f, 16) == format.FormatId))
                return;
            byte[] mhif = DbBytes.NewHeader("mhif", 0x7C);
            DbBytes.Set32(mhif, 8, 0x7C);
            DbBytes.Set32(mhif, 16, format.FormatId);
            DbBytes.Set32(mhif, 20, format.ImageSize);
            _files.Add(mhif);
        }

        internal override void Write(BinaryWriter writer)
        {
            DbBytes.Set32(_head, 8, _files.Count);
            writer.Write(_head);
            foreach (byte[] file in _files)
                writer.Write(file);
        }

        internal override int GetSectionSize()
        {
            return _header.HeaderSize + _head.Length + _files.Sum(f => f.Length);
        }
    }
}
