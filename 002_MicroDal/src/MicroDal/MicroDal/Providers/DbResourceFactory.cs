/*
 * Abstract internal base type that only subclasses can construct, through its protected
 * constructor.
 */
using System.Data.Common;

namespace MicroDal.Providers
{
	internal abstract class DbResourceFactory
	{
		protected DbResourceFactory()
		{

		}
	}
}
