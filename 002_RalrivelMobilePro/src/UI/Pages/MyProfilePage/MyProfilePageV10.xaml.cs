using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.MyProfilePage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyProfilePageV10 : Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage.MobileProBasePageV10
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public MyProfilePageV10 ()
		{
			//
			// Line added by the instantiater           
			//
            InitializeComponent ();

            //
            // Log screen view
            //
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("My Profile");
        }
 

		/// <summary>
		/// Load this page with data from database and such.  
		/// Must be called in constructor of parent container when MyProfilePageV10 is embedded directly into parent container.
		/// </summary>
		public void LoadPage()
		{
			try 
			{
				LoadProfiles();
			} 
			catch (Exception mfptException) 
			{
				ErrorLogger.ShowErrorDialogue (ErrorSeverity.Error, "ErrorInfo " +
					"loading client profiles", mfptException, StatusMessageType.Generic);
			}
		}

        /// <summary>
        /// Activates when page is visible to the users eyes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        /// <summary>
        /// Load all available client profiles into screen
        /// </summary>
        public async void LoadProfiles()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            try
            {
                //
                // Clear existing profiles
                //
                xxamProfilesScrollView.Children.Clear();

                //
                // Load all available profiles
                //
                List<string> strClientProfile =
                    MobileProApp.Instance.mfptClientProfileHelperAPI.GetClientProfileFolderNames();

                //
                // Load each client profiles default user and server information
                //

                //
                // Load all client database files in loop and determine configuration status of each from file 
                //
                sqlMobileProSqliteConnectionV10 = null;
                // One store instance is reused for every profile; only the connection changes per
                // iteration.
                RalrivelServerConfigStore sqlRalrivelServerConfigStore = new RalrivelServerConfigStore();

                foreach (string strClientProfileName in strClientProfile)
                {
                    // Each profile has its own try, so one unreadable profile does not stop the
                    // others from being listed. A failure here offers deletion instead of adding
                    // an entry.
                    try
                    {
                        string strDatabaseLocal = Path.Combine(
                            MobileProApp.Instance.mfptClientProfileHelperAPI.GetDatabaseFolderPath(strClientProfileName),
                            "RalrivelMobilePro.db3");

                        sqlMobileProSqliteConnectionV10 = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteConnectionV10>();
                        sqlMobileProSqliteConnectionV10.Open(strDatabaseLocal, false);

                        RalrivelServerConfigModel sqlRalrivelServerConfigModel = sqlRalrivelServerConfigStore.Fetch(sqlMobileProSqliteConnectionV10);

                        // The user profile store is created for the version recorded in this
                        // profile's server config, so the config must be fetched first.
                        MProUserProfileModelV10 sqlMProUserProfileModelV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>(
                            sqlRalrivelServerConfigModel.ActiveMobileProVersion).Fetch(sqlMobileProSqliteConnectionV10);

                        //
                        // Create new profile entry
                        //
                        ProfileViewV10 pxamlProfileViewV10 = MobileProVersionFactory.CreateVersionedObject<ProfileViewV10>();

                        //
                        // Load profile information
                        //
                        pxamlProfileViewV10.ClientProfilePageURL = sqlRalrivelServerConfigModel.RalrivelWebServerURL;
                        pxamlProfileViewV10.ClientProfileUserID = sqlMProUserProfileModelV10.mstrUserID;
                        pxamlProfileViewV10.ClientProfileResource = sqlMProUserProfileModelV10.mstrEmployeeCode;
                        // The active flag comes from each profile's own stored config, so more
                        // than one entry could show as active if the stored data disagrees.
                        pxamlProfileViewV10.IsActiveClientProfile = sqlRalrivelServerConfigModel.IsActiveConfiguration;
                        pxamlProfileViewV10.mstrClientProfile = strClientProfileName;

                        //
                        // Assign profile events
                        //
                        pxamlProfileViewV10.ActiveClientProfileSelected += OnClientProfileSelected;
                        pxamlProfileViewV10.DeleteClientProfile += OnDeleteClientProfile;
                        pxamlProfileViewV10.ResetClientProfile += OnResetClientProfile;

                        //
                        // Insert profile entry into profiles display above add button
                        //
                        xxamProfilesScrollView.Children.Add(pxamlProfileViewV10);
                    }
                    catch (Exception mfptException)
                    {
                        //
                        // FE-23077 go ahead and queue delete on corrupted profile
                        //
                        if(!string.IsNullOrEmpty(strClientProfileName))
                        {
                            // The wording changes for the active profile because deleting it
                            // resets the application, which logs the user out.
                            string strMessage = "Delete client profile including all local data";

                            //
                            // Check if client profile that is corrupt is active client profile
                            //
							if (MobileProApp.Instance.mstrActiveClientProfileName.Equals(strClientProfileName))
							{
								strMessage += " and log out";
							}

                            // The dialog is awaited inside the loop, so later profiles are not
                            // read or shown until the user answers for this damaged one.
                            bool blnConfirmationDialogueResponse = await ShowConfirmationDialogue(
                           ErrorSeverity.Warning,
                           strMessage,
                           mfptException,
                           StatusMessageType.ServerSync,
                           false);

                            if (blnConfirmationDialogueResponse == true)
                            {
                                //
                                // Check if client profile that is corrupt is active client profile
                                //
                                bool blnisActiveClientProfile = false;
                                // Deleting the active profile goes through an application reset
                                // rather than a folder delete, so the active state is checked
                                // again here.
                                if (MobileProApp.Instance.mstrActiveClientProfileName.Equals(strClientProfileName))
                                {
                                    blnisActiveClientProfile = true;
                                }

                                //
                                // Continue to delete corrupt client profile
                                //
                                DeleteClientProfile(strClientProfileName, blnisActiveClientProfile);
                            }
                        }
                    }
                    finally
                    {
                        // Each profile's database is closed here before the next profile opens its
                        // own at 134. This also runs when a damaged profile throws, so a failed
                        // open or fetch never leaves a file handle behind.
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }
                }
            }
            catch (Exception mfptException)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                    "Error loading MobilePro client profiles", mfptException, StatusMessageType.Generic);
            }
            finally
			{
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
			}

		}
        
		/// <summary>
		/// Delete client Profile
		/// </summary>
		private async void OnDeleteClientProfile(ProfileViewV10 pxamlProfileViewV10)
        {
			MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
			string strConfirmDeleteMessage = string.Empty;

			try
			{
 				UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10 =
					MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

 				sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

				//
				// Get any pending upload sync queue records to display in confirm that will be deleted
				//
				if (pxamlProfileViewV10.IsActiveClientProfile)
				{
					// The pending upload records are read through the application's connection,
					// and the message text is built from that count plus the given prefix.
					strConfirmDeleteMessage = sqlUploadSyncQueueStoreV10.PendingSyncRecordsDeletedMessage(
						sqlMobileProSqliteConnectionV10,
						"Delete client profile including all local data and log out");
				}
				else
				{
					strConfirmDeleteMessage = sqlUploadSyncQueueStoreV10.PendingSyncRecordsDeletedMessage(
						sqlMobileProSqliteConnectionV10,
						"Delete client profile including all local data.");
				}
			}
			finally
			{
				// The connection is closed before the dialog is awaited, so it is not held open
				// while the user decides.
				MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
			}
            
            // If building the message throws, the finally still closes the connection, but no
            // dialog is shown and nothing is deleted.
            bool blnConfirmationDialogueResponse = await ShowConfirmationDialogue(
                ErrorSeverity.Warning,
                strConfirmDeleteMessage,
                StatusMessageType.ServerSync,
                false);

            if (blnConfirmationDialogueResponse == true)
            {
                DeleteClientProfile(pxamlProfileViewV10.mstrClientProfile, pxamlProfileViewV10.IsActiveClientProfile);
            }
        }
     	
		/// <summary>
		/// Reset client Profile
		/// </summary>
		private async void OnResetClientProfile(ProfileViewV10 pxamlProfileViewV10)
		{
			MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
			string strConfirmResetMessage = string.Empty;

			try
			{
				UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10 =
					MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

				sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

				//
				// Get any pending upload sync queue records to display in confirm that will be deleted
				//
				strConfirmResetMessage = sqlUploadSyncQueueStoreV10.PendingSyncRecordsDeletedMessage(
					sqlMobileProSqliteConnectionV10,
					"Reset client profile including complete data synchronization");
			}
			finally
			{
				MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
			}
            
			bool blnConfirmationDialogueResponse = await ShowConfirmationDialogue(
				ErrorSeverity.Warning,
				strConfirmResetMessage,
				StatusMessageType.ServerSync,
				false);

			if (blnConfirmationDialogueResponse == true)
			{
				// The reset uses the server URL, user and password of the profile currently loaded
				// in the application, not the view that raised the event.
				ResetClientProfile();
			}
		}

        /// <summary>
		/// Method for deleting profile folder structure
		/// </summary>
		private void DeleteClientProfile (string pstrClientProfileName, bool pblnIsActiveClientProfile)
		{
            //
            // If this client profile was active client profile then
            // Application reset now important as need to disconnect this active client profile so
            // can delete database file that is open.
            //
            if (pblnIsActiveClientProfile == true)
            {
                // The active profile's database is open, so its folder cannot be removed directly.
                // The list is not reloaded on this path because the application itself is reset.
                MobileProApp.Instance.ApplicationReset(true, true, true);
            }
            else
			{
                // Only inactive profiles reach the folder delete, so no open connection points
                // into the removed folder.
                MobileProApp.Instance.mfptClientProfileHelperAPI.DeleteClientProfileFolderStructure(pstrClientProfileName);

                // The reload clears all entries first, so the deleted profile's view disappears
                // and the remaining profiles are read again from disk.
                LoadProfiles();
            }
        }

        /// <summary>
        /// Performs profile reset 
        /// </summary>
        private async void ResetClientProfile()
		{
			//
			// Used for error display logging
			//
			string strErrorMessage = string.Empty;

			//
			// Blocks multiple touch events from firing this again
			//
			if (MobileProApp.Instance.StartUIEvent() == false)
				return;

			// The finally must always dequeue the busy state and end the UI event. Otherwise the
			// page stays busy and later taps are blocked by StartUIEvent.
			try
			{
				//
				// Filters out other events already in the queue in UI thread and this enqueues this operation before new events in the queue
				//
				await EnqueuePageIsBusy("Connecting to Ralrivel Web server");

				//
				// Validate server information 
				//
				RalrivelServerAuthenticateUserResultV10 mfptAuthenticateUserResult =
					ServerSyncManagerV10.ValidateMobileProVersionAndLoginToServer(
						MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL,
						MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID,
						MobileProApp.Instance.msqlMProUserProfileModelV10.Password,
						false);

				// These three statuses all count as a usable login; any other status shows the
				// server's error and leaves the profile untouched.
				if (mfptAuthenticateUserResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.SUCCESS
					|| mfptAuthenticateUserResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROVERSIONDOWNGRADE
					|| mfptAuthenticateUserResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.USERNOTIFIEDMOBILEUPDATEREQUIRED)
				{
					MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogEvent("profile_reset");

					//
					// Server connection good so reset client profile
					//
					LoginPageLoginResult mfptLoginPageLoginResult = new LoginPageLoginResult
					{
						mstrRalrivelServerURL = MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL,
						mstrUserID = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID,
						mstrUserPassword = MobileProApp.Instance.msqlMProUserProfileModelV10.Password,
						mfptRalrivelServerLoginResult = mfptAuthenticateUserResult
					};

					// The reset runs before the logged-in message is sent, so whoever receives the
					// login result sees the application already reset.
					MobileProApp.Instance.ApplicationReset(true, false, false);

					// The login result carries the same credentials and authentication result used
					// for validation, so the receiver can continue without asking again.
					MessagingCenter.Send<object, LoginPageLoginResult>(this, "LOGINPAGE_MESSAGE__LOGGEDIN", mfptLoginPageLoginResult);
				}
				else
				{
					ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
						mfptAuthenticateUserResult.LoginStatusMessage(null),
						mfptAuthenticateUserResult.ServerUserAuthenticationErrorMessage,
						StatusMessageType.ServerSync);
				}
			}
			catch (Exception mfptException)
			{
				// strErrorMessage is never filled in this method, so the dialog relies on the
				// exception for detail.
				ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
					"Reset profile failed", strErrorMessage, mfptException, StatusMessageType.Generic,
					true);
			}
			finally
			{
				//
				// Filters out other events already in the queue in UI thread and this enqueues this operation before new events in the queue
				//
				await DequeuePageIsBusy(false);

				//
				// Release event access
				//
				MobileProApp.Instance.EndUIEvent();
			}
		}

        /// <summary>
        /// Perform actions requires to for profile selected event
        /// </summary>
        private async void OnClientProfileSelected(ProfileViewV10 pxamlProfileViewV10)
        {
            try
            {
                // Selecting a profile only changes which profile is active; this page does not
                // reload its list here.
                MobileProApp.Instance.mfptClientProfileHelperAPI.SetActiveClientProfile(
                    pxamlProfileViewV10.mstrClientProfile);
            }
            catch (Exception mfptException)
            {
                await ShowErrorDialogue(
                    ErrorSeverity.Error, "Error loading Mobile Pro client profile", mfptException,
                    StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Add new client profile button
        /// </summary>
        private void OnXxamAddProfileImageButton_Clicked(object sender, EventArgs e)
        {
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            try
            {
                //
                // Log Event
                //
                MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogEvent("profile_add");

                RalrivelServerConfigStore sqlRalrivelServerConfigStore = new RalrivelServerConfigStore();

                sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                //
                // Make sure existing configuration if another active is not connected and 
                // add new client profile as active
                //
                MobileProApp.Instance.msqlRalrivelServerConfigModel.IsActiveConfiguration = false;
                // The current configuration is saved as inactive, so no existing profile stays
                // active while a new one is added.
                sqlRalrivelServerConfigStore.InsertOrReplace(
					sqlMobileProSqliteTransactionV10,
					MobileProApp.Instance.msqlRalrivelServerConfigModel);

                sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

            }
            catch (Exception mfptException)
            {
                ErrorLogger.ShowErrorDialogue(
                    ErrorSeverity.Error, "Error loading MobilePro client profiles.", mfptException,
                    StatusMessageType.Generic);
            }
			finally
			{
				// This runs after both success and failure; after a commit it only disposes the
				// transaction.
				MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
			}

			// The reset sits outside the try, so it runs even when saving the inactive flag
			// failed.
			MobileProApp.Instance.ApplicationReset(false, false, true);
		}
	}
}
