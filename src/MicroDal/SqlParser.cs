/*
 * Prepares SQL text for a provider: Parse strips block comments into Query and collects the
 * distinct parameter names the resource's pattern finds, CommandType tells text from a stored
 * procedure call, and GetParameterEnumerator pairs caller values with those names by position.
 * Parse must run before the other members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using MicroDal.Providers;

namespace MicroDal
{
    internal class SqlParser
    {
        private readonly Regex PARAM_PATTERN;

        private Func<ParameterConfig, object, DbParameter> parameterCtor;
        private string _query;
        private string[] _names;
        /// <summary>
        /// Text without any of these keywords as whole words, such as "GetUsers", is treated as a
        /// stored procedure name.
        /// </summary>
        private static Regex SQL_PATTERN = new Regex(@"\b(exec|select|update|insert|delete|create|drop|alter)\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex COMMENT_PATTERN = new Regex(@"(\/\*([^\*\/]+)\*\/)", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
        

        public SqlParser(IDbResource resource)
        {
            parameterCtor = resource.ParameterInitializer;
            PARAM_PATTERN = new Regex(resource.ParameterPattern, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        }

        public void Parse(string sql)
        {
            if (sql == null)
                throw new ArgumentNullException();

            _query = COMMENT_PATTERN.Replace(sql, string.Empty);
            // Names are read from the original text, before comment removal.
            _names = ParseNames(sql);
        }

        public CommandType CommandType
        {
            get
            {
                if (!SQL_PATTERN.IsMatch(_query))
                    return CommandType.StoredProcedure;

                return CommandType.Text;
            }
        }

        public IEnumerable<DbParameter> GetParameterEnumerator(params object[] values)
        {
            if (values == null && _names.Length > 1)
                yield break;

            if (_names == null)
                yield break;


            // A single null argument arrives as a null array; it becomes one DBNull parameter for
            // the first name.
            if (values == null)
            {
                yield return parameterCtor(_names[0], DBNull.Value);
                yield break;
            }

            for (int i = 0; i < values.Length; ++i)
            {
                if (values[i] is DbParameter)
                {
                    DbParameter par = values[i] as DbParameter;

                    if (_names.Length > i && _names[i] != par.ParameterName)
                        throw new InvalidOperationException("Declarative parameter name and provided DbParameter.ParameterName does not match.");

                    yield return par;
                    continue;
                }

                yield return parameterCtor(_names[i], values[i] ?? DBNull.Value);
            }
        }


        private string[] ParseNames(string query)
        {
            if (query == null)
                throw new ArgumentNullException();

            // The set keeps each name once, so "@a ... @a" produces a single parameter.
            HashSet<string> names = new HashSet<string>();

            for (int j = 0; j < query.Length; )
            {
                Match match = PARAM_PATTERN.Match(query, j);
                if (!match.Success)
                    break;

                if (match.Groups != null && match.Groups["name"].Success)
                {
                    names.Add(match.Groups["name"].Value);
                }

                j = match.Index + match.Length;
            }

            return names.ToArray();
        }

        public string Query
        {
            get { return _query; }
        }

        
    }
}
