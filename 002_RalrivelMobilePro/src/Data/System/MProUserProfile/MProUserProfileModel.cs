using System;
using Ralrivel.DataTransferService;

namespace Ralrivel.MobilePro.Data.System.MProUserProfile
{
    /// <summary>
    /// This is the model used for MProUserProfileV10
    /// </summary>
    public class MProUserProfileModelV10
    {
        /// <summary>
        /// UserID from outlook syncing
        /// </summary>
        public string mstrUserID = string.Empty;

        /// <summary>
        /// The only storage for Password at every profile level. Derived levels reach it through
        /// base.Password rather than a field of their own.
        /// </summary>
        private string mstrPassword = string.Empty;
        /// <summary>
        /// User profile password for authentication.
        /// </summary>
        public virtual string Password
        {
            get { return this.mstrPassword; }
            // At level 10 the value is stored exactly as given. Only level 12 and later transform
            // it before it reaches the field.
            set { this.mstrPassword = value; }
        }

        /// <summary>
        /// Last critical user profile date
        /// </summary>
        public DateTime mdatLastUserAuthenticationDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

        /// <summary>
        /// The SessionInfo TOKEN retrieved from the last valid SignOn,  
        /// this is could also be stored in MProUserProfileModel because only one signon is allowed at a time)
        /// </summary>
        public string mstrSessionInfoToken = string.Empty;

        /// <summary>
        /// Optional - for JobLogger
        /// </summary>
        public string mstrEmployeeCode = string.Empty;


        /// <summary>
        /// KnowledgeBase Access. 
        /// Null/Empty is no access rights, "all" or "-" is all access, 
        /// other specific access is depict using knowledge base categories
        /// </summary>
        public string mstrKBAccess = string.Empty;

        /// <summary>
        /// Type of user (user active directory design).
        /// Role types: 'techadmin','admin', 'lead tech', 'user', 'field client'. 
        /// </summary>
        public string mstrUserType = string.Empty;
    }

    /// <summary>
    /// Use this class for user profile level 12 instead.
    /// This is to enforce encryption of data saved in the profile.
    /// introduced level 12, encrypt the password string
    /// </summary>
    public class MProUserProfileModelV12 : MProUserProfileModelV10
    {
        /// <summary>
        /// Both accessors are overridden so that every write on a level 12 or later profile goes
        /// through encryption. Reads stay a plain pass-through to the base storage.
        /// </summary>
        public override string Password 
        { 
            // Returns the stored value as EncryptString produced it, not the string last passed to
            // the setter. Code that needs the entered text can't read it back from here.
            get { return base.Password;}
            // The value is encrypted on every assignment, so assigning a value read from Password
            // back into Password encrypts it a second time. Copy it as it is instead.
            set { base.Password =  PublicDES3Crypto.EncryptString(value);}
        }
    }

    /// <summary>
    /// user profile level 15,  
    /// </summary>
    public class MProUserProfileModelV15 : MProUserProfileModelV12
    {
        /// <summary>
        /// GPS Tracking User Enabled for this User
        /// </summary>
        public bool mblnMobileGPSTrackingEnabled = false;

        /// <summary>
        /// FP Specified mobile gps tracking mode (if user enabled, this must not be empty or none)
        /// </summary>
        public string mstrFPMobileGPSTracking = string.Empty;
    }

    /// <summary>
    /// user profile level 16,  
    /// </summary>
    public class MProUserProfileModelV16 : MProUserProfileModelV15
    {
        /// <summary>
        /// Last date calendar sync was performed.
        /// Saved to user profile to sync all datetime comparison to the server machine/clock to avoid clock differences.
        /// </summary>
        public DateTime mdatLastCalendarSyncDate = FENREBEXRecordXmlNode.MIN_UTCSQLDATETIME_1900_1_1;
    }

    /// <summary>
    /// user profile level 17, 
    /// Added FENREBEX sequence number of profile saved on the server
    /// </summary>
    public class MProUserProfileModelV17 : MProUserProfileModelV16
    {
        /// <summary>
        /// Unique user profile id on server last saved.
        /// </summary>
        public string mstrUserProfileMobileDeviceRecordID;

        /// <summary>
        /// Profile sequence always increment by 1 when saved.  
        /// Used for server comparison of login device user profile.  
        /// Sequence saved to server must always be higher to save.  
        /// If lower - ie other mobile device (iOS/Windows/Android) user profile  sync, 
        /// this device may need to logoff to use that profile.
        /// </summary>
        public int mintFENREBEXSequenceNumber = 0;

        /// <summary>
        /// To determine when to update & save the profile to preserve this day gps tracking. 
        /// Always UTC datetime
        /// </summary>
        public DateTime mdatProfileCreateDate = DateTime.UtcNow;

        /// <summary>
        /// Min App version deadline last reminder from the server, 
        /// to sync/check for recurring notifications. 
        /// UTC datetime
        /// </summary>
        public DateTime mdatMinAppVersionDeadlineLastReminderDate = FENREBEXRecordXmlNode.MIN_UTCSQLDATETIME_1900_1_1;
    }

    /// <summary>
    /// user profile level 19, ADDED ralrivel version
    /// </summary>
    public class MProUserProfileModelV19 : MProUserProfileModelV17
    {
        /// <summary>
        /// version of ralrivel, to be determine which controls are available to this version.
        /// version name/number of app (v3.09.219) to be translated into this class.
        /// </summary>
        public string mstrRalrivelVersion = String.Empty;
    }
}
