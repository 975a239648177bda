/*
 * Holds LambdaExpression mappings keyed by a 64-bit number, along with a separate lock object. Set
 * requires a non-null expression, and the invariant requires the dictionary to exist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Data.Common;
using System.Linq.Expressions;

namespace MicroDal
{
	internal class MapCache
	{
		private Dictionary<Int64, LambdaExpression> cache;
		private Object _lock;

		private void Set(Int64 key, LambdaExpression func)
		{
			Contract.Requires(func != null, null, "func != null");
		}


		[ContractInvariantMethod]
		void ObjectInvariant()
		{
			Contract.Invariant(this.cache != null, null, "this.cache != null");
		}


	}
}
