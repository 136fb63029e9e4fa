using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using System.IO;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data;
using System.Data;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;

namespace Ralrivel.MobilePro.Utilities.ClientProfile {
    // Profile Folder Structure
    // ClientProfiles
    //   | > ClientProfile1
    //        | > MobileProDatabase
    //             | > RalrivelMobilePro.db3

    public class ClientProfile {

        public const String cstrSQLiteDatabaseName = "RalrivelMobilePro.db3";
        public const String cstrAppInstallDateTimeUTCTxtFile = "AppInstallDateTimeUtc.txt";
        public const String cstrClientProfilesRootFolderName = "ClientProfiles";
        public const String cstrMobileProDatabaseFolderName = "MobileProDatabase";
        public const String cstrMobileProLogsFolderName = "MobileProLogs";
        public const String cstrMobileProAttachmentsFolderName = "MobileProAttachments";
        public const String CstrMobileProTemporaryAttachmentsFolderName = "MobileProTemporaryAttachments";

        /* This method either retrieves or creates a record of when the app was installed into the AppInstallDateTimeUtc.txt file */
        public static String GetAppInstallDateUTC() {
            String strAppInstallDateTimeUtc = "";
            String strAppInstallDateTimeUTCTxtPathAndFileName = Path.Combine(GetApplicatonRootPath(), cstrAppInstallDateTimeUTCTxtFile);
            // If the AppInstallDateTime.txt file doesn't exist, create it and write the system directory creation date to it
            if (!File.Exists(strAppInstallDateTimeUTCTxtPathAndFileName)) {
                // On first run, the creation time of the app data folder stands in for the install
                // time. It is written to disk so that later calls return the same value even if
                // the folder timestamp changes.
                strAppInstallDateTimeUtc = FENREBEXRecordXmlNode.FormatFENREBEXDateTime(Directory.GetCreationTimeUtc(GetApplicatonRootPath()));
                File.WriteAllText(strAppInstallDateTimeUTCTxtPathAndFileName, strAppInstallDateTimeUtc);
            }
            // Else return the AppInstallDateTime.txt file contents
            else {
                // The file content is returned unparsed, so it must stay in the FENREBEX date format
                // written above.
                strAppInstallDateTimeUtc = File.ReadAllText(strAppInstallDateTimeUTCTxtPathAndFileName);
            }
            return strAppInstallDateTimeUtc;
        }

        /* Returns the path to the application's root directory */
        public static String GetApplicatonRootPath() {
            return DependencyService.Get<IFileHelper>().GetLocalApplicationDataPath();
        }
        
        /* Returns the path to the MobilePro export directory */
        public String GetExportFolderPath() {
            
            String strExportFolderPath = Path.Combine(DependencyService.Get<IFileHelper>().GetExportFolderPath());
            if (!Directory.Exists(strExportFolderPath)) {
                Directory.CreateDirectory(strExportFolderPath);
            }

            // Returns the folder path unchanged; Path.Combine with one element adds nothing.
            return Path.Combine(new String[] { strExportFolderPath});
        }

        /* Returns the path to the active client profile's root directory */
        public String GetActiveClientProfileRootPath() {

            return this.GetActiveClientProfileSubfolderPath(null);
        }

