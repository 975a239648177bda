using System;

namespace MicroDal
{
    /// <summary>
    /// Event args used for reporting of scalar and non-query mutations
    /// </summary>
    public class DataReturnedEventArgs : EventArgs
    {
        /// <summary>
        /// The data returned from db-provider, may be null
        /// </summary>
        public Object Data { get; set; }
    }
}
