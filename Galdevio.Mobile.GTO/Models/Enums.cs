namespace Galdevio.Mobile.GTO.Models
{
    public static class Enums
    {
        /// <summary>
        /// EquipmentType keys the payloads treat specially.
        /// </summary>
        public enum EquipmentType
        {
            /// <summary>
            /// Values are stored type keys and must match the lookup rows.
            /// </summary>
            Cylinder = 9,
            TankToReUseServ = 10
        }

        /// <summary>
        /// VesselStockLocationType keys the payloads treat specially.
        /// </summary>
        public enum VesselStockLocationType
        {
            /// <summary>
            /// Stored location type keys that the payload filters compare against.
            /// </summary>
            Customer = 3,
            InTransitMatchUp = 13,
            Fleet = 18
        }
    }
}
