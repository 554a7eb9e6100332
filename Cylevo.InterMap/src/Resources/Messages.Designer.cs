namespace Cylevo.InterMap.Resources {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cylevo.InterMap.Resources.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CreateAllLayersCommand_Canceling {
            get {
                return ResourceManager.GetString("CreateAllLayersCommand_Canceling", resourceCulture);
            }
        }
        
        internal static string CreateAllLayersCommand_Creating {
            get {
                return ResourceManager.GetString("CreateAllLayersCommand_Creating", resourceCulture);
            }
        }
        
        internal static string CreateAllLayersCommand_Done {
            get {
                return ResourceManager.GetString("CreateAllLayersCommand_Done", resourceCulture);
            }
        }
        
        internal static string CreateAllLayersCommand_Prepare {
            get {
                return ResourceManager.GetString("CreateAllLayersCommand_Prepare", resourceCulture);
            }
        }
        
        internal static string DataProviderManager_DataProviderNotFound {
            get {
                return ResourceManager.GetString("DataProviderManager_DataProviderNotFound", resourceCulture);
            }
        }
        
        internal static string DeleteInterMapObjectsCommand_CancelProgress {
            get {
                return ResourceManager.GetString("DeleteInterMapObjectsCommand_CancelProgress", resourceCulture);
            }
        }
        
        internal static string DeleteInterMapObjectsCommand_Progress {
            get {
                return ResourceManager.GetString("DeleteInterMapObjectsCommand_Progress", resourceCulture);
            }
        }
        
        internal static string DeleteLayersCommand_CancelProgress {
            get {
                return ResourceManager.GetString("DeleteLayersCommand_CancelProgress", resourceCulture);
            }
        }
        
        internal static string DeleteLayersCommand_Prepare {
            get {
                return ResourceManager.GetString("DeleteLayersCommand_Prepare", resourceCulture);
            }
        }
        
        internal static string DeleteLayersCommand_Progress {
            get {
                return ResourceManager.GetString("DeleteLayersCommand_Progress", resourceCulture);
            }
        }
        
        internal static string DeleteObjectClassesCommand_CancelProgress {
            get {
                return ResourceManager.GetString("DeleteObjectClassesCommand_CancelProgress", resourceCulture);
            }
        }
        
        internal static string DeleteObjectClassesCommand_Prepare {
            get {
                return ResourceManager.GetString("DeleteObjectClassesCommand_Prepare", resourceCulture);
            }
        }
        
        internal static string DeleteObjectClassesCommand_Progress {
            get {
                return ResourceManager.GetString("DeleteObjectClassesCommand_Progress", resourceCulture);
            }
        }
        
        internal static string DeleteScales_ScaleUsing {
            get {
                return ResourceManager.GetString("DeleteScales_ScaleUsing", resourceCulture);
            }
        }
        
        internal static string DeleteScalesCommand_CancelProgress {
            get {
                return ResourceManager.GetString("DeleteScalesCommand_CancelProgress", resourceCulture);
            }
        }
        
        internal static string DeleteScalesCommand_Progress {
            get {
                return ResourceManager.GetString("DeleteScalesCommand_Progress", resourceCulture);
            }
        }
        
        internal static string DeleteStoragesCommand_CancelProgress {
            get {
                return ResourceManager.GetString("DeleteStoragesCommand_CancelProgress", resourceCulture);
            }
        }
        
        internal static string DeleteStoragesCommand_Prepare {
            get {
                return ResourceManager.GetString("DeleteStoragesCommand_Prepare", resourceCulture);
            }
        }
        
        internal static string DeleteStoragesCommand_Progress {
            get {
                return ResourceManager.GetString("DeleteStoragesCommand_Progress", resourceCulture);
            }
        }
        
        internal static string DeleteSymbolsCommand_CancelProgress {
            get {
                return ResourceManager.GetString("DeleteSymbolsCommand_CancelProgress", resourceCulture);
            }
        }
        
        internal static string DeleteSymbolsCommand_Prepare {
            get {
                return ResourceManager.GetString("DeleteSymbolsCommand_Prepare", resourceCulture);
            }
        }
        
        internal static string DeleteSymbolsCommand_Progress {
            get {
                return ResourceManager.GetString("DeleteSymbolsCommand_Progress", resourceCulture);
            }
        }
        
        internal static string DeleteUnusedSymbolsCommand_SymbolsNotFound {
            get {
                return ResourceManager.GetString("DeleteUnusedSymbolsCommand_SymbolsNotFound", resourceCulture);
            }
        }
        
        internal static string DeleteUnusedSymbolsCommand_SymbolsRemoved {
            get {
                return ResourceManager.GetString("DeleteUnusedSymbolsCommand_SymbolsRemoved", resourceCulture);
            }
        }
        
        internal static string GroupingDataProviderDialog_CheckError {
            get {
                return ResourceManager.GetString("GroupingDataProviderDialog_CheckError", resourceCulture);
            }
        }
        
        internal static string GroupingDataProviderDialog_CheckSuccesful {
            get {
                return ResourceManager.GetString("GroupingDataProviderDialog_CheckSuccesful", resourceCulture);
            }
        }
        
        internal static string GroupingDataProviderDialog_DeleteConfirm {
            get {
                return ResourceManager.GetString("GroupingDataProviderDialog_DeleteConfirm", resourceCulture);
            }
        }
        
        internal static string LayerClassifyCommand_Canceling {
            get {
                return ResourceManager.GetString("LayerClassifyCommand_Canceling", resourceCulture);
            }
        }
        
        internal static string LayerClassifyCommand_ColumnNotFound {
            get {
                return ResourceManager.GetString("LayerClassifyCommand_ColumnNotFound", resourceCulture);
            }
        }
        
        internal static string LayerClassifyCommand_Done {
            get {
                return ResourceManager.GetString("LayerClassifyCommand_Done", resourceCulture);
            }
        }
        
        internal static string LayerClassifyCommand_Progress {
            get {
                return ResourceManager.GetString("LayerClassifyCommand_Progress", resourceCulture);
            }
        }
        
        internal static string LoadLayerDataCommand_AddingData {
            get {
                return ResourceManager.GetString("LoadLayerDataCommand_AddingData", resourceCulture);
            }
        }
        
        internal static string ObjectClassesDelete_LinksDetected {
            get {
                return ResourceManager.GetString("ObjectClassesDelete_LinksDetected", resourceCulture);
            }
        }
        
        internal static string ProjectCloseCommand_Confirm {
            get {
                return ResourceManager.GetString("ProjectCloseCommand_Confirm", resourceCulture);
            }
        }
        
        internal static string ProjectOpenCommand_Progress {
            get {
                return ResourceManager.GetString("ProjectOpenCommand_Progress", resourceCulture);
            }
        }
        
        internal static string ProjectSaveCommand_Progress {
            get {
                return ResourceManager.GetString("ProjectSaveCommand_Progress", resourceCulture);
            }
        }
        
        internal static string Str_AccessDialog_ApplyToChildrenConfirm {
            get {
                return ResourceManager.GetString("Str_AccessDialog_ApplyToChildrenConfirm", resourceCulture);
            }
        }
        
        internal static string Str_AccessDialog_FromParentDone {
            get {
                return ResourceManager.GetString("Str_AccessDialog_FromParentDone", resourceCulture);
            }
        }
        
        internal static string STR_AccessDialog_SecurityNotUsed {
            get {
                return ResourceManager.GetString("STR_AccessDialog_SecurityNotUsed", resourceCulture);
            }
        }
        
        internal static string Str_Account_Locked {
            get {
                return ResourceManager.GetString("Str_Account_Locked", resourceCulture);
            }
        }
        
        internal static string Str_Account_LockError {
            get {
                return ResourceManager.GetString("Str_Account_LockError", resourceCulture);
            }
        }
        
        internal static string Str_Accounts_AccountUsed {
            get {
                return ResourceManager.GetString("Str_Accounts_AccountUsed", resourceCulture);
            }
        }
        
        internal static string Str_BaseSQLDataAdapter_ConnectionNull {
            get {
                return ResourceManager.GetString("Str_BaseSQLDataAdapter_ConnectionNull", resourceCulture);
            }
        }
        
        internal static string Str_CollectionBase_NameExists {
            get {
                return ResourceManager.GetString("Str_CollectionBase_NameExists", resourceCulture);
            }
        }
        
        internal static string Str_CollectionBase_WrongType {
            get {
                return ResourceManager.GetString("Str_CollectionBase_WrongType", resourceCulture);
            }
        }
        
        internal static string Str_CommandManager_PropertyCanNotWritable {
            get {
                return ResourceManager.GetString("Str_CommandManager_PropertyCanNotWritable", resourceCulture);
            }
        }
        
        internal static string Str_CommandManager_PropertyNotFound {
            get {
                return ResourceManager.GetString("Str_CommandManager_PropertyNotFound", resourceCulture);
            }
        }
        
        internal static string Str_DataProviderManager_ProviderNotFound {
            get {
                return ResourceManager.GetString("Str_DataProviderManager_ProviderNotFound", resourceCulture);
            }
        }
        
        internal static string Str_EnumManager_ParseError {
            get {
                return ResourceManager.GetString("Str_EnumManager_ParseError", resourceCulture);
            }
        }
        
        internal static string Str_EnumManager_ToStringError {
            get {
                return ResourceManager.GetString("Str_EnumManager_ToStringError", resourceCulture);
            }
        }
        
        internal static string Str_EnumManager_WrongType {
            get {
                return ResourceManager.GetString("Str_EnumManager_WrongType", resourceCulture);
            }
        }
        
        internal static string Str_InterMapObject_EmptyId {
            get {
                return ResourceManager.GetString("Str_InterMapObject_EmptyId", resourceCulture);
            }
        }
        
        internal static string Str_InterMapObject_EmptyName {
            get {
                return ResourceManager.GetString("Str_InterMapObject_EmptyName", resourceCulture);
            }
        }
        
        internal static string Str_InterMapObject_NameExists {
            get {
                return ResourceManager.GetString("Str_InterMapObject_NameExists", resourceCulture);
            }
        }
        
        internal static string Str_Layer_FieldTypeNotSupported {
            get {
                return ResourceManager.GetString("Str_Layer_FieldTypeNotSupported", resourceCulture);
            }
        }
        
        internal static string Str_Layer_StorageNull {
            get {
                return ResourceManager.GetString("Str_Layer_StorageNull", resourceCulture);
            }
        }
        
        internal static string Str_MapBuilder_Action_DataLoad {
            get {
                return ResourceManager.GetString("Str_MapBuilder_Action_DataLoad", resourceCulture);
            }
        }
        
        internal static string Str_MapBuilder_Action_Drawing {
            get {
                return ResourceManager.GetString("Str_MapBuilder_Action_Drawing", resourceCulture);
            }
        }
        
        internal static string Str_NameDialog_WrongSymbol {
            get {
                return ResourceManager.GetString("Str_NameDialog_WrongSymbol", resourceCulture);
            }
        }
        
        internal static string STR_None {
            get {
                return ResourceManager.GetString("STR_None", resourceCulture);
            }
        }
        
        internal static string Str_ProjectManager_AccountLocked {
            get {
                return ResourceManager.GetString("Str_ProjectManager_AccountLocked", resourceCulture);
            }
        }
        
        internal static string Str_ProjectManager_AccountNameWrong {
            get {
                return ResourceManager.GetString("Str_ProjectManager_AccountNameWrong", resourceCulture);
            }
        }
        
        internal static string Str_ProjectManager_LoginHeader {
            get {
                return ResourceManager.GetString("Str_ProjectManager_LoginHeader", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectProvider_CantConnect {
            get {
                return ResourceManager.GetString("Str_RemoteProjectProvider_CantConnect", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectProvider_CantConnectAndCertificate {
            get {
                return ResourceManager.GetString("Str_RemoteProjectProvider_CantConnectAndCertificate", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectProvider_LicenseCantIdentifyUser {
            get {
                return ResourceManager.GetString("Str_RemoteProjectProvider_LicenseCantIdentifyUser", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectProvider_LicenseMaxClientsExceeded {
            get {
                return ResourceManager.GetString("Str_RemoteProjectProvider_LicenseMaxClientsExceeded", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectProvider_LicenseNumberOfClientsIsTooBig {
            get {
                return ResourceManager.GetString("Str_RemoteProjectProvider_LicenseNumberOfClientsIsTooBig", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectProvider_LicenseNumberOfClientsNotSet {
            get {
                return ResourceManager.GetString("Str_RemoteProjectProvider_LicenseNumberOfClientsNotSet", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectProvider_UserIsNotAuthenticated {
            get {
                return ResourceManager.GetString("Str_RemoteProjectProvider_UserIsNotAuthenticated", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectUserControl_AreYouSureWantToDelete {
            get {
                return ResourceManager.GetString("Str_RemoteProjectUserControl_AreYouSureWantToDelete", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectUserControl_CantReadCertificate {
            get {
                return ResourceManager.GetString("Str_RemoteProjectUserControl_CantReadCertificate", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectUserControl_ChooseTableAndEnterProjectNameAtFirst {
            get {
                return ResourceManager.GetString("Str_RemoteProjectUserControl_ChooseTableAndEnterProjectNameAtFirst", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectUserControl_InvalidURI {
            get {
                return ResourceManager.GetString("Str_RemoteProjectUserControl_InvalidURI", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectUserControl_ProjecNotExiststForSave {
            get {
                return ResourceManager.GetString("Str_RemoteProjectUserControl_ProjecNotExiststForSave", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectUserControl_ProjectNotExists {
            get {
                return ResourceManager.GetString("Str_RemoteProjectUserControl_ProjectNotExists", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectUserControl_ProjectNotExistsAndLoadProjectList {
            get {
                return ResourceManager.GetString("Str_RemoteProjectUserControl_ProjectNotExistsAndLoadProjectList", resourceCulture);
            }
        }
        
        internal static string Str_RemoteProjectUserControl_WrongWebService {
            get {
                return ResourceManager.GetString("Str_RemoteProjectUserControl_WrongWebService", resourceCulture);
            }
        }
        
        internal static string Str_Roles_GroupUsed {
            get {
                return ResourceManager.GetString("Str_Roles_GroupUsed", resourceCulture);
            }
        }
        
        internal static string Str_SQLInitStringDialog_WrongInitString {
            get {
                return ResourceManager.GetString("Str_SQLInitStringDialog_WrongInitString", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProvider_PermissionsError {
            get {
                return ResourceManager.GetString("Str_SqlProjectProvider_PermissionsError", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProvider_SqlServerError {
            get {
                return ResourceManager.GetString("Str_SqlProjectProvider_SqlServerError", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProvider_SuchProjectNameAlreadyExists {
            get {
                return ResourceManager.GetString("Str_SqlProjectProvider_SuchProjectNameAlreadyExists", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProvider_WantedProjectNotExists {
            get {
                return ResourceManager.GetString("Str_SqlProjectProvider_WantedProjectNotExists", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_AreYouSureWantToDelete {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_AreYouSureWantToDelete", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_CantDeleteProject {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_CantDeleteProject", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_CantLoadProject {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_CantLoadProject", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_CantLoadProjectList {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_CantLoadProjectList", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_CantLoadTableList {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_CantLoadTableList", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_CantSaveProject {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_CantSaveProject", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_ChooseTableAndEnterProjectNameAtFirst {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_ChooseTableAndEnterProjectNameAtFirst", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_ChooseTableAndProjectAtFirst {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_ChooseTableAndProjectAtFirst", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_ProjectAlreadyExists {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_ProjectAlreadyExists", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectProviderDialog_ProjectDeleted {
            get {
                return ResourceManager.GetString("Str_SqlProjectProviderDialog_ProjectDeleted", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_AreYouSureWantToDelete {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_AreYouSureWantToDelete", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_CantDeleteProject {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_CantDeleteProject", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_CantLoadProjectList {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_CantLoadProjectList", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_CantLoadTableList {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_CantLoadTableList", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_ChooseTableAndEnterProjectNameAtFirst {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_ChooseTableAndEnterProjectNameAtFirst", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_ProjectAlreadyDeleted {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_ProjectAlreadyDeleted", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_ProjectAlreadyExists {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_ProjectAlreadyExists", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_ProjectNotExists {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_ProjectNotExists", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_ProjectNotExistsAndLoadProjectList {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_ProjectNotExistsAndLoadProjectList", resourceCulture);
            }
        }
        
        internal static string Str_SqlProjectUserControl_TooLongProjectName {
            get {
                return ResourceManager.GetString("Str_SqlProjectUserControl_TooLongProjectName", resourceCulture);
            }
        }
        
        internal static string Str_SymbolDialog_DeleteRenderersConfirm {
            get {
                return ResourceManager.GetString("Str_SymbolDialog_DeleteRenderersConfirm", resourceCulture);
            }
        }
        
        internal static string Str_SymbolsDialog_CanNotRemove {
            get {
                return ResourceManager.GetString("Str_SymbolsDialog_CanNotRemove", resourceCulture);
            }
        }
        
        internal static string Str_SymbolsDialog_Deleted {
            get {
                return ResourceManager.GetString("Str_SymbolsDialog_Deleted", resourceCulture);
            }
        }
        
        internal static string Str_SymbolsDialog_DeleteReferenceWarning {
            get {
                return ResourceManager.GetString("Str_SymbolsDialog_DeleteReferenceWarning", resourceCulture);
            }
        }
        
        internal static string Str_SymbolsDialog_RemoveUnusedConfirm {
            get {
                return ResourceManager.GetString("Str_SymbolsDialog_RemoveUnusedConfirm", resourceCulture);
            }
        }
        
        internal static string Str_SymbolsForm_DeleteFolderConfirm {
            get {
                return ResourceManager.GetString("Str_SymbolsForm_DeleteFolderConfirm", resourceCulture);
            }
        }
        
        internal static string Str_SymbolsForm_DeleteSymbolsConfirm {
            get {
                return ResourceManager.GetString("Str_SymbolsForm_DeleteSymbolsConfirm", resourceCulture);
            }
        }
        
        internal static string Str_SymbolsForm_NewFolderName {
            get {
                return ResourceManager.GetString("Str_SymbolsForm_NewFolderName", resourceCulture);
            }
        }
        
        internal static string Str_SymbolsForm_NotAllowedMoveFolder {
            get {
                return ResourceManager.GetString("Str_SymbolsForm_NotAllowedMoveFolder", resourceCulture);
            }
        }
        
        internal static string Str_SymbolTypeAssembliesDialog_AssemblyUsed {
            get {
                return ResourceManager.GetString("Str_SymbolTypeAssembliesDialog_AssemblyUsed", resourceCulture);
            }
        }
        
        internal static string Str_SymbolTypeAssembliesDialog_DeleteConfirm {
            get {
                return ResourceManager.GetString("Str_SymbolTypeAssembliesDialog_DeleteConfirm", resourceCulture);
            }
        }
        
        internal static string Str_SymbolTypeManager_AssemblyNotFound {
            get {
                return ResourceManager.GetString("Str_SymbolTypeManager_AssemblyNotFound", resourceCulture);
            }
        }
        
        internal static string Str_ThematicObjects_ObjectClassNull {
            get {
                return ResourceManager.GetString("Str_ThematicObjects_ObjectClassNull", resourceCulture);
            }
        }
        
        internal static string Str_UIManager_AccessExceptionMessage {
            get {
                return ResourceManager.GetString("Str_UIManager_AccessExceptionMessage", resourceCulture);
            }
        }
        
        internal static string Str_UIManager_ErrorMessageHeader {
            get {
                return ResourceManager.GetString("Str_UIManager_ErrorMessageHeader", resourceCulture);
            }
        }
        
        internal static string SymbolsDelete_ObjectClassLinksDetected {
            get {
                return ResourceManager.GetString("SymbolsDelete_ObjectClassLinksDetected", resourceCulture);
            }
        }
        
        internal static string SymbolsDelete_SymbolLinksDetected {
            get {
                return ResourceManager.GetString("SymbolsDelete_SymbolLinksDetected", resourceCulture);
            }
        }
    }
}
