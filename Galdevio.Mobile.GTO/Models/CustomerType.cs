namespace Galdevio.Mobile.GTO.Models
{
    /// <summary>
    /// Galdevio customer keys (EngineerData.GaldeVioCustomerKey) with screens of their own.
    /// </summary>
    public enum CustomerType
    {
        /// <summary>
        /// The value is compared with the stored customer key, so it must not change.
        /// </summary>
        Drarario = 32
    }
}
