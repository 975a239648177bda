namespace MicroDal
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Dynamic;
    using System.Linq;

    /// <summary>
    /// Used by MapGenerator to create dynamic types from the result set
    /// </summary>
    internal class DynamicDto : DynamicObject
    {
        /// <summary>
        /// Names are case-insensitive, so columns "ID" and "id" share one field and the later value
        /// wins.
        /// </summary>
        private Dictionary<string, object> _fields = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        public DynamicDto()
        {
        }

        /// <summary>
        /// Provide the context needed to retrieve a dynamic member
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // A missing member reads as "n/a" instead of failing the binding, so a misspelled name
            // returns "n/a" silently.
            if (!_fields.TryGetValue(binder.Name, out result))
            {
                // If the key was not part of the property collection an unknown string is substituted
                result = "n/a";
            }
            // Always true, so dynamic member access never throws for an unknown name.
            return true;
        }

        /// <summary>
        /// Provide the context needed to set a dynamic member
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _fields[binder.Name] = value;
            return true;
        }

        /// <summary>
        /// Used to provide an iterator of property names
        /// </summary>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            foreach (var dynamicMemberName in _fields.Keys)
            {
                yield return dynamicMemberName;
            }
        }

        /// <summary>
        /// Add a value to the dynamic type
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        internal void AddProperty(string propertyName, object propertyValue)
        {
            // An existing name is overwritten, not duplicated.
            _fields[propertyName] = propertyValue;
        }
    }
}
