/*
 * Lists descriptive property names and reports whether serialization applies.
 */
namespace Ibe200.Database
{
    public interface ISerializableProps
    {
        string[] GetDescriptiveProps();
        bool GetShouldSerialize();
    }
}
