/*
 * Holds a device timestamp together with its matching DateTime, and each constructor derives one
 * from the other through Helpers. ToString returns an empty string for timestamp 0.
 */
using System;
using GarviVo.Parsers;

namespace GarviVo.DataTypes
{
    /// <summary>
    /// This class wraps DateTime to be more usefull
    /// for use with IPod.
    /// It also can handle the 0 timestamp without
    /// throwing an exception.
    /// </summary>
    public class IPodDateTime : IComparable
    {

        private uint _timeStamp;
        private DateTime _dateTime;

        public IPodDateTime(uint timestamp)
        {
            _dateTime = Helpers.GetDateTimeFromTimeStamp(timestamp);
            this._timeStamp = timestamp;
        }

        public IPodDateTime(DateTime date)
        {
            _dateTime = date;
            _timeStamp = Helpers.GetTimeStampFromDate(_dateTime);
        }

        public DateTime DateTime
        {
            get
            {
                return _dateTime;
            }
        }

        public UInt32 TimeStamp
        {
            get
            {
                return _timeStamp;
            }
        }

        public override string ToString()
        {
            if (this._timeStamp == 0)
            { return string.Empty; }
            else
            { return _dateTime.ToString(); }
        }

        #region IComparable Members

        /// <summary>
        /// Ordering uses the stored timestamp only; passing an object that is not an IPodDateTime
        /// throws InvalidCastException.
        /// </summary>
        public int CompareTo(Object obj)
        {
            IPodDateTime other = (IPodDateTime)obj;
            return _timeStamp.CompareTo(other.TimeStamp);
        }

        #endregion
    }
}
