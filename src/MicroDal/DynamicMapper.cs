namespace MicroDal
{
    using System.Data.Common;
    using System.Linq;
    using System;

    /// <summary>
    /// Creates a dynamic type from the result set, based on the resultset properties/fields
    /// </summary>
    internal static class DynamicMapper
    {
        /// <summary>
        /// Uses DynamicDto to provide a dynamically filled dto object
        /// </summary>
        /// <param name="reader">The resultset</param>
        /// <returns>A DynamicDto</returns>
        public static object Map(DbDataReader reader)
        {
            var dto = new DynamicDto();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                // The value is read by name through GetOrdinal, not by index i. DBNull becomes
                // null, or the zero value when the field type is a value type.
                dto.AddProperty(name, FIELD_INITIALIZER(reader, name, reader.GetFieldType(i)));
            }
            return dto;
        }

        // Dynamic field initialization cached to avoid generating the expression every iteration
        private static Func<DbDataReader, string, Type, object> FIELD_INITIALIZER = MapGenerator.READ_FIELD.Compile();
    }
}
