using System;

namespace MicroDal
{
    /// <summary>
    /// Event args used for reporting of executing querys
    /// </summary>
    public class DbResourceCallEventArgs : EventArgs
    {
        /// <summary>
        /// Creates DbResourceCallEventArgs
        /// </summary>
        /// <param name="query">The sql query to be executed</param>
        /// <param name="parameters">The parameters in the query</param>
        public DbResourceCallEventArgs(string query, object[] parameters)
        {
            // The array is stored by reference, not copied, so a handler that changes an element
            // changes the caller's array.
            SqlQuery = query;
            Parameters = parameters;
        }

        /// <summary>
        /// The used SQL query returned with placeholders intact
        /// </summary>
        public String SqlQuery { get; set; }

        /// <summary>
        /// The SQL query values for the SQL query in SqlQuery
        /// </summary>
        public object[] Parameters { get; set; }
    }
}
