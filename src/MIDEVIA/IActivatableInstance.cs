namespace MIDEVIA
{
    /// <summary>
    /// A pooled instance's part that PrefabPoolManager switches on when popped and off when parked.
    /// </summary>
    public interface IActivatableInstance
    {
        void SetActive(bool active);
    }
}
