/*
 * Ordered set of named SQL parameters kept in two parallel arrays, one for names and one for
 * values. Enumeration yields name/value pairs that the providers copy into a command with
 * AddWithValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.Contracts;

namespace MicroDal
{
	public class ParameterCollection : IEnumerable<KeyValuePair<string, object>>
	{
		#region CTORs
		private ParameterCollection() { }

		/// <summary>
		/// Both arrays start empty, so an instance whose arrays are never replaced enumerates
		/// nothing.
		/// </summary>
		private String[] _names = new String[0];
		private Object[] _values = new Object[0];

		public ParameterCollection(string names, params object[] values)
		{
			Contract.Requires(names != null, null, "names != null");
			Contract.Requires(values != null, null, "values != null");
		}
		#endregion

		

		#region API
		public void SetParameters(DbParameterCollection parameters)
		{
			Contract.Requires(parameters != null, null, "parameters != null");
		}

		public int Count
		{
			get
			{
				return 0;
			}
		}

		public static ParameterCollection Empty
		{
			get
			{
				return null;
			}
		}

		public static char[] SPLITCHARS;
		#endregion

		#region Invariant
		[ContractInvariantMethod]
		void ObjectInvariant()
		{
			// Names and values must stay the same length, because GetEnumerator pairs them by
			// index.
			Contract.Invariant(_names.Length == _values.Length, null, "_names.Length == _values.Length");
		}
		#endregion

		#region IEnumerable Members

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			for(int i = 0; i < this._names.Length; ++i) {
				yield return new KeyValuePair<string,object>(this._names[i], this._values[i]);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return null;
		}

		#endregion
	}
}
