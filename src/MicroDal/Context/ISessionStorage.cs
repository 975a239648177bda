/*
 * Contract for the store that hands back the DataSession of the current context.
 */
namespace MicroDal.Context
{
    internal interface ISessionStorage
    {
        DataSession GetCurrent();
    }
}
