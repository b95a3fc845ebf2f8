using System;
using System.Linq;

namespace elvoTor.Models
{
    /// <summary>
    /// To decouple the above system from the error cases in the biosAPI class,
    /// we just formalize the exception class BiosAPIExeption.
    /// (I.e., it has no knowledge of the GUI system.)
    /// 
    /// 
    /// </summary>
    public class BiosAPIExeption : Exception
    {
        /// <summary>
        /// The message is the TCBADEV_Error member name. An errId with no such member is not
        /// rejected, and its number becomes the message text.
        /// </summary>
        public BiosAPIExeption(int errId)
            : base(
            ((TCBADEV_Error)Enum.ToObject(typeof(TCBADEV_Error), errId)).ToString()
            )
        {
            m_errID = errId;
        }

        /// <summary>
        /// The error ID passed to the ExceptionBiosApi
        /// </summary>
        public int ErrorID
        {
            get
            {
                return m_errID;
            }
        }

        private int m_errID;
    }
}
