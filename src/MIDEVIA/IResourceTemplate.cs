/*
 * Contract for a resource template, exposing only its name.
 */
namespace MIDEVIA
{
    public interface IResourceTemplate
    {
        string Name { get; }
    }
}