        /*
        * This method deletes all the files and folders of a certain client profile root directory
        * pstrConfigurationFolderName: The name of the folder that contains the client profile (i.e. ClientProfiles/ClientProfile1)
        */
        public void DeleteClientProfileFolderStructure(String pstrConfigurationFolderName) {
            String strClientProfileFolderRootPath = Path.Combine(GetApplicatonRootPath() , cstrClientProfilesRootFolderName , pstrConfigurationFolderName);
            String strClientProfileDatabaseFolderRootPath = Path.Combine(strClientProfileFolderRootPath, cstrMobileProDatabaseFolderName);
            String strClientProfileLogsFolderRootPath = Path.Combine(strClientProfileFolderRootPath, cstrMobileProLogsFolderName);
            String strClientProfileAttachmentsFolderRootPath = Path.Combine(strClientProfileFolderRootPath, cstrMobileProAttachmentsFolderName);
            String strClientProfileTemporaryAttachmentsFolderRootPath = Path.Combine(strClientProfileFolderRootPath, CstrMobileProTemporaryAttachmentsFolderName);

            // Skipped when the name is empty, because the paths would then point at the
            // ClientProfiles root and the delete would remove every profile.
            if (!String.IsNullOrEmpty(pstrConfigurationFolderName)) {

                    this.DeleteFolderAndContainedFiles(strClientProfileDatabaseFolderRootPath);

                    this.DeleteFolderAndContainedFiles(strClientProfileLogsFolderRootPath);

                    this.DeleteFolderAndContainedFiles(strClientProfileAttachmentsFolderRootPath);

                // The profile root is deleted recursively, so it also removes the temporary
                // attachments folder. The call after it only acts if that folder still exists.
                this.DeleteFolderAndContainedFiles(strClientProfileFolderRootPath);
                
                // Delete the temporary attachments folder.
                this.DeleteFolderAndContainedFiles(strClientProfileTemporaryAttachmentsFolderRootPath);
            }
        }

        /*
        * This method is taken from DataTransferServiceWin, for the purpose of returning a specific subfolder in the APPDATA directory
        * pstrClientProfileSubfolderName: The name of the subfolder. It should always be a constant.
        */
        public String GetActiveClientProfileSubfolderPath(String pstrSubfolderName = null) {
            return this.GetClientProfileSubfolderPath(MobileProApp.Instance.mstrActiveClientProfileName, pstrSubfolderName);
        }

