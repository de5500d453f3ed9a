namespace Galdevio.Mobile.Locale
{
    using System.Reflection;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Galdevio.Mobile.Locale.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string App_Action {
            get {
                return ResourceManager.GetString("App_Action", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_Add {
            get {
                return ResourceManager.GetString("App_ActionSheet_Add", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_AddWithScan {
            get {
                return ResourceManager.GetString("App_ActionSheet_AddWithScan", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_Cancel {
            get {
                return ResourceManager.GetString("App_ActionSheet_Cancel", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_Collect {
            get {
                return ResourceManager.GetString("App_ActionSheet_Collect", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_CollectMany {
            get {
                return ResourceManager.GetString("App_ActionSheet_CollectMany", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_Delete {
            get {
                return ResourceManager.GetString("App_ActionSheet_Delete", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_EditSelection {
            get {
                return ResourceManager.GetString("App_ActionSheet_EditSelection", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_Pickup {
            get {
                return ResourceManager.GetString("App_ActionSheet_Pickup", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_Ready_For_Pickup {
            get {
                return ResourceManager.GetString("App_ActionSheet_Ready_For_Pickup", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_Return {
            get {
                return ResourceManager.GetString("App_ActionSheet_Return", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_ReturnMany {
            get {
                return ResourceManager.GetString("App_ActionSheet_ReturnMany", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_Sell {
            get {
                return ResourceManager.GetString("App_ActionSheet_Sell", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_SiteTransfer {
            get {
                return ResourceManager.GetString("App_ActionSheet_SiteTransfer", resourceCulture);
            }
        }
        
        public static string App_ActionSheet_View {
            get {
                return ResourceManager.GetString("App_ActionSheet_View", resourceCulture);
            }
        }
        
        public static string App_Alert_Cancel {
            get {
                return ResourceManager.GetString("App_Alert_Cancel", resourceCulture);
            }
        }
        
        public static string App_Alert_OK {
            get {
                return ResourceManager.GetString("App_Alert_OK", resourceCulture);
            }
        }
        
        public static string App_Amount {
            get {
                return ResourceManager.GetString("App_Amount", resourceCulture);
            }
        }
        
        public static string App_AppTour {
            get {
                return ResourceManager.GetString("App_AppTour", resourceCulture);
            }
        }
        
        public static string App_AutoOpenSearch {
            get {
                return ResourceManager.GetString("App_AutoOpenSearch", resourceCulture);
            }
        }
        
        public static string App_AutoSync_Off {
            get {
                return ResourceManager.GetString("App_AutoSync_Off", resourceCulture);
            }
        }
        
        public static string App_Bulk {
            get {
                return ResourceManager.GetString("App_Bulk", resourceCulture);
            }
        }
        
        public static string App_CancelButton {
            get {
                return ResourceManager.GetString("App_CancelButton", resourceCulture);
            }
        }
        
        public static string App_Capacity {
            get {
                return ResourceManager.GetString("App_Capacity", resourceCulture);
            }
        }
        
        public static string App_Consolitation {
            get {
                return ResourceManager.GetString("App_Consolitation", resourceCulture);
            }
        }
        
        public static string App_DoNotShowAgain {
            get {
                return ResourceManager.GetString("App_DoNotShowAgain", resourceCulture);
            }
        }
        
        public static string App_Empty {
            get {
                return ResourceManager.GetString("App_Empty", resourceCulture);
            }
        }
        
        public static string App_EmptyAndFill {
            get {
                return ResourceManager.GetString("App_EmptyAndFill", resourceCulture);
            }
        }
        
        public static string App_Error {
            get {
                return ResourceManager.GetString("App_Error", resourceCulture);
            }
        }
        
        public static string App_Exchange {
            get {
                return ResourceManager.GetString("App_Exchange", resourceCulture);
            }
        }
        
        public static string App_Expired {
            get {
                return ResourceManager.GetString("App_Expired", resourceCulture);
            }
        }
        
        public static string App_Grouped {
            get {
                return ResourceManager.GetString("App_Grouped", resourceCulture);
            }
        }
        
        public static string App_HttpStatus {
            get {
                return ResourceManager.GetString("App_HttpStatus", resourceCulture);
            }
        }
        
        public static string App_InvalidEmail {
            get {
                return ResourceManager.GetString("App_InvalidEmail", resourceCulture);
            }
        }
        
        public static string App_Logout {
            get {
                return ResourceManager.GetString("App_Logout", resourceCulture);
            }
        }
        
        public static string App_NumberItems {
            get {
                return ResourceManager.GetString("App_NumberItems", resourceCulture);
            }
        }
        
        public static string App_Offline {
            get {
                return ResourceManager.GetString("App_Offline", resourceCulture);
            }
        }
        
        public static string App_Open {
            get {
                return ResourceManager.GetString("App_Open", resourceCulture);
            }
        }
        
        public static string App_Pending {
            get {
                return ResourceManager.GetString("App_Pending", resourceCulture);
            }
        }
        
        public static string App_Quantity {
            get {
                return ResourceManager.GetString("App_Quantity", resourceCulture);
            }
        }
        
        public static string App_ReauthenticateExternalSystem {
            get {
                return ResourceManager.GetString("App_ReauthenticateExternalSystem", resourceCulture);
            }
        }
        
        public static string App_RefreshAllData {
            get {
                return ResourceManager.GetString("App_RefreshAllData", resourceCulture);
            }
        }
        
        public static string App_RefreshPermissions {
            get {
                return ResourceManager.GetString("App_RefreshPermissions", resourceCulture);
            }
        }
        
        public static string App_Remove {
            get {
                return ResourceManager.GetString("App_Remove", resourceCulture);
            }
        }
        
        public static string App_ResetFactoryDefaults {
            get {
                return ResourceManager.GetString("App_ResetFactoryDefaults", resourceCulture);
            }
        }
        
        public static string App_SaveButton {
            get {
                return ResourceManager.GetString("App_SaveButton", resourceCulture);
            }
        }
        
        public static string App_Send {
            get {
                return ResourceManager.GetString("App_Send", resourceCulture);
            }
        }
        
        public static string App_SendLogs {
            get {
                return ResourceManager.GetString("App_SendLogs", resourceCulture);
            }
        }
        
        public static string App_Sequential {
            get {
                return ResourceManager.GetString("App_Sequential", resourceCulture);
            }
        }
        
        public static string App_Source {
            get {
                return ResourceManager.GetString("App_Source", resourceCulture);
            }
        }
        
        public static string App_Success {
            get {
                return ResourceManager.GetString("App_Success", resourceCulture);
            }
        }
        
        public static string App_Target {
            get {
                return ResourceManager.GetString("App_Target", resourceCulture);
            }
        }
        
        public static string App_To {
            get {
                return ResourceManager.GetString("App_To", resourceCulture);
            }
        }
        
        public static string App_ToolbarItem_Add {
            get {
                return ResourceManager.GetString("App_ToolbarItem_Add", resourceCulture);
            }
        }
        
        public static string App_ToolbarItem_Cancel {
            get {
                return ResourceManager.GetString("App_ToolbarItem_Cancel", resourceCulture);
            }
        }
        
        public static string App_ToolbarItem_Edit {
            get {
                return ResourceManager.GetString("App_ToolbarItem_Edit", resourceCulture);
            }
        }
        
        public static string App_ToolbarItem_Settings {
            get {
                return ResourceManager.GetString("App_ToolbarItem_Settings", resourceCulture);
            }
        }
        
        public static string App_Unknown {
            get {
                return ResourceManager.GetString("App_Unknown", resourceCulture);
            }
        }
        
        public static string App_Valid {
            get {
                return ResourceManager.GetString("App_Valid", resourceCulture);
            }
        }
        
        public static string App_ZeroItems {
            get {
                return ResourceManager.GetString("App_ZeroItems", resourceCulture);
            }
        }
        
        public static string ChangesPermanent {
            get {
                return ResourceManager.GetString("ChangesPermanent", resourceCulture);
            }
        }
        
        public static string DisposableChangeOnlyAffectSingleUnit {
            get {
                return ResourceManager.GetString("DisposableChangeOnlyAffectSingleUnit", resourceCulture);
            }
        }
        
        public static string DistributorStockWarning_Collect {
            get {
                return ResourceManager.GetString("DistributorStockWarning_Collect", resourceCulture);
            }
        }
        
        public static string DistributorStockWarning_Return {
            get {
                return ResourceManager.GetString("DistributorStockWarning_Return", resourceCulture);
            }
        }
        
        public static string Gas_Contains {
            get {
                return ResourceManager.GetString("Gas_Contains", resourceCulture);
            }
        }
        
        public static string Gas_ContaminationWarning {
            get {
                return ResourceManager.GetString("Gas_ContaminationWarning", resourceCulture);
            }
        }
        
        public static string Gas_Min {
            get {
                return ResourceManager.GetString("Gas_Min", resourceCulture);
            }
        }
        
        public static string Gas_Overfill {
            get {
                return ResourceManager.GetString("Gas_Overfill", resourceCulture);
            }
        }

        public static string Helpers_EntryCellMessage {
            get {
                return ResourceManager.GetString("Helpers_EntryCellMessage", resourceCulture);
            }
        }
        
        public static string Helpers_MessageTitle {
            get {
                return ResourceManager.GetString("Helpers_MessageTitle", resourceCulture);
            }
        }
        
        public static string Helpers_PickerMessage {
            get {
                return ResourceManager.GetString("Helpers_PickerMessage", resourceCulture);
            }
        }
        
        public static string Helpers_ScanCellMessage {
            get {
                return ResourceManager.GetString("Helpers_ScanCellMessage", resourceCulture);
            }
        }
        
        public static string IsEmpty {
            get {
                return ResourceManager.GetString("IsEmpty", resourceCulture);
            }
        }
        
        public static string IsFull {
            get {
                return ResourceManager.GetString("IsFull", resourceCulture);
            }
        }
        
        public static string Models_Customer_CustomerCustomerInUse {
            get {
                return ResourceManager.GetString("Models_Customer_CustomerCustomerInUse", resourceCulture);
            }
        }
        
        public static string Models_Customer_CustomerCustomerIsShared {
            get {
                return ResourceManager.GetString("Models_Customer_CustomerCustomerIsShared", resourceCulture);
            }
        }
        
        public static string Models_Customer_CustomerCustomerNameRequired {
            get {
                return ResourceManager.GetString("Models_Customer_CustomerCustomerNameRequired", resourceCulture);
            }
        }
        
        public static string Models_Customer_CustomerCustomerShared {
            get {
                return ResourceManager.GetString("Models_Customer_CustomerCustomerShared", resourceCulture);
            }
        }
        
        public static string Models_Customer_EquipmentReferenceInUse {
            get {
                return ResourceManager.GetString("Models_Customer_EquipmentReferenceInUse", resourceCulture);
            }
        }
        
        public static string Models_Customer_EquipmentReferenceRequired {
            get {
                return ResourceManager.GetString("Models_Customer_EquipmentReferenceRequired", resourceCulture);
            }
        }
        
        public static string Models_Customer_LocationSiteNameIsUse {
            get {
                return ResourceManager.GetString("Models_Customer_LocationSiteNameIsUse", resourceCulture);
            }
        }
        
        public static string Models_Customer_LocationSiteNameRequired {
            get {
                return ResourceManager.GetString("Models_Customer_LocationSiteNameRequired", resourceCulture);
            }
        }
        
        public static string Models_FGas_JobClientWorkRefRequired {
            get {
                return ResourceManager.GetString("Models_FGas_JobClientWorkRefRequired", resourceCulture);
            }
        }
        
        public static string Models_GasUsage_GasUsageAmountMustBePositive {
            get {
                return ResourceManager.GetString("Models_GasUsage_GasUsageAmountMustBePositive", resourceCulture);
            }
        }
        
        public static string Models_GasUsage_GasUsageCylinderNumberRequired {
            get {
                return ResourceManager.GetString("Models_GasUsage_GasUsageCylinderNumberRequired", resourceCulture);
            }
        }

        public static string Pages_AddAnother {
            get {
                return ResourceManager.GetString("Pages_AddAnother", resourceCulture);
            }
        }
        
        public static string Pages_Customer_AccountCode {
            get {
                return ResourceManager.GetString("Pages_Customer_AccountCode", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_Customer {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_Customer", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerContectCustomer {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerContectCustomer", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerCustomerNameLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerCustomerNameLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerCustomerNamePlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerCustomerNamePlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerListAddCustomerButtonTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerListAddCustomerButtonTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerListAddCustomerPermissionText {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerListAddCustomerPermissionText", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerListAddCustomerPermissionTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerListAddCustomerPermissionTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerListEditCustomerButtonTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerListEditCustomerButtonTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerListTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerListTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Customer_CustomerWarningTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Customer_CustomerWarningTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_AreaLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_AreaLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_AreaPlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_AreaPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_ChargeTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_ChargeTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_ContentEquipmentChargeLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_ContentEquipmentChargeLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_ContentEquipmentNameLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_ContentEquipmentNameLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_ContentEquipmentProductLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_ContentEquipmentProductLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_ContentEquipmentSection {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_ContentEquipmentSection", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_EquipmentNameLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_EquipmentNameLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_EquipmentNamePlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_EquipmentNamePlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_EquipmentTypeTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_EquipmentTypeTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_IsValidWarningTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_IsValidWarningTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_MakeLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_MakeLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_MakePlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_MakePlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_ModelLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_ModelLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_ModelPlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_ModelPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_ProductTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_ProductTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Equipment_SerialNumber {
            get {
                return ResourceManager.GetString("Pages_Customer_Equipment_SerialNumber", resourceCulture);
            }
        }
        
        public static string Pages_Customer_EquipmentListAddButtonText {
            get {
                return ResourceManager.GetString("Pages_Customer_EquipmentListAddButtonText", resourceCulture);
            }
        }
        
        public static string Pages_Customer_EquipmentListAddEditEquipmentTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_EquipmentListAddEditEquipmentTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_EquipmentListAddEquipmentTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_EquipmentListAddEquipmentTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_EquipmentListPermissionText {
            get {
                return ResourceManager.GetString("Pages_Customer_EquipmentListPermissionText", resourceCulture);
            }
        }
        
        public static string Pages_Customer_EquipmentListPermissionTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_EquipmentListPermissionTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_EquipmentListTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_EquipmentListTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_Location_LocationID {
            get {
                return ResourceManager.GetString("Pages_Customer_Location_LocationID", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationContactLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationContactLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationContactPlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationContactPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationContectAddressSection {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationContectAddressSection", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationContectContactSection {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationContectContactSection", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationContectSiteSection {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationContectSiteSection", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationCountyLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationCountyLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationCountyPlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationCountyPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationIsValidWarningTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationIsValidWarningTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationListAddButtonText {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationListAddButtonText", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationListAddEditSiteTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationListAddEditSiteTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationListAddSiteTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationListAddSiteTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationListPermissionText {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationListPermissionText", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationListPermissionTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationListPermissionTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationListSiteTransferText {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationListSiteTransferText", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationListSiteTransferTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationListSiteTransferTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationListTitle {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationListTitle", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationLocationNameLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationLocationNameLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationLocationNamePlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationLocationNamePlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationPostcodeLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationPostcodeLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationPostcodePlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationPostcodePlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationStreet1Label {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationStreet1Label", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationStreet1Placeholder {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationStreet1Placeholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationStreet2Label {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationStreet2Label", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationStreet2Placeholder {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationStreet2Placeholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationTelephoneLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationTelephoneLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationTelephonePlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationTelephonePlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationTownLabel {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationTownLabel", resourceCulture);
            }
        }
        
        public static string Pages_Customer_LocationTownPlaceholder {
            get {
                return ResourceManager.GetString("Pages_Customer_LocationTownPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_EndDate {
            get {
                return ResourceManager.GetString("Pages_EndDate", resourceCulture);
            }
        }
        
        public static string Pages_Equipment_Decommission {
            get {
                return ResourceManager.GetString("Pages_Equipment_Decommission", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJob_GasUsageAssigned {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJob_GasUsageAssigned", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobButtonUpdateText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobButtonUpdateText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobCreateButtonText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobCreateButtonText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobCreateTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobCreateTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobCustomerDetailsSection {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobCustomerDetailsSection", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobCustomerLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobCustomerLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobEditButtonText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobEditButtonText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobEditTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobEditTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobEquipmentAlreadySelected {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobEquipmentAlreadySelected", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobEquipmentLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobEquipmentLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobEquipmentTypeText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobEquipmentTypeText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobIsValidTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobIsValidTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobJobDescLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobJobDescLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobJobDetailsSection {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobJobDetailsSection", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobJobTypeLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobJobTypeLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobMakeText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobMakeText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobModelText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobModelText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobNoCustomerOrSiteText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobNoCustomerOrSiteText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobPermissionText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobPermissionText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobPermissionTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobPermissionTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobPromptText {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobPromptText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobPromptTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobPromptTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobSiteLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobSiteLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobWorkRefLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobWorkRefLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_CreateJobWorkRefPlaceholder {
            get {
                return ResourceManager.GetString("Pages_FGas_CreateJobWorkRefPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageAmountLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageAmountLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageAmountPlaceholder {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageAmountPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageCantEditJobComplete {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageCantEditJobComplete", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageCylinderNumberLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageCylinderNumberLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageCylinderNumberPlaceholder {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageCylinderNumberPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageGasUsageSection {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageGasUsageSection", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageInOutLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageInOutLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageInvalidAmountWarningText {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageInvalidAmountWarningText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageInvalidAmountWarningTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageInvalidAmountWarningTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageIsValidWarningTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageIsValidWarningTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageJobComplete {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageJobComplete", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageProductLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageProductLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageWasteConsignmentLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageWasteConsignmentLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageWasteConsignmentPlaceholderIn {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageWasteConsignmentPlaceholderIn", resourceCulture);
            }
        }
        
        public static string Pages_FGas_GasUsageWasteConsignmentPlaceholderOut {
            get {
                return ResourceManager.GetString("Pages_FGas_GasUsageWasteConsignmentPlaceholderOut", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobAddCylinderText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobAddCylinderText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobCantEditJobComplete {
            get {
                return ResourceManager.GetString("Pages_FGas_JobCantEditJobComplete", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobCommentsLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_JobCommentsLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobCommentsPlaceholder {
            get {
                return ResourceManager.GetString("Pages_FGas_JobCommentsPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobCompletedText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobCompletedText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobCustomerText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobCustomerText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobEquipmentText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobEquipmentText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobIsValidWarning {
            get {
                return ResourceManager.GetString("Pages_FGas_JobIsValidWarning", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobJobComplete {
            get {
                return ResourceManager.GetString("Pages_FGas_JobJobComplete", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobJobDescriptionLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_JobJobDescriptionLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobJobDescriptionPlaceholder {
            get {
                return ResourceManager.GetString("Pages_FGas_JobJobDescriptionPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobJobDetailsSection {
            get {
                return ResourceManager.GetString("Pages_FGas_JobJobDetailsSection", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobJobTypeText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobJobTypeText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListAddEditTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListAddEditTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListAddTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListAddTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListPermissionText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListPermissionText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListPermissionTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListPermissionTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListScanMultipleResultsText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListScanMultipleResultsText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListScanMultipleResultsTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListScanMultipleResultsTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListScanNotFoundText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListScanNotFoundText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListScanNotFoundTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListScanNotFoundTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListStatusActive {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListStatusActive", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListStatusComplete {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListStatusComplete", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobListTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_JobListTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobSaveButtonText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobSaveButtonText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobSiteText {
            get {
                return ResourceManager.GetString("Pages_FGas_JobSiteText", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobTitle {
            get {
                return ResourceManager.GetString("Pages_FGas_JobTitle", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobWorkNoLabel {
            get {
                return ResourceManager.GetString("Pages_FGas_JobWorkNoLabel", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobWorkNoPlaceholder {
            get {
                return ResourceManager.GetString("Pages_FGas_JobWorkNoPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_FGas_JobWorkPerformedSection {
            get {
                return ResourceManager.GetString("Pages_FGas_JobWorkPerformedSection", resourceCulture);
            }
        }
        
        public static string Pages_FGas_LeakDetected {
            get {
                return ResourceManager.GetString("Pages_FGas_LeakDetected", resourceCulture);
            }
        }
        
        public static string Pages_FGas_LeakDetected_SetNegative {
            get {
                return ResourceManager.GetString("Pages_FGas_LeakDetected_SetNegative", resourceCulture);
            }
        }
        
        public static string Pages_FGas_LeakDetected_SetPositive {
            get {
                return ResourceManager.GetString("Pages_FGas_LeakDetected_SetPositive", resourceCulture);
            }
        }
        
        public static string Pages_FGas_Purity {
            get {
                return ResourceManager.GetString("Pages_FGas_Purity", resourceCulture);
            }
        }

        public static string Pages_Job_StockMovement {
            get {
                return ResourceManager.GetString("Pages_Job_StockMovement", resourceCulture);
            }
        }
        
        public static string Pages_JobSummary {
            get {
                return ResourceManager.GetString("Pages_JobSummary", resourceCulture);
            }
        }
        
        public static string Pages_Landing_LandingTitle {
            get {
                return ResourceManager.GetString("Pages_Landing_LandingTitle", resourceCulture);
            }
        }
        
        public static string Pages_Location_CountryLabel {
            get {
                return ResourceManager.GetString("Pages_Location_CountryLabel", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_LogonButtonText {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_LogonButtonText", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_LogonTitle {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_LogonTitle", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_PasswordLabelText {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_PasswordLabelText", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_PasswordPlaceholder {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_PasswordPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_PingMessageFailText {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_PingMessageFailText", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_PingMessageLoggedOnWithSavedCredentials {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_PingMessageLoggedOnWithSavedCredentials", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_PingMessageTitle {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_PingMessageTitle", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_RegisterManageAccount {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_RegisterManageAccount", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_RegisterManageAccountText {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_RegisterManageAccountText", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_SavePasswordSwitchCell {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_SavePasswordSwitchCell", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_StatusSyncAppArtifacts {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_StatusSyncAppArtifacts", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_StatusSyncCustomerData {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_StatusSyncCustomerData", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_TableSectionRequiresConnectivity {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_TableSectionRequiresConnectivity", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_TCMessageText {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_TCMessageText", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_TCMessageTitle {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_TCMessageTitle", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_UsernameLabel {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_UsernameLabel", resourceCulture);
            }
        }
        
        public static string Pages_Logon_Logon_UsernamePlaceholder {
            get {
                return ResourceManager.GetString("Pages_Logon_Logon_UsernamePlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Map_MapTitle {
            get {
                return ResourceManager.GetString("Pages_Map_MapTitle", resourceCulture);
            }
        }
        
        public static string Pages_ProductInfo_ProductInfoAmountPlaceholder {
            get {
                return ResourceManager.GetString("Pages_ProductInfo_ProductInfoAmountPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_ProductInfo_ProductInfoProductDetailsSection {
            get {
                return ResourceManager.GetString("Pages_ProductInfo_ProductInfoProductDetailsSection", resourceCulture);
            }
        }
        
        public static string Pages_ProductInfo_ProductInfoProductLabel {
            get {
                return ResourceManager.GetString("Pages_ProductInfo_ProductInfoProductLabel", resourceCulture);
            }
        }
        
        public static string Pages_ProductInfo_ProductInfoTitle {
            get {
                return ResourceManager.GetString("Pages_ProductInfo_ProductInfoTitle", resourceCulture);
            }
        }
        
        public static string Pages_ProductInfo_ProductInfoWeightLabel {
            get {
                return ResourceManager.GetString("Pages_ProductInfo_ProductInfoWeightLabel", resourceCulture);
            }
        }
        
        public static string Pages_RFP_RFPDetails {
            get {
                return ResourceManager.GetString("Pages_RFP_RFPDetails", resourceCulture);
            }
        }
        
        public static string Pages_RFP_StockTitle {
            get {
                return ResourceManager.GetString("Pages_RFP_StockTitle", resourceCulture);
            }
        }
        
        public static string Pages_RFPStock_Segment_HistorySnapshotLabel {
            get {
                return ResourceManager.GetString("Pages_RFPStock_Segment_HistorySnapshotLabel", resourceCulture);
            }
        }
        
        public static string Pages_RFPStock_Segment_SnapshotLabel {
            get {
                return ResourceManager.GetString("Pages_RFPStock_Segment_SnapshotLabel", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsDescriptionText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsDescriptionText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsFrequencyLabel {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsFrequencyLabel", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsFrequencyText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsFrequencyText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsLoadLabel {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsLoadLabel", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsLoadTimeoutText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsLoadTimeoutText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsPingLabel {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsPingLabel", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsPingTimeoutText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsPingTimeoutText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsPleaseRestartAlertText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsPleaseRestartAlertText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsPleaseRestartAlertTitle {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsPleaseRestartAlertTitle", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsPrivacyPolicyTitle {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsPrivacyPolicyTitle", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsResetAlertText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsResetAlertText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsResetAlertTitle {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsResetAlertTitle", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsResetButtonText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsResetButtonText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsRestartApplication {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsRestartApplication", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsSaveButtonText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsSaveButtonText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsSaveLabel {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsSaveLabel", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsSaveTimeoutText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsSaveTimeoutText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsTitle {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsTitle", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsUpdatedPromptText {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsUpdatedPromptText", resourceCulture);
            }
        }
        
        public static string Pages_Settings_SettingsUpdatedPromptTitle {
            get {
                return ResourceManager.GetString("Pages_Settings_SettingsUpdatedPromptTitle", resourceCulture);
            }
        }
        
        public static string Pages_SomethingIsInUse {
            get {
                return ResourceManager.GetString("Pages_SomethingIsInUse", resourceCulture);
            }
        }
        
        public static string Pages_SomethingIsInvalid {
            get {
                return ResourceManager.GetString("Pages_SomethingIsInvalid", resourceCulture);
            }
        }
        
        public static string Pages_StartDate {
            get {
                return ResourceManager.GetString("Pages_StartDate", resourceCulture);
            }
        }
        
        public static string Pages_Stock_CFM_Vessel_RFP_Warning_Msg {
            get {
                return ResourceManager.GetString("Pages_Stock_CFM_Vessel_RFP_Warning_Msg", resourceCulture);
            }
        }
        
        public static string Pages_Stock_CFM_Vessel_RFP_Warning_Title {
            get {
                return ResourceManager.GetString("Pages_Stock_CFM_Vessel_RFP_Warning_Title", resourceCulture);
            }
        }
        
        public static string Pages_Stock_CFMSiteTransfer_EditLocationPermissionTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_CFMSiteTransfer_EditLocationPermissionTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_CFMSiteTransfer_SiteTransferWarningText {
            get {
                return ResourceManager.GetString("Pages_Stock_CFMSiteTransfer_SiteTransferWarningText", resourceCulture);
            }
        }
        
        public static string Pages_Stock_CFMSiteTransfer_SiteTransferWarningTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_CFMSiteTransfer_SiteTransferWarningTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_CFMSiteTransferTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_CFMSiteTransferTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_CFMTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_CFMTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_DisposableCylinder {
            get {
                return ResourceManager.GetString("Pages_Stock_DisposableCylinder", resourceCulture);
            }
        }
        
        public static string Pages_Stock_DisposableQuantity {
            get {
                return ResourceManager.GetString("Pages_Stock_DisposableQuantity", resourceCulture);
            }
        }
        
        public static string Pages_Stock_ProductListTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_ProductListTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_ProductRequired {
            get {
                return ResourceManager.GetString("Pages_Stock_ProductRequired", resourceCulture);
            }
        }
        
        public static string Pages_Stock_ReturnCylinderExistsWarningMessage {
            get {
                return ResourceManager.GetString("Pages_Stock_ReturnCylinderExistsWarningMessage", resourceCulture);
            }
        }
        
        public static string Pages_Stock_Snaphot_Warning {
            get {
                return ResourceManager.GetString("Pages_Stock_Snaphot_Warning", resourceCulture);
            }
        }
        
        public static string Pages_Stock_Snapshot_NoProductMsg {
            get {
                return ResourceManager.GetString("Pages_Stock_Snapshot_NoProductMsg", resourceCulture);
            }
        }
        
        public static string Pages_Stock_Snapshot_NotInStockMsg {
            get {
                return ResourceManager.GetString("Pages_Stock_Snapshot_NotInStockMsg", resourceCulture);
            }
        }
        
        public static string Pages_Stock_Snapshot_ReadyForPickup {
            get {
                return ResourceManager.GetString("Pages_Stock_Snapshot_ReadyForPickup", resourceCulture);
            }
        }
        
        public static string Pages_Stock_Snapshot_ZeroWeightMsg {
            get {
                return ResourceManager.GetString("Pages_Stock_Snapshot_ZeroWeightMsg", resourceCulture);
            }
        }
        
        public static string Pages_Stock_SnapshotList_RemoveMsg {
            get {
                return ResourceManager.GetString("Pages_Stock_SnapshotList_RemoveMsg", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockAddButtonText {
            get {
                return ResourceManager.GetString("Pages_Stock_StockAddButtonText", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockCylinderExistsWarningEntry {
            get {
                return ResourceManager.GetString("Pages_Stock_StockCylinderExistsWarningEntry", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockCylinderExistsWarningMessage {
            get {
                return ResourceManager.GetString("Pages_Stock_StockCylinderExistsWarningMessage", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockCylinderExistsWarningTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_StockCylinderExistsWarningTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockCylinderNuberLabel {
            get {
                return ResourceManager.GetString("Pages_Stock_StockCylinderNuberLabel", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockCylinderNuberPlaceholder {
            get {
                return ResourceManager.GetString("Pages_Stock_StockCylinderNuberPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockCylinderTypeLabel {
            get {
                return ResourceManager.GetString("Pages_Stock_StockCylinderTypeLabel", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockDirectionLabel {
            get {
                return ResourceManager.GetString("Pages_Stock_StockDirectionLabel", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockProductLabel {
            get {
                return ResourceManager.GetString("Pages_Stock_StockProductLabel", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockReferenceLabel {
            get {
                return ResourceManager.GetString("Pages_Stock_StockReferenceLabel", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockReferencePlaceholder {
            get {
                return ResourceManager.GetString("Pages_Stock_StockReferencePlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockRemoveCylinderText {
            get {
                return ResourceManager.GetString("Pages_Stock_StockRemoveCylinderText", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockRemoveCylinderTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_StockRemoveCylinderTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockSupplierLabel {
            get {
                return ResourceManager.GetString("Pages_Stock_StockSupplierLabel", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_StockTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockTransmitButtonText {
            get {
                return ResourceManager.GetString("Pages_Stock_StockTransmitButtonText", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockTransmitPromptText {
            get {
                return ResourceManager.GetString("Pages_Stock_StockTransmitPromptText", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockTransmitPromptTitle {
            get {
                return ResourceManager.GetString("Pages_Stock_StockTransmitPromptTitle", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockUsedOrUnused {
            get {
                return ResourceManager.GetString("Pages_Stock_StockUsedOrUnused", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockWeightLabel {
            get {
                return ResourceManager.GetString("Pages_Stock_StockWeightLabel", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockWeightPlaceholder {
            get {
                return ResourceManager.GetString("Pages_Stock_StockWeightPlaceholder", resourceCulture);
            }
        }
        
        public static string Pages_Stock_StockWholesalerLabel {
            get {
                return ResourceManager.GetString("Pages_Stock_StockWholesalerLabel", resourceCulture);
            }
        }
        
        public static string Pages_Summary {
            get {
                return ResourceManager.GetString("Pages_Summary", resourceCulture);
            }
        }
        
        public static string Pages_Web_Web_CloseButtonText {
            get {
                return ResourceManager.GetString("Pages_Web_Web_CloseButtonText", resourceCulture);
            }
        }
        
        public static string Pages_Web_Web_TitleHelp {
            get {
                return ResourceManager.GetString("Pages_Web_Web_TitleHelp", resourceCulture);
            }
        }
        
        public static string Pages_Web_Web_TitleRegisterManageAccount {
            get {
                return ResourceManager.GetString("Pages_Web_Web_TitleRegisterManageAccount", resourceCulture);
            }
        }
        
        public static string Payload {
            get {
                return ResourceManager.GetString("Payload", resourceCulture);
            }
        }
        
        public static string Rental_NoData {
            get {
                return ResourceManager.GetString("Rental_NoData", resourceCulture);
            }
        }
        
        public static string RfpStock {
            get {
                return ResourceManager.GetString("RfpStock", resourceCulture);
            }
        }
        
        public static string SyncEngine_SyncItems_IN {
            get {
                return ResourceManager.GetString("SyncEngine_SyncItems_IN", resourceCulture);
            }
        }
        
        public static string SyncEngine_SyncItems_OUT {
            get {
                return ResourceManager.GetString("SyncEngine_SyncItems_OUT", resourceCulture);
            }
        }
        
        public static string TextCell_DefaultHeight {
            get {
                return ResourceManager.GetString("TextCell_DefaultHeight", resourceCulture);
            }
        }
        
        public static string ThemeChoiceAvailable {
            get {
                return ResourceManager.GetString("ThemeChoiceAvailable", resourceCulture);
            }
        }
        
        public static string Unit_Kilo {
            get {
                return ResourceManager.GetString("Unit_Kilo", resourceCulture);
            }
        }
        
        public static string Unit_Pound {
            get {
                return ResourceManager.GetString("Unit_Pound", resourceCulture);
            }
        }
        
        public static string UserControls_ConnectionStatus_ToggelAutoSyncButtonText {
            get {
                return ResourceManager.GetString("UserControls_ConnectionStatus_ToggelAutoSyncButtonText", resourceCulture);
            }
        }
        
        public static string UserControls_ConnectionStatus_ToggelAutoSyncButtonTextOff {
            get {
                return ResourceManager.GetString("UserControls_ConnectionStatus_ToggelAutoSyncButtonTextOff", resourceCulture);
            }
        }
        
        public static string UserControls_ConnectionStatus_ToggelAutoSyncButtonTextOn {
            get {
                return ResourceManager.GetString("UserControls_ConnectionStatus_ToggelAutoSyncButtonTextOn", resourceCulture);
            }
        }
        
        public static string UserControls_ConnectionStatus_ToggelAutoSyncButtonTitle {
            get {
                return ResourceManager.GetString("UserControls_ConnectionStatus_ToggelAutoSyncButtonTitle", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_Requirements {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_Requirements", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_RequirementsCO2Equivalent {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_RequirementsCO2Equivalent", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_RequirementsEvery12Months {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_RequirementsEvery12Months", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_RequirementsEvery24Months {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_RequirementsEvery24Months", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_RequirementsEvery3Months {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_RequirementsEvery3Months", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_RequirementsEvery6Months {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_RequirementsEvery6Months", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_RequirementsNA {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_RequirementsNA", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_RequirementsWithLeakDetection {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_RequirementsWithLeakDetection", resourceCulture);
            }
        }
        
        public static string UserControls_GWPCalculator_RequirementsWithoutLeakDetection {
            get {
                return ResourceManager.GetString("UserControls_GWPCalculator_RequirementsWithoutLeakDetection", resourceCulture);
            }
        }

        public static string UserControls_Picker_Select {
            get {
                return ResourceManager.GetString("UserControls_Picker_Select", resourceCulture);
            }
        }
        
        public static string Voucher {
            get {
                return ResourceManager.GetString("Voucher", resourceCulture);
            }
        }
        
        public static string Voucher_WaitingPayment {
            get {
                return ResourceManager.GetString("Voucher_WaitingPayment", resourceCulture);
            }
        }
        
        public static string WeightDifferenceWarning {
            get {
                return ResourceManager.GetString("WeightDifferenceWarning", resourceCulture);
            }
        }
    }
}
