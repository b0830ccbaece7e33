/*
 * Plain data holder for the running program: its name, version and type, plus five operation
 * counters. RegisterClass reads each counter and stores it DES-encrypted when a license is
 * registered. The class does no validation, so any int value, including a negative one, is
 * accepted.
 */
namespace ToolsHelper.RegisterInfo
{
    public class ProgramInfo
    {
        private AppNameEnum _appName;
        
        /// <summary>
        /// Starts as an empty string, so AppVersion returns a non-null value even before it is set.
        /// </summary>
        private string _appVersion = "";
        
        private ProgramType _appType;

        private int _importNum;//import

        private int _exportNum;//export

        private int _deleteNum;//delete


        /// <summary>
        /// Kept separate from _importNum; RegisterClass persists both, under different RegKeyEnum
        /// names.
        /// </summary>
        private int _importAppNum;//import

        private int _exportAppNum;//export

        public AppNameEnum AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        public string AppVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }

        public ProgramType AppType
        {
            get { return _appType; }
            set { _appType = value; }
        }

        public int ImportNum
        {
            get { return _importNum; }
            set { _importNum = value; }
        }

        public int ExportNum
        {
            get { return _exportNum; }
            set { _exportNum = value; }
        }

        public int DeleteNum
        {
            get { return _deleteNum; }
            set { _deleteNum = value; }
        }




        public int ImportAppNum
        {
            get { return _importAppNum; }
            set { _importAppNum = value; }
        }

        public int ExportAppNum
        {
            get { return _exportAppNum; }
            set { _exportAppNum = value; }
        }
    }
}
