/*
 * Two plain data holders for books: iBookImportDescribe carries a book's file path, local path,
 * file name, category and track id for import, and EpubBookInfo holds an epub's local path,
 * extract folder and name.
 */
namespace GarviVo.Transfer.Entity
{
    public class iBookImportDescribe
    { 
        public string iBookFilePath { get; set; }

        public string iBoolLocalPath
        {
            get;
            set;
        }
         
        public string iBookFileName
        {
            get;
            set;
        }
         
        public string iBookCategory
        {
            get;
            set;
        }
         
        public int TrackId
        {
            get;
            set;
        }
    }
}

namespace GarviVo.Transfer.Entity
{
    public class EpubBookInfo
    {
        public string ExtractFolderPath
        {
            get;
            set;
        }

        public string EpubLocalPath
        {
            get;
            set;
        }

        public string BooksName
        {
            get;
            set;
        }

    }
}
