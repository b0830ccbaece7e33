/*
 * Reports a device model that is not fully supported, passing a message id and its parameters on
 * to the base exception.
 */

namespace GarviVo.Exceptions
{
    /// <summary>
    /// Used for errors where the iPod hardware is not fully supported.
    /// </summary>
    
    public class UnsupportedIPodException : BaseCalrivioTransLibException
    {
        #region Constructors (1) 

        public UnsupportedIPodException(string msgId, params string[] msgParas)
            : base(msgId, msgParas)
        {
            // Category is set after the base constructor has run, so every instance carries this
            // text.
            Category = "iPod not fully supported";
        }
        #endregion Constructors 
    }
}
