namespace MicroDal.Providers
{
    using System;
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// Being abstract, it can't be instantiated; every member is static.
    /// </summary>
    internal abstract class DbResourceFactory
    {
        /// <summary>
        /// Creates a IDbResource that can interact with the database
        /// </summary>
        /// <param name="name">connectionname of the connection connectionString in the configfile</param>
        /// <returns>An concrete IDbResource instance</returns>
        public static IDbResource Create(String name)
        {
            // Checks run in order: null name, missing section, unknown name, then an empty
            // ProviderName on the found entry.
            if (name == null)
            {
                throw new ArgumentNullException();
            }
            else if (ConfigurationManager.ConnectionStrings == null)
            {
                throw new ConfigurationErrorsException("No connectionstrings in configuration");
            }
            else if (ConfigurationManager.ConnectionStrings[name] == null)
            {
                throw new ArgumentException("Unknown connectionname: " + name + " in configuration");
            }

            var connectionSetting = ConfigurationManager.ConnectionStrings[name];
            if (String.IsNullOrEmpty(connectionSetting.ProviderName))
            {
                throw new ConfigurationErrorsException("The connectionstring should have a ProviderName property in configuration. Ex. System.Data.SqlClient");
            }

            return InitializeResource(connectionSetting);
        }

        /// <summary>
        /// Creates a IDbResource that can interact with the database
        /// </summary>
        /// <param name="connectionstring">The connectionstring used to connect to the database provider</param>
        /// <param name="providerName">Ex. &quot;MySql.Data.MySqlClient&quot;</param>
        public static IDbResource Create(String connectionstring, String providerName)
        {
            if (String.IsNullOrEmpty(connectionstring))
            {
                throw new ArgumentException("The connectionstring can't be null or empty");
            }

            if (String.IsNullOrEmpty(providerName))
            {
                throw new ArgumentException("ProviderName can't be null or empty. Ex. 'System.Data.SqlClient'");
            }

            // This name is never looked up; InitializeResource reads only ProviderName and
            // ConnectionString.
            var connectionSetting = new ConnectionStringSettings("MDCon", connectionstring, providerName);

            return InitializeResource(connectionSetting);
        }

        private static IDbResource InitializeResource(ConnectionStringSettings connectionSetting)
        {
            var type = s_typeCache.Get(connectionSetting.ProviderName);

            if (type != null)
            {
                // The resolved type needs a public constructor taking the connection string as its
                // only argument.
                return (IDbResource)Activator.CreateInstance(type, connectionSetting.ConnectionString );
            }

            // Reached when neither naming convention resolved a type.
            throw new NotSupportedException("No provider for client: " + connectionSetting.ProviderName);
        }

        /// <summary>
        /// Maps a provider name to a resource type by its last dot segment. Example:
        /// "System.Data.SqlClient" tries "MicroDal.Providers.SqlClientResource", then
        /// "MicroDal.Providers.SqlClientResource, MicroDal.SqlClientProvider".
        /// </summary>
        internal static Cache<String, Type> s_typeCache = new Cache<string, Type>(name =>
        {
            // get the type repr. by naming convention
            var segments = name.Split('.');
            // Without an assembly name, Type.GetType searches only the calling assembly and
            // mscorlib, so this finds providers built into this library.
            var type = Type.GetType(string.Format("MicroDal.Providers.{0}Resource", segments.Last()), false); // don't throw on error (i.e if the type does not exist)

            // if we did not get type try the assembly qualified name of a separate provider assembly
            if (type == null)
            {
                // Falls back to a separate assembly named MicroDal.<segment>Provider, which must
                // be loadable at run time.
                type = Type.GetType(string.Format("MicroDal.Providers.{0}Resource, MicroDal.{0}Provider", segments.Last()), false); // don't throw on error (i.e if the type does not exist)
            }
            return type;
        });
    }
}