        /*
         * This method is taken from DataTransferServiceWin, for the purpose of returning a specific subfolder in the APPDATA directory
         * pstrClientProfileSubfolderName: The name of the subfolder. It should always be a constant.
         */
        public string GetClientProfileSubfolderPath(string pstrActiveClientProfileFolderName, string pstrSubfolderName = null) {
            // A null or whitespace subfolder gives the profile's own root folder.
            if (String.IsNullOrWhiteSpace(pstrSubfolderName)) {
                return Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, pstrActiveClientProfileFolderName);
            }
            else {
                return Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, pstrActiveClientProfileFolderName, pstrSubfolderName);
            }
        }

        /* This method returns the path to the Database folder of a given client profile */
        public String GetDatabaseFolderPath(String pstrClientProfileFolderName = null) {
            String strDatabaseFolderPath = String.Empty;

            // Lookup order: an explicit profile name first, then the active profile, then the
            // legacy single-profile folder. The last applies only when no ClientProfiles folder
            // exists. If none of these applies, the result is an empty string.
            if (!String.IsNullOrEmpty(pstrClientProfileFolderName)) {
                strDatabaseFolderPath = this.GetClientProfileSubfolderPath(pstrClientProfileFolderName, cstrMobileProDatabaseFolderName);
            }
            else if (!String.IsNullOrEmpty(MobileProApp.Instance.mstrActiveClientProfileName)) {
                strDatabaseFolderPath = this.GetActiveClientProfileSubfolderPath(cstrMobileProDatabaseFolderName);
            }
            else if (!Directory.Exists(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName))) {
                strDatabaseFolderPath = Path.Combine(GetApplicatonRootPath(), cstrMobileProDatabaseFolderName);
            }
            return strDatabaseFolderPath;
        }

        /* This method returns the path to the Attachments folder of a given client profile */
        public String GetAttachmentsFolderPath() {

            return this.GetActiveClientProfileSubfolderPath(cstrMobileProAttachmentsFolderName);
        }

        /* This method returns the path to the temporary Attachments folder of a given client profile */
        public String GetTemporaryAttachmentsFolderPath() {

            return this.GetActiveClientProfileSubfolderPath(CstrMobileProTemporaryAttachmentsFolderName);
        }

        /* This method constructs the attachment full absolute file path from the attachments folder path and the attachment's file name */
        public String GetAttachmentAbsoluteFilePath(String pstrFileName) {

            // A "/" separator is joined in by hand rather than through Path.Combine.
            return this.GetAttachmentsFolderPath() + "/" + pstrFileName;
        }

        /* This method returns the path to the Logs folder of a given client profile */
        public String GetErrorLogFolderPath() {
            String strErrorLogFolderPath = String.Empty;

            if (!String.IsNullOrEmpty(MobileProApp.Instance.mstrActiveClientProfileName)) {
                strErrorLogFolderPath = this.GetActiveClientProfileSubfolderPath(cstrMobileProLogsFolderName);
            }
            else {
                // With no active profile, logs go to the root-level legacy Logs folder, which is
                // created if needed so that logging never fails on a missing directory.
                strErrorLogFolderPath = Path.Combine(GetApplicatonRootPath(), cstrMobileProLogsFolderName);
                if (!Directory.Exists(strErrorLogFolderPath)) {
                    Directory.CreateDirectory(strErrorLogFolderPath);
                }
            }

            return strErrorLogFolderPath;
        }

        /* This method returns a list of client profile folders*/
        public List<String> GetClientProfileFolderNames() {
            string strClientProfilesRootFolder = Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName);
            List<String> lstClientProfileFolderNames = new List<string>();

            if (Directory.Exists(strClientProfilesRootFolder)) {
                // Get a list of client profile folders

                DirectoryInfo dir = new DirectoryInfo(strClientProfilesRootFolder);
                // Directory enumeration order is not guaranteed, so "first" profile means first in
                // the file system's order.
                foreach (DirectoryInfo fi in dir.EnumerateDirectories()) {
                    lstClientProfileFolderNames.Add(fi.Name);
                }
            }
            return lstClientProfileFolderNames;
        }

        /* This method selects an active client config to set the profile to */
        public void SelectActiveClientConfig() {
            MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null;
            RalrivelServerConfigModel psqlFPServerConfigModel = null;
            RalrivelServerConfigStore psqlFPServerConfigStore = new RalrivelServerConfigStore();
            List<String> lstClientProfilesFolderNames = new List<string>();
            String strSqlitePath = String.Empty;
            String strActiveClientProfileFolderName = String.Empty;

            // Get the client profile folder name that is marked as active
            strActiveClientProfileFolderName = this.GetActiveClientProfileFolderName();

            // Fetch the client profile config based on the ClientProfile folder name
            if (!String.IsNullOrEmpty(strActiveClientProfileFolderName)) {
                psqlFPServerConfigModel = psqlFPServerConfigStore.FetchByClientProfileName(strActiveClientProfileFolderName);
            }

            /*
                We want to default to set as the active client's the first discovered client profile where the user is not "locked out".
                The user locked out status of the current active profile only matters if we are coming from a login screen (as in taking away the active config of one profile
                that is locked out and making another one active). Hence the check if we don't have an active client config or the user is locked out.
            */
            if (String.IsNullOrEmpty(strActiveClientProfileFolderName) || psqlFPServerConfigModel == null || psqlFPServerConfigModel.IsUserLockedOut == true) {
                strActiveClientProfileFolderName = String.Empty;

                // Get a list of client profile folders to use when calculating a new client profile name for the new client profile
                foreach (String strClientProfilesFolderName in this.GetClientProfileFolderNames()) {

                    psqlFPServerConfigModel = psqlFPServerConfigStore.FetchByClientProfileName(strClientProfilesFolderName);
                    if (psqlFPServerConfigModel == null) {
                        continue;
                    }

                    // Default to the first client profile name found that the user is not locked out of
                    if (String.IsNullOrEmpty(strActiveClientProfileFolderName) && !psqlFPServerConfigModel.IsUserLockedOut) {
                        strActiveClientProfileFolderName = strClientProfilesFolderName;
                    }

                    strSqlitePath = Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strClientProfilesFolderName, cstrMobileProDatabaseFolderName, cstrSQLiteDatabaseName);

                    try {
                        psqlFPServerConfigStore = new RalrivelServerConfigStore();
                        psqlMobileProSqliteTransactionV10 = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteTransactionV10>();
                        psqlMobileProSqliteTransactionV10.Open(strSqlitePath, false);
                        psqlMobileProSqliteTransactionV10.BeginSqliteTransaction(IsolationLevel.ReadCommitted);

                        // Each profile's own database stores that profile's active flag, so each
                        // database is opened and written separately. Names are compared ignoring
                        // case.
                        psqlFPServerConfigModel.IsActiveConfiguration = strActiveClientProfileFolderName.Equals(strClientProfilesFolderName, StringComparison.OrdinalIgnoreCase);
                        psqlFPServerConfigStore.InsertOrReplace(psqlMobileProSqliteTransactionV10, psqlFPServerConfigModel);

                        psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                    }
                    catch (Exception ex) {
                        throw new MobileProException("Unable to set the Client Profile '" + strClientProfilesFolderName + "' active profile status to '" + strActiveClientProfileFolderName.Equals(strClientProfilesFolderName, StringComparison.OrdinalIgnoreCase).ToString() + "'", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }
                    finally {
                        // Runs after a successful commit as well; it is expected to act as cleanup
                        // only once the transaction has been committed.
                        MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
                    }
                }
            }
        }

        /* This method moves files from one directory to another */
        public void MoveAllFilesFromSrcToTargetFolder(String pstrSourceFolder, String pstrTargetFolder, Boolean pblnDeleteSourceFolder = true) {
            Boolean blnSourceFolderExists = Directory.Exists(pstrSourceFolder);

            // Get all the files in the source folder
            String[] arrFilesToMove = (blnSourceFolderExists) ? Directory.GetFiles(pstrSourceFolder) : new String[0];

            // Create the target folder if it doesnt exist
            if (!Directory.Exists(pstrTargetFolder)) {
                Directory.CreateDirectory(pstrTargetFolder);
            }

            // Move the files to the target folder
            String strTargetFile;
            String strFileName;

            foreach (String strSourceFile in arrFilesToMove) {
                strFileName = Path.GetFileName(strSourceFile);
                strTargetFile = Path.Combine(pstrTargetFolder, strFileName);

                // Copy with overwrite followed by delete, rather than File.Move, so that existing
                // target files are replaced.
                File.Copy(strSourceFile, strTargetFile, true);
                if (pblnDeleteSourceFolder) {
                    File.Delete(strSourceFile);
                }
            }

            // Finally delete the source folder if the source folder based on the pblnDeleteSourceFolder flag
            if (pblnDeleteSourceFolder && blnSourceFolderExists) {
                // Directory.Delete without recursion fails if the source has subfolders, because
                // only top-level files are moved.
                Directory.Delete(pstrSourceFolder);
            }
        }

        /* This method deletes a folder and all the files it contains */
        public void DeleteFolderAndContainedFiles(String pstrFolderPath) {
            if (Directory.Exists(pstrFolderPath)) {
                String[] arrSubdirectories = Directory.GetDirectories(pstrFolderPath);

                // Handle any subdirectories first
                if (arrSubdirectories.Length != 0) {
                    foreach (String strSubDirectory in arrSubdirectories) {
                        this.DeleteFolderAndContainedFiles(strSubDirectory);
                    }
                }

                // Delete any remaining files
                String[] arrFilesToDelete = Directory.GetFiles(pstrFolderPath);
                foreach (String strFileName in arrFilesToDelete) {
                    File.Delete(strFileName);
                }

                // Finally delete the folder itself
                Directory.Delete(pstrFolderPath);
            }
        }

        /* This method returns the active client profile folder name by traversing the database folders until it is found */
        public String GetActiveClientProfileFolderName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null) {
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10_1 = null;
            String strActiveSqlitePath = String.Empty;
            String strSqlitePath = String.Empty;
            String strActiveClientProfileFolderName = String.Empty;

            // See if we have a ClientProfiles folder
            if (Directory.Exists(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName))) {

                // Test them from 0 to n to find the active one
                foreach (String strClientProfilesFolderName in GetClientProfileFolderNames()) {

                    strSqlitePath = Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strClientProfilesFolderName, cstrMobileProDatabaseFolderName, cstrSQLiteDatabaseName);

                    try {
                        if (psqlMobileProSqliteConnectionV10 == null) {
                            psqlMobileProSqliteConnectionV10_1 = null;
                            if (!String.IsNullOrEmpty(strSqlitePath) && File.Exists(strSqlitePath)) {
                                // The caller's connection is used as given. Otherwise a read-only
                                // connection is opened only when the db3 file exists.
                                psqlMobileProSqliteConnectionV10_1 = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteConnectionV10>();
                                psqlMobileProSqliteConnectionV10_1.Open(strSqlitePath, true);
                            }
                        }
                        else {
                            psqlMobileProSqliteConnectionV10_1 = psqlMobileProSqliteConnectionV10;
                        }

                        // Cleanup side effect: a profile whose database is missing or not
                        // initialized has its whole folder deleted here.
                        if (psqlMobileProSqliteConnectionV10_1 != null && psqlMobileProSqliteConnectionV10_1.IsDatabaseInitialized()) {
                            //  if Active, bail
                            if (MobileProApp.Instance.mfptClientProfileHelperAPI.IsActiveClientProfile(strSqlitePath)) {
                                strActiveClientProfileFolderName = strClientProfilesFolderName;
                                break;
                            }
                        }
                        else {

                            DeleteClientProfileFolderStructure(strClientProfilesFolderName);
                        }
                    }
                    catch (Exception ex) {
                        throw new MobileProException("Error opening Sqlite DB connection", ex, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
                    }
                    finally {
                        // Only self-opened connections are disposed. When the caller passes a
                        // connection, that same connection is checked for every profile.
                        if (psqlMobileProSqliteConnectionV10 == null) {
                            MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10_1);
                        }
                    }
                }
            }
            return strActiveClientProfileFolderName;
        }

        /* This method gets the client profile folder name by using the provided server and user id parameters*/
        public String GetClientProfileFolderName(String pstrRalrivelServerURL, String pstrUserID, out RalrivelServerConfigModel psqlRalrivelServerConfigModel, out MProUserProfileModelV10 psqlMProUserProfileModelV10) {
            String strClientProfileFolderName = String.Empty;
            psqlRalrivelServerConfigModel = null;
            psqlMProUserProfileModelV10 = null;

            // See if we have a ClientProfiles folder
            if (Directory.Exists(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName))) {
                List<String> lstClientProfiles = GetClientProfileFolderNames();
                RalrivelServerConfigStore psqlRalrivelServerConfigStore = new RalrivelServerConfigStore();
                MProUserProfileStoreV10 psqlMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>();

                foreach (String strProfileFolderName in lstClientProfiles) {

                    psqlRalrivelServerConfigModel = psqlRalrivelServerConfigStore.FetchByClientProfileName(strProfileFolderName);
                    // A profile matches on both server URL and user ID, each trimmed and compared
                    // ignoring case. The first match wins, and the config out value may come from
                    // a profile that did not match.
                    if (psqlRalrivelServerConfigModel != null && psqlRalrivelServerConfigModel.RalrivelWebServerURL.Trim().Equals(pstrRalrivelServerURL.Trim(), StringComparison.InvariantCultureIgnoreCase)) {

                        psqlMProUserProfileModelV10 = psqlMProUserProfileStoreV10.FetchByClientProfileName(strProfileFolderName);
                        if (psqlMProUserProfileModelV10 != null && psqlMProUserProfileModelV10.mstrUserID.Trim().Equals(pstrUserID.Trim(), StringComparison.InvariantCultureIgnoreCase)) {

                            strClientProfileFolderName = strProfileFolderName;
                            break;
                        }
                    }
                }
            }
            return strClientProfileFolderName;
        }

        /* This method checks if the multiple client profile folder structure is being used */
        public Boolean IsMultiClientProfileSupportEnabled() {
            // see if we have a ClientProfiles folder
            return Directory.Exists(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName));
        }

        /* This method creates a new client profile folder structure */
        public String CreateNewClientProfileFolderStructure() {
            // The folder name is picked before the ClientProfiles root exists; that is fine,
            // because a missing root means ClientProfile1 is free.
            String strClientProfileFolderName = GenerateClientProfileFolderName();

            // Create the ClientProfiles folder if we don't have one yet
            Directory.CreateDirectory(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName));

            // Create the new client profile folder
            Directory.CreateDirectory(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strClientProfileFolderName, cstrMobileProDatabaseFolderName));
            Directory.CreateDirectory(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strClientProfileFolderName, cstrMobileProLogsFolderName));
            Directory.CreateDirectory(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strClientProfileFolderName, cstrMobileProAttachmentsFolderName));
            // The folder name is passed explicitly, because the new profile is not yet active and
            // lookup by active profile would return another profile or an empty name.
            this.CreateTemporaryAttachmentsFolder(strClientProfileFolderName, null);

            return strClientProfileFolderName;
        }

        /* This method creates the temporary attachments folder of a client profile if it doesn't exist */
        public void CreateTemporaryAttachmentsFolder(String pstrClientProfileFolderName = null, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null) {
           
            String strClientProfileFolderName;
            if (pstrClientProfileFolderName == null){

                // Only null triggers the lookup of the active profile; an empty string is used as
                // given.
                strClientProfileFolderName = GetActiveClientProfileFolderName(psqlMobileProSqliteConnectionV10);
            }
            else{
                strClientProfileFolderName = pstrClientProfileFolderName;
            }
            String strTemporaryAttachmentsFullyQualifiedFileDirectory = Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strClientProfileFolderName ,CstrMobileProTemporaryAttachmentsFolderName);
            
            if (!Directory.Exists(strTemporaryAttachmentsFullyQualifiedFileDirectory)) {
                Directory.CreateDirectory(strTemporaryAttachmentsFullyQualifiedFileDirectory);
            }
        }

        /* This method checks if a client profile in the multiple client profile folder structure is active or not */
        public Boolean IsActiveClientProfile(String pstrRalrivelMobileProSqliteDBFileNameAndPath) {
            RalrivelServerConfigStore psqlRalrivelServerConfigModel = new RalrivelServerConfigStore();
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10_1 = null;
            Boolean blnIsActiveClientProfile = false;

            try {
                psqlMobileProSqliteConnectionV10_1 = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteConnectionV10>();

                // A missing or empty path gives false without throwing.
                if (!String.IsNullOrEmpty(pstrRalrivelMobileProSqliteDBFileNameAndPath) && File.Exists(pstrRalrivelMobileProSqliteDBFileNameAndPath)) {
                    psqlMobileProSqliteConnectionV10_1.Open(pstrRalrivelMobileProSqliteDBFileNameAndPath, true);
                    blnIsActiveClientProfile = psqlRalrivelServerConfigModel.ActiveClientProfileExists(psqlMobileProSqliteConnectionV10_1);
                }
            }
            catch (Exception ex) {
                throw new MobileProException("Error opening Sqlite DB connection", ex, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
            finally {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10_1);
            }

            return blnIsActiveClientProfile;

        }

        /* This method converts the SingleClientProfile folder structure into the MultiClientProfile folder structure */
        public String ConvertFromSingleToMultiClientProfileFolderStructure() {
            String strSourceFolder;
            String strTargetFolder;
            String strNewClientProfileFolderName = String.Empty;

            // Runs only once. After the ClientProfiles folder exists, a later call throws instead
            // of migrating again.
            if (!this.IsMultiClientProfileSupportEnabled()) {
                // Create the ClientProfiles folder if we don't have one yet
                Directory.CreateDirectory(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName));

                // Create the new profile folder structures
                strNewClientProfileFolderName = this.CreateNewClientProfileFolderStructure();

                // Move the database files to the new client profile folder
                strSourceFolder = Path.Combine(GetApplicatonRootPath(), cstrMobileProDatabaseFolderName);
                strTargetFolder = Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strNewClientProfileFolderName, cstrMobileProDatabaseFolderName);
                // Each legacy root folder is moved into the new profile and then deleted; a legacy
                // folder that is missing still leaves the target created.
                this.MoveAllFilesFromSrcToTargetFolder(strSourceFolder, strTargetFolder);

                // Move the log files to the new client profile folder
                strSourceFolder = Path.Combine(GetApplicatonRootPath(), cstrMobileProLogsFolderName);
                strTargetFolder = Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strNewClientProfileFolderName, cstrMobileProLogsFolderName);
                this.MoveAllFilesFromSrcToTargetFolder(strSourceFolder, strTargetFolder);

                // Move the attachments files to the new client profile folder
                strSourceFolder = Path.Combine(GetApplicatonRootPath(), cstrMobileProAttachmentsFolderName);
                strTargetFolder = Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strNewClientProfileFolderName, cstrMobileProAttachmentsFolderName);
                this.MoveAllFilesFromSrcToTargetFolder(strSourceFolder, strTargetFolder);

                // Move the temporary attachments files to the new client profile folder
                strSourceFolder = Path.Combine(GetApplicatonRootPath(), CstrMobileProTemporaryAttachmentsFolderName);
                strTargetFolder = Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strNewClientProfileFolderName, CstrMobileProTemporaryAttachmentsFolderName);
                this.MoveAllFilesFromSrcToTargetFolder(strSourceFolder, strTargetFolder);
            }
            else {
                throw new MobileProException("Error converting from single to multi client profile folder structure. Multi client profile already initialized", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            return strNewClientProfileFolderName;
        }

        /* This method generates a client profile folder name based on the amount of existing client profiles that exist */
        public String GenerateClientProfileFolderName() {
            // Returns the lowest free number starting at 1. For example, with ClientProfile1 and
            // ClientProfile3 present it returns ClientProfile2.
            String strFolderName;
            int intI = 0;

            do
            {
                intI++;
                strFolderName = $"ClientProfile{intI}";
            } while (Directory.Exists(Path.Combine(GetApplicatonRootPath(), cstrClientProfilesRootFolderName, strFolderName)));

            return strFolderName;
        }

        /*
        * This method sets the active client profile 
        * pstrClientProfileName: The name of the client profile being set to active
        */
        public void SetActiveClientProfile(String pstrClientProfileName) {

            MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null;
            try {

                // The comparison is ordinal and case-sensitive, and pstrClientProfileName must not
                // be null. Choosing the profile that is already active does nothing.
                if (!pstrClientProfileName.Equals(MobileProApp.Instance.mstrActiveClientProfileName)) {

                    // Remove the active config from the old client profile
                    if (!String.IsNullOrEmpty(MobileProApp.Instance.mstrActiveClientProfileName)) {
                        RalrivelServerConfigStore psqlOldRalrivelServerConfigStore = new RalrivelServerConfigStore();
                        psqlMobileProSqliteTransactionV10 = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteTransactionV10>();

                        // Replaces the versioned object created just above with the transaction
                        // from the app's current connection, which still points at the old
                        // profile's database.
                        psqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                        MobileProApp.Instance.msqlRalrivelServerConfigModel.IsActiveConfiguration = false;
                        psqlOldRalrivelServerConfigStore.InsertOrReplace(psqlMobileProSqliteTransactionV10, MobileProApp.Instance.msqlRalrivelServerConfigModel);
                        psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                        // Reset all the stores, connections etc. with out data change TypeHandlers unloaded, and all other cached data
                        MobileProApp.Instance.ApplicationReset(false,false,false);
                    }

                    // Get the database path for the new client profile
                    String strSqlitePath = Path.Combine(new String[] { GetApplicatonRootPath(), cstrClientProfilesRootFolderName, pstrClientProfileName, cstrMobileProDatabaseFolderName, cstrSQLiteDatabaseName });

                    // Open the database for the new client profile so that we can set the config as active
                    RalrivelServerConfigStore psqlRalrivelServerConfigStore = new RalrivelServerConfigStore();
                    psqlMobileProSqliteTransactionV10 = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteTransactionV10>();
                    // Opened by direct path, because app state has just been reset and the new
                    // profile is not yet active.
                    psqlMobileProSqliteTransactionV10.Open(strSqlitePath, false);
                    psqlMobileProSqliteTransactionV10.BeginSqliteTransaction(IsolationLevel.ReadCommitted);

                    // Get the config for the new active client profile

                    RalrivelServerConfigModel activeClientProfileConfigModel = psqlRalrivelServerConfigStore.Fetch(psqlMobileProSqliteTransactionV10);
                    activeClientProfileConfigModel.IsActiveConfiguration = true;
                    psqlRalrivelServerConfigStore.InsertOrReplace(psqlMobileProSqliteTransactionV10, activeClientProfileConfigModel);

                    psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                    
                    // Reset all the stores, connections etc. and reload TypeHandlers for data change
                    MobileProApp.Instance.ApplicationReset(false,false,true);
                }
            }

            catch (Exception ex) {
                throw new MobileProException("Error loading MobilePro client profiles", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
            }
        }
    }
}
