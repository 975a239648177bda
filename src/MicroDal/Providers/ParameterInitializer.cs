/*
 * Delegate type that turns a parameter configuration and a value into a DbParameter.
 */
using System.Data.Common;

namespace MicroDal.Providers
{
    public delegate DbParameter ParameterInitializer(ParameterConfig config, object value);
}
