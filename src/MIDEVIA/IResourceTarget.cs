/*
 * Contract for anything that takes in an amount of a named resource.
 */
namespace MIDEVIA
{
    public interface IResourceTarget
    {
        void ReceiveResources(string resourceName, double amount);
    }
}
