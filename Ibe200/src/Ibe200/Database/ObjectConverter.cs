/*
 * Maps an object to an object; value types pass through boxed.
 */
namespace Ibe200.Database
{
    internal delegate object ObjectConverter(object o);
}
