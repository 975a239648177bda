using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Common;
using System.Reflection;

namespace MicroDal
{
    /// <summary>
    /// Generates methods that converts from DbResultSet to an object T
    /// </summary>
    internal abstract class MapGenerator
    {
        // The reader param reused for queries mapping dynamic types to an result set
        internal static Expression<Func<DbDataReader, string, Type, object>> READ_FIELD;

        // Reader param type Expression
        private static ParameterExpression READER_PARAM;

        /// <summary>
        /// Map the resulting dataset to T
        /// </summary>
        /// <typeparam name="T">The type of the anonymous object used to map the resultset to</typeparam>
        /// <returns>expression that when executed creates an instance of T and sets all returned values</returns>
        public static Expression<Func<DbDataReader, T>> DbDataReaderMapper<T>()
        {
            var type = typeof(T);

            // Structs always take the constructor branch, because GetConstructor(Type.EmptyTypes)
            // finds no parameterless constructor on a struct without one declared.
            if (!type.IsValueType && type.GetConstructor(Type.EmptyTypes) != null)
            {
                // Strategy used if T has publicly accessable properties & empty ctor
                var mbindings = new List<MemberBinding>();

                // Initialize all public properties
                const BindingFlags publicPropertyBindingAttributes = BindingFlags.Public | BindingFlags.Instance;
                var publicProperties = typeof(T).GetProperties(publicPropertyBindingAttributes);
                foreach (var propertyInfo in publicProperties)
                {
                    // Only properties with a public setter are bound. Each one needs a column of
                    // the same name, because GetOrdinal throws IndexOutOfRangeException when none
                    // exists.
                    if (propertyInfo != null && propertyInfo.GetSetMethod() != null)
                    {
                        // Initialize the property by invoking READ_FIELD with the arguments reader, columnname & targettype   
                        var propMethod = Expression.Invoke(READ_FIELD, READER_PARAM, Expression.Constant(propertyInfo.Name), Expression.Constant(propertyInfo.PropertyType));
                        // Convert unboxes, so the column type must equal the property type. An
                        // Int64 column bound to an int property throws InvalidCastException, while
                        // DBNull yields 0.
                        if (propertyInfo.PropertyType.IsValueType)
                        {
                            // Do a simple cast to the type
                            mbindings.Add(Expression.Bind(propertyInfo, Expression.Convert(propMethod, propertyInfo.PropertyType)));
                        }
                        else
                        {
                            // Do a convert checked on the member we want to set
                            mbindings.Add(Expression.Bind(propertyInfo, Expression.ConvertChecked(propMethod, propertyInfo.PropertyType)));
                        }
                    }
                }

                // Initialize the generic empty ctor type
                var initExpr = Expression.MemberInit(Expression.New(typeof(T)), mbindings);

                // READER_PARAM is the same instance passed to each Invoke above, which ties those
                // references to this lambda's parameter.
                return Expression.Lambda<Func<DbDataReader, T>>(initExpr, READER_PARAM);
            }
            else
            {
                // Strategy used if the type does not have a default empty ctor

                // Get all the public constructors
                var paramCtors = type.GetConstructors();
                // The constructor with the most parameters wins, and ties go to the first in
                // GetConstructors order. A type with no public constructors makes First throw
                // InvalidOperationException.
                var tallestCtor = paramCtors.OrderByDescending(x => x.GetParameters().Length).First();

                // Build up N number of ctor parameters required
                var ctorParams = new List<Expression>();
                // Each constructor parameter name must match a column name, because its value is
                // looked up by that name.
                foreach (var param in tallestCtor.GetParameters())
                {
                    // Initialize the property by invoking READ_FIELD with the arguments reader, columnname & targettype
                    var propMethod = Expression.Invoke(READ_FIELD, READER_PARAM, Expression.Constant(param.Name), Expression.Constant(param.ParameterType));
                    if (param.ParameterType.IsValueType)
                    {
                        // Do a simple cast to the type
                        ctorParams.Add(Expression.Convert(propMethod, param.ParameterType));
                    }
                    else
                    {
                        // Do a convert checked on the member we want to set
                        ctorParams.Add(Expression.ConvertChecked(propMethod, param.ParameterType));
                    }
                }

                // Create new T(args)
                var newExpression = Expression.New(tallestCtor, ctorParams);
                return Expression.Lambda<Func<DbDataReader, T>>(newExpression, READER_PARAM);
            }
        }

        /// <summary>
        /// Static initializer - initializes the static fields READ_FIELD and READER_PARAM
        /// </summary>
        static MapGenerator()
        {
            // The parameter types reader as an Expression
            var readerParam = Expression.Parameter(typeof(DbDataReader), "reader");
            // These parameters belong only to READ_FIELD. Expression.Invoke lets it be called with
            // READER_PARAM from the generated mappers.
            var columnNameParam = Expression.Parameter(typeof(string), "columnName");
            var targetType = Expression.Parameter(typeof(Type), "targetType");

            // EXPR: reader.IsDBNull(reader.GetOrdinal(COLUMN_NAME))
            var isDbNullCall = Expression.Call(readerParam, typeof(DbDataReader).GetMethod("IsDBNull", new[] { typeof(int) }), Expression.Call(readerParam, typeof(DbDataReader).GetMethod("GetOrdinal", new[] { typeof(string) }), columnNameParam));

            // EXPR: Activator.CreateInstance(targetType)
            var valueTypeInit = Expression.Call(null, typeof(Activator).GetMethod("CreateInstance", new[] { typeof(Type) }), targetType);

            // EXPR: targetType.IsValueType ? Activator.CreateInstance(targetType) : null as object
            var valueTypeCondition = Expression.Condition(Expression.Property(targetType, typeof(Type).GetMethod("get_IsValueType", new Type[] { })), valueTypeInit, Expression.Constant(null, typeof(object)));

            // EXPR: reader.IsDBNull(reader.GetOrdinal(columnNameParam)) ? init_condition : reader.GetValue(reader.GetOrdinal(columnNameParam))
            var conditionExpression = Expression.Condition(isDbNullCall, valueTypeCondition, Expression.Call(readerParam, typeof(DbDataReader).GetMethod("GetValue", new[] { typeof(int) }), Expression.Call(readerParam, typeof(DbDataReader).GetMethod("GetOrdinal", new[] { typeof(string) }), columnNameParam)));
            // GetOrdinal runs twice per field, once for IsDBNull and once for GetValue. A null int
            // column gives a boxed 0, and a null string column gives null.
            READ_FIELD = Expression.Lambda<Func<DbDataReader, string, Type, object>>(conditionExpression, readerParam, columnNameParam, targetType);

            // Used as parameter to determine the type
            READER_PARAM = Expression.Parameter(typeof(DbDataReader), "reader");
        }
    }
}
