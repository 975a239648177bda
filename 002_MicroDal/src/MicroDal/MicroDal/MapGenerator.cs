/*
 * Abstract base type that holds a static field-reading expression and its shared DbDataReader
 * parameter expression.
 */
using System;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;

namespace MicroDal
{
	internal	abstract class MapGenerator
	{
		static Expression<Func<DbDataReader, String, Type, Object>> READ_FIELD;
		static ParameterExpression READER_PARAM;
	}
}
