using System;
using System.Collections.Generic;

namespace MicroDal
{
    /// <summary>
    /// Class for specifying a parameter context to a DAL method. Takes a list of names and a corresponding list of values.
    /// </summary>
    public class ParameterCollection : IEnumerable<KeyValuePair<string, object>>
    {
        HashSet<string> _names = new HashSet<string>();
        object[] _values = new object[] { };

        public ParameterCollection( string names, params object[] values )
        {
            if ( names == null || values == null )
            {
                throw new ArgumentNullException();
            }

            // Names are split on commas and spaces, and empty entries are dropped, so "id, name"
            // gives two names. Duplicates collapse in the set, so "a,a" with two values fails the
            // count check below.
            _names = new HashSet<string>( names.Split( _splitChars, StringSplitOptions.RemoveEmptyEntries ) );
            _values = values;
            // If the number of values is not equal to the number of names the 
            // hash set will not be constructed properly.
            if ( _names.Count != _values.Length )
            {
                throw new NameValueMismatchException();
            }
        }

        public ParameterCollection( string[] names, object[] values )
        {
            if ( names == null || values == null )
            {
                throw new ArgumentNullException();
            }
            // Duplicate names collapse here too, which makes the count check throw.
            _names = new HashSet<string>( names );
            _values = values;
            // If the number of values is not equal to the number of names the 
            // hash set will not be constructed properly.
            if ( _names.Count != _values.Length )
            {
                throw new NameValueMismatchException();
            }
        }

        public int Count
        {
            get
            {
                if ( _names == null )
                    return 0;

                return _names.Count;
            }
        }

        public bool TryGet( string name, out object value )
        {
            value = null;
            int valueIndex = -1;
            int i = 0;

            // Values are paired with names by position in the set's enumeration order, the same
            // order GetEnumerator uses. The match is case-sensitive.
            foreach ( var item in _names )
            {
                if ( item == name )
                    valueIndex = i;

                i++;
            }

            if ( valueIndex < 0 )
                return false;

            value = _values[ valueIndex ];
            return true;
        }


        public static ParameterCollection Empty
        {
            get
            {
                // Zero names and zero values pass the count check. Each call returns a new
                // instance.
                return new ParameterCollection( new string[] { }, new string[] { } );
            }
        }


        #region IEnumerable<KeyValuePair<string,object>> Members

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            int i = 0;
            foreach ( string name in _names )
            {
                // The index i follows the set's enumeration order, as in TryGet.
                yield return new KeyValuePair<string, object>( name, _values[ i ] );
                i++;
            }

        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        private static char[] _splitChars = { ',', ' ' };
    }
}
