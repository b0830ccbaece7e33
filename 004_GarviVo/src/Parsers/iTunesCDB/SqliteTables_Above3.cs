/*
 * Builds the delete command that removes a media item and the rows tied to it from the music
 * library database.
 */
using System.Data.SQLite;
using ToolsHelper.SysLog;
using GarviVo.CPod;
namespace GarviVo.Parsers.iTunesCDB
{
    class SqliteTables_Above3 : SqliteTables
    {

        public SqliteTables_Above3(IPod iPod)
            : base(iPod)
        {

        }


        protected override SQLiteCommand CreateDeleteItemCommand()
        {
            //delete [movie,tv show,music,podcast,audiobook,itunesu].		

            SQLiteCommand command = new SQLiteCommand("delete from item where pid=@pid;delete from item_to_container where item_pid=@pid;delete from avformat_info where item_pid=@pid;delete from video_characteristics where item_pid=@pid;delete from video_info where item_pid=@pid", this._libraryConnection);
            return command;

        }

    }
}
