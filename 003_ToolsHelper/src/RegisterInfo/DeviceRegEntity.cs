/*
 * Holds a device's serial number and five integer counts for import, export, delete, app import
 * and app export, exposed as plain read/write properties with no validation.
 */
#region namespace


#endregion

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// 设备注册实体
    /// </summary>
    public class DeviceRegEntity
    {
        /// <summary>
        /// Counts start at zero because they are not initialized, and the setters store any int,
        /// including negative values.
        /// </summary>
        private int _importNum;
        private int _exportNum;
        private int _deleteNum;
        private int _importAppNum;
        private int _exportAppNum;

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }
        public int ImportNum
        {
            get
            {
                return _importNum;
            }
            set
            {
                _importNum = value;
            }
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

        /// <summary>
        /// Initialized at declaration so SerialNumber is non-null on a new instance, though the
        /// setter can still store null.
        /// </summary>
        private string _serialNumber = "";
    }
}
