/*
 * Enumerates web page targets, with several names sharing one value.
 */
namespace Galdevio.Mobile.GTO.Pages.Web
{
    public enum WebUrl
    {
        Root,
        /// <summary>
        /// Home, Landing and Web_Web all equal Root (0), so they compare equal and cannot be told
        /// apart once stored.
        /// </summary>
        Home = Root,
        Customer_Customer,
        Customer_CustomerList,
        Customer_Equipment,
        Customer_EquipmentList,
        Customer_Location,
        Customer_LocationList,
        FGas_CreateJob,
        FGas_GasUsage,
        FGas_Job,
        FGas_JobList,
        Landing = Root,
        /// <summary>
        /// Implicit values above run 1 to 9; this jumps to 11, then Logon_Logon is 12,
        /// Logon_RegisterManageAccount 13 and Settings 14.
        /// </summary>
        ProductInfo_ProductInfo = 11,
        Web_Web = Root,
        Logon_Logon = 12,
        Logon_RegisterManageAccount,
        Settings,
        Stock = 16,
        CFM = 17,
        GWP_Calculator = 18,
        Custom = 19,
        Consolidation = 20,
        Ready_For_Pickup_location = 21,
        Exchange = 22,
    }
}
