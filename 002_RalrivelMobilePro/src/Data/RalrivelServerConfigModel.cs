/*
 * Holds the server connection settings of the active client profile and decides whether versions
 * are compatible. It uses two version schemes. The first is the MobileProVersion enum, which is
 * compared numerically and capped by the highest defined member. The second is dotted app version
 * strings, padded into fixed-width segments so that plain string comparison orders them. The
 * padded constants share that format, so each can be compared directly with a
 * GetComparableActiveMobileProAppVersion result.
 */
using System;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Services;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SyncLog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Data
{
    public class RalrivelServerConfigModel
    {
        #region Data

        // include a version for all MobileProVersion entries
        public const string cstrMobileProAppVersion_Uninitialized = "000000.000000.000000";
        /// <summary>
        /// Each segment is six digits wide, the same width GetComparableActiveMobileProAppVersion
        /// pads to, so constants and padded versions sort against each other correctly.
        /// </summary>
        public const string cstrMobileProAppVersion_1_13_4 = "000001.000013.000004";
        public const string cstrMobileProAppVersion_1_15_1 = "000001.000015.000001";
        public const string cstrMobileProAppVersion_1_16_1 = "000001.000016.000001";
        public const string cstrMobileProAppVersion_1_16_7 = "000001.000016.000007";
        public const string cstrMobileProAppVersion_1_16_13 = "000001.000016.000013";
        public const string cstrMobileProAppVersion_1_16_23 = "000001.000016.000023";
        public const string cstrMobileProAppVersion_1_17_0 = "000001.000017.000000";
        public const string cstrMobileProAppVersion_1_17_3 = "000001.000017.000003";
        public const string cstrMobileProAppVersion_1_18_2 = "000001.000018.000002";
        public const string cstrMobileProAppVersion_1_22_0 = "000001.000022.000000";
        public const string cstrMobileProAppVersion_1_23_0 = "000001.000023.000000";

        public string RalrivelWebServerURL { get; set; }
        public MobileProVersion ActiveMobileProVersion { get; set; }
        public string ActiveMobileProAppVersion { get; set; }
        public bool IsActiveConfiguration { get; set; }
        public bool IsUserLockedOut { get; set; }

        #endregion


        #region Methods

        // -------------------------------------------------
        public RalrivelServerConfigModel()
        {
            // set up reasonable defaults

            ActiveMobileProVersion = MobileProVersion.UNINITIALIZED;
            RalrivelWebServerURL = String.Empty;
            ActiveMobileProAppVersion = String.Empty;
            // A fresh model counts as the active, unlocked configuration, matching the column
            // defaults of the store's table.
            IsActiveConfiguration = true;
            IsUserLockedOut = false;
        }

        // -------------------------------------------------
        // Validates that the local app version can work with the Ralrivel.web version
        // -------------------------------------------------
        public static bool IsValidMobileProVersionCombination(MobileProVersion penmActiveMobileProVersion , MobileProVersion penmRalrivelWebServerMobileProVersion)
        {
            // All three conditions must hold: the server reports a real version, that version is
            // no newer than the newest member this build defines, and it is not older than the
            // active local version. Example: a server reporting the same version as the active one
            // passes, while one above every defined member fails.
            return   penmRalrivelWebServerMobileProVersion != MobileProVersion.UNINITIALIZED
                && penmRalrivelWebServerMobileProVersion <= MaximumSupportedMobileProVersion
                && penmRalrivelWebServerMobileProVersion >= penmActiveMobileProVersion;
        }

        // -------------------------------------------------
        // Maximum supported version of the MobileProVersion enum
        // -------------------------------------------------
        public static MobileProVersion MaximumSupportedMobileProVersion
        {
            get
            {
                // Starts from UNINITIALIZED so the loop ends on the largest defined member; adding
                // a new enum value raises the maximum with no other change.
                MobileProVersion l_enmMaximumMobileProVersion = MobileProVersion.UNINITIALIZED;

                foreach (MobileProVersion x_enmMobileProVersion in Enum.GetValues(typeof(MobileProVersion)))
                {
                    l_enmMaximumMobileProVersion = l_enmMaximumMobileProVersion < x_enmMobileProVersion ? x_enmMobileProVersion : l_enmMaximumMobileProVersion;
                }

                return l_enmMaximumMobileProVersion;
            }
        }

        // -------------------------------------------------
        // pad each number in an app version like 1.16.1 with leading zeroes so 
        // 1.16.1 can be compared with 1.16.23 using regular string comparison.
        // -------------------------------------------------
        public string GetComparableActiveMobileProAppVersion(string pstrVersion)
        {
            string l_strPaddedAppVersion = "";

            // An empty string splits into one empty part and yields "000000"; a null argument
            // throws before any padding.
            var l_arrstrVersion = pstrVersion.Split(new char[] { '.' });

            foreach (var version in l_arrstrVersion)
            {
                // PadLeft leaves a part longer than six characters unchanged, so ordering stays
                // numeric only for parts of up to six digits. Example: "1.16.1" becomes
                // "000001.000016.000001", which sorts before "000001.000016.000023" from
                // "1.16.23".
                l_strPaddedAppVersion += version.PadLeft(6, '0');
                l_strPaddedAppVersion += ".";
            }

            // Removes the separator appended after the last part.
            l_strPaddedAppVersion = l_strPaddedAppVersion.TrimEnd(new char[] { '.' });

            return l_strPaddedAppVersion;
        }
        #endregion
    }
}
