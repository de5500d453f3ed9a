namespace Galdevio.Mobile.GTO.Interfaces
{
    public enum PermissionType
    {
        LOCATION
    }

    /// <summary>
    /// Platform permission checks and requests.
    /// </summary>
    public interface IRequestPermission
    {
        bool CheckPermissions(PermissionType permissionType);
        /// <summary>
        /// Returns nothing; call CheckPermissions again to see the outcome.
        /// </summary>
        void RequestPermissions(PermissionType permissionType);
    }
}
