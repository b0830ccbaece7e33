/*
 * Reads every photo album and its photos from a SQLite photo database in a single query. A
 * subclass supplies that query through CreateAllAlbumSql. GetPhotoAlbumList opens a fresh
 * connection, walks the joined rows and folds consecutive rows that share an album key into one
 * PhotoAlbum, then closes the connection. Each album is built from its first row, and every row
 * that carries a file name adds one Photo to it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using System.Data;

namespace GarviVo.Parsers.Photo
{
    public abstract class AbstractPhotoSqliteDB
    {

        /// <summary>
        /// Created anew by each GetPhotoAlbumList call and disposed at its end.
        /// </summary>
        protected SQLiteConnection _photoLibraryConnection;
        protected string _photoLibraryFile = "";

        public AbstractPhotoSqliteDB(string dbPath)
        {
            _photoLibraryFile = dbPath;
        }


        public List<PhotoAlbum> GetPhotoAlbumList()
        {
            connectionDB();
            List<PhotoAlbum> list = new List<PhotoAlbum>();
            try
            {
            // Key of the album being filled; -1 marks that no album has started yet.
            int dummy = -1;
            PhotoAlbum pa = null;
            using (SQLiteCommand command = new SQLiteCommand(this.CreateAllAlbumSql(), this._photoLibraryConnection))
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {

                        // A key change closes the current album, so the query must return each
                        // album's rows contiguously, or an album splits into several entries.
                        if (dummy != reader.GetInt32(0))
                        {
                            if(pa!=null)
                            {
                                list.Add(pa);
                            }
                            pa = new PhotoAlbum();
                            pa.Key = reader.GetInt32(0);
                            if (!reader.IsDBNull(2))
                            {
                                pa.Title = reader.GetString(2);
                            }
                            // Type code 1000 maps to CameraRoll, 1504 to All and any other code to
                            // Others.
                            if (reader.GetInt32(1) == 1000)
                            {
                                pa.Type = PhotoAlbumType.CameraRoll;
                            }
                            else if (reader.GetInt32(1) == 1504)
                            {
                                pa.Type = PhotoAlbumType.All;
                            }
                            else
                            {
                                pa.Type = PhotoAlbumType.Others;
                            }

                             dummy = pa.Key;
                        }


                        // Rows with a null column 11 add no photo, which leaves the album in the
                        // list but empty.
                        if (!reader.IsDBNull(11))
                        {
                            Photo photo = new Photo();


                            // Columns 3 to 15 must appear in this order and with these types, or
                            // the typed getters throw.
                            photo.setType(reader.GetInt32(3));
                            photo.Title = reader.GetString(4);
                            photo.CaptureTime = reader.GetDouble(5);
                            photo.Width = reader.GetInt32(6);
                            photo.Height = reader.GetInt32(7);
                            photo.ThumbnailIndex = reader.GetInt32(8);
                            photo.setOrientation(reader.GetInt32(9));
                            photo.Directory = reader.GetString(10);
                            photo.Filename = reader.GetString(11);
                            photo.Duration = reader.GetDouble(12);
                            photo.RecordModDate = reader.GetFloat(13);
                            photo.FileSize = reader.GetInt64(14);
                            photo.IsZDB = reader.GetBoolean(15);

                            pa.AddPhoto(photo);
                        }
                    }

                       // Adds the last album, which no later key change would flush.
                       if (pa != null)
                       {
                           list.Add(pa);
                       }
                }
            }
            }
            finally
            {
                closeDB();
            }
            return list;
          
        }




        /// <summary>
        /// Must return album key, album type code and title in columns 0 to 2, followed by the
        /// photo columns read below.
        /// </summary>
        protected abstract string CreateAllAlbumSql();




        private void closeDB()
        { 
            this._photoLibraryConnection.Close();
            this._photoLibraryConnection.Dispose();
        }


        private void connectionDB()
        {
            this._photoLibraryConnection = new SQLiteConnection("Data Source=" + this._photoLibraryFile + ";Version=3;");
            this._photoLibraryConnection.Open();
        }


    }
}
