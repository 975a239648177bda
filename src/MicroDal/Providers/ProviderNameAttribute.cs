namespace MicroDal.Providers
{
    using System;

    /// <summary>
    /// Names the ADO.NET provider, the providerName of a connection string, that a resource serves
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProviderNameAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The provider name ex. System.Data.SqlClient</param>
        public ProviderNameAttribute(String name)
        {
        }
    }
}
