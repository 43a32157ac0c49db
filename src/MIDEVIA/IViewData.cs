namespace MIDEVIA
{
    /// <summary>
    /// The data a view shows, such as the amount that ResourceTransportItemsSetter moves.
    /// </summary>
    public interface IViewData
    {
        double Amount { get; }
    }
}
