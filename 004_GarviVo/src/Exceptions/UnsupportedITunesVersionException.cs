/*
 * Reports a device database that the library cannot handle. Both constructors pass the message key
 * and its parameters to the base exception and set a fixed Category text. They also keep the
 * CompatibilityType, so code that catches the exception can read it back through Compatibility.
 */
using GarviVo.Parsers;

namespace GarviVo.Exceptions
{
  
    public class UnsupportedITunesVersionException : BaseCalrivioTransLibException 
    {

        private CompatibilityType _compatibility;
        /// <summary>
        /// Sends an empty parameter array so the base message still has a non-null argument list.
        /// </summary>
        public UnsupportedITunesVersionException(string msgId ,CompatibilityType compatibility)
            : base(msgId, new string[0])
        {
            this.Category = "iPod database not supported";
            this._compatibility = compatibility;
        }
        public UnsupportedITunesVersionException(string msgId, CompatibilityType compatibility,params string[] msgParas )
            : base(msgId, msgParas)
        {
            this.Category = "iPod database not supported";
            this._compatibility = compatibility;
        }

        public CompatibilityType Compatibility
        {
            get 
            {
               return  this._compatibility;
            }
        }

      
    }

}
