/*
 * Contract for anything that gives out an amount of a named resource.
 */
namespace MIDEVIA
{
    public interface IResourceSource
    {
        void SendResources(string resourceName, double amount);
    }
}
