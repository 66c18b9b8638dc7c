namespace RennoTo.Helpers
{
    /// <summary>
    /// Carrier types that TrackingMoreNew switches between for Cainiao parcels.
    /// </summary>
    public enum Tipo
    {
        CHN = Constants.INTERNACIONAL,
        AME = Constants.CAINIAO
    }
}
