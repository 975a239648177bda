/*
 * Builds SELECT text for the table named after a type's short name. For type Customer,
 * Select("Id", "Id > 5", "Id", 10) gives "SELECT TOP 10 Id FROM Customer WHERE Id > 5 ORDER BY
 * Id"; a limit of 0 or less omits TOP.
 */
using System;

namespace MicroDal
{
    internal class SqlBuilder
    {
        private Type type;

        public SqlBuilder(Type type)
        {
            this.type = type;
        }

        public string SelectAll(string where = "", string orderBy = "", int limit = 0)
        {
            return Select("*", where, orderBy, limit);
        }

        public string Select(string columns = "*", string where = "", string orderBy = "", int limit = 0)
        {
            string sqlTemplate = (limit > 0 ? "SELECT TOP " + limit : "SELECT") + " {0} FROM {1}";

            if (!string.IsNullOrEmpty(where))
                sqlTemplate += " WHERE " + where;

            if (!string.IsNullOrEmpty(orderBy))
                sqlTemplate += " ORDER BY " + orderBy;

            return string.Format(sqlTemplate, columns, type.Name);
        }
    }
}
