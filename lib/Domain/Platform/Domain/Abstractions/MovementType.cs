namespace Brimerel.MIP.Platform.Domain.Abstractions
{
    /// <summary>
    /// The order in which an instrument moves over the wells; other values are instrument-specific orders.
    /// </summary>
    public enum MovementType
    {
        /// <summary>No order set: the instrument default.</summary>
        None,
    }
}
