/*
 * Builds instances of versioned classes, whose names end in V and a two-digit number, choosing the
 * highest version present up to the active mobile version. Callers pass a type, a generic argument
 * or an assembly-and-type string, and every creation overload ends in the (Type, version)
 * overload. That overload strips the digits and checks the requested number against the active and
 * maximum supported versions. It then counts downward, looking for a class with each number in the
 * requested type's assembly. The default overloads take the active version from MobileProApp's
 * server config, and the string overload resolves the type by reflection first.
 */
using Ralrivel.MobilePro.Utilities;
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Core
{
    public class MobileProVersionFactory
    {



        public static T CreateVersionedObject<T>()
        {
            // Falls back to version 10 when no config is loaded or its version is UNINITIALIZED; the
            // untyped overload below instead falls back when there is no active client profile.
            return (T)CreateVersionedObject(typeof(T), MobileProApp.Instance.msqlRalrivelServerConfigModel != null && MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion != Data.MobileProVersion.UNINITIALIZED ? MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion : Data.MobileProVersion.TEN);
        }


        public static object CreateVersionedObject(Type psysObjectType)
        {
            return CreateVersionedObject(psysObjectType, MobileProApp.Instance.msqlRalrivelServerConfigModel != null && MobileProApp.Instance.HasActiveClientProfile() ? MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion : Data.MobileProVersion.TEN);
        }


        public static T CreateVersionedObject<T>(Data.MobileProVersion penmActiveMobileProVersion)
        {
            // The cast assumes the created class is T or derives from it, as
            // RalrivelServerAuthenticateUserResultV19 derives from V17 and V10.
            return (T)CreateVersionedObject(typeof(T), penmActiveMobileProVersion);
        }


        public static object CreateVersionedObject(Type psysObjectType, Data.MobileProVersion penmActiveMobileProVersion)
        {
            object psysObject = null;

            // Strips only trailing digits, so "Ns.FooV17" gives the base "Ns.FooV", and each
            // candidate below appends a number to it.
            string strClassNameBase = psysObjectType.FullName.TrimEnd(new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });

            int intClassVersionRequested;
            int intActiveMobileProVersion;

            try
            {
                // Parses the requested type's own number. A failure here, or either check below,
                // is rethrown as the inner exception of the MobileProException built in the catch.
                intClassVersionRequested = VersionedObjectVersionNumber(psysObjectType);
                // Example: requesting FooV19 while the active version is 17 throws here.
                if (intClassVersionRequested > (intActiveMobileProVersion = (int)penmActiveMobileProVersion))
                {
                    throw new Exception("Invalid requested version (" + intClassVersionRequested + ") of GetVersionedObject<" + psysObjectType.FullName + "> for active MobileProVersion " + intActiveMobileProVersion);
                }
                else if (intClassVersionRequested > (int)Data.RalrivelServerConfigModel.MaximumSupportedMobileProVersion)
                {
                    throw new Exception("Invalid requested version (" + intClassVersionRequested + ") of GetVersionedObject<" + psysObjectType.FullName + "> for maximum supported MobileProVersion " + ((int)Data.RalrivelServerConfigModel.MaximumSupportedMobileProVersion));
                }

                // Counts down from the active version. With active 19 and classes FooV10 and
                // FooV17, the lookups for 19 and 18 fail and FooV17 is created. If no name matches
                // down to 1, the loop stops at 0 and null is returned.
                while ((intActiveMobileProVersion = (int)penmActiveMobileProVersion) != 0)
                {
                    // Looks the name up in the assembly that defines the requested type.
                    if (psysObjectType.Assembly.GetType(strClassNameBase + (intActiveMobileProVersion).ToString()) != null)
                    {
                        // Activator.CreateInstance needs a public parameterless constructor on the
                        // chosen class.
                        psysObject = Activator.CreateInstance(psysObjectType.Assembly.GetType(strClassNameBase + (intActiveMobileProVersion).ToString()));
                        break;
                    }
                    else
                    {
                        penmActiveMobileProVersion--;
                    }
                }
            }
            catch (Exception psysException)
            {
                throw new MobileProException("Error Creating Versioned Object <" + psysObjectType.FullName + ">", psysException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }


            return psysObject;
        }


        /// <summary>
        /// Checks the runtime type of the object, so a FooV10 instance checked against version 17
        /// throws. This plain Exception is not wrapped in a MobileProException.
        /// </summary>
        public static void ValidateVersionNumberGreaterOrEqual(Object psysObject, Data.MobileProVersion penmVersion)
        {
            int intClassVersionRequested = MobileProVersionFactory.VersionedObjectVersionNumber(psysObject.GetType());
            if (intClassVersionRequested < ((int)penmVersion))
            {
                throw new Exception("'" + psysObject.GetType().FullName + " at MobileProVersion " + intClassVersionRequested + " encountered but only versions " + ((int)penmVersion) + " or higher are permitted.");
            }

        }



        /// <summary>
        /// Scans backward from the third-to-last character down to index 2 for any 'V'. Once one is
        /// found, only the last two characters are parsed, so "Ns.FooV17" gives 17, while a
        /// single-digit suffix such as "FooV9" makes int.Parse fail. The 'V' need not sit right
        /// before the digits. With no 'V', the not-found error is raised inside the try and is
        /// wrapped again by the catch.
        /// </summary>
        public static int VersionedObjectVersionNumber(Type psysObjectType)
        {
            int intVersionNumber = -1;
            int i = 2;
            int intLength = psysObjectType.FullName.Length;

            try
            {
                for (; intLength > i + 2; i++)
                {
                    if (psysObjectType.FullName[intLength - i - 1] == 'V')
                    {
                        intVersionNumber = (int.Parse(psysObjectType.FullName.Substring(intLength - 2)));
                        break;
                    }
                }

                if (intVersionNumber == -1)
                {
                    throw new MobileProException("Trailing Version number (classV##) in Type name <" + psysObjectType.FullName + "> not found", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
            }
            catch (Exception psysException)
            {
                throw new MobileProException("Error extracting Versioned Object Version Number <" + psysObjectType.FullName + ">", psysException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            return intVersionNumber;
        }


        /// <summary>
        /// Resolves an "Assembly|Type", "Ralrivel.MobilePro.Type" or "Assembly.Type" string to a
        /// type, then creates its versioned counterpart.
        /// </summary>
        public static object CreateVersionedObject(string pstrCustomAssembly)
        {
            try
            {
                // The version is read from two trailing digits, so a name ending "V1" becomes
                // "V10"; for example, "Asm|PageV1" becomes "Asm|PageV10".
                if (pstrCustomAssembly.EndsWith("V1"))
                {
                    pstrCustomAssembly = pstrCustomAssembly + "0";
                }

                string strLoadAssembly;
                string strType;

                // "Asm|PageV10" loads assembly "Asm", and the type name is prefixed with the
                // assembly name below, giving "Asm.PageV10".
                if (pstrCustomAssembly.Contains("|"))
                {
                    strLoadAssembly = pstrCustomAssembly.Split('|')[0];
                    strType = pstrCustomAssembly.Split('|')[1];
                }
                else if (pstrCustomAssembly.StartsWith("Ralrivel.MobilePro.", StringComparison.OrdinalIgnoreCase))
                {
                    // "Ralrivel.MobilePro.Forms.PageV10" gives assembly "Ralrivel.MobilePro" and
                    // type "Forms.PageV10", which is recombined into the full name below.
                    strLoadAssembly = "Ralrivel.MobilePro";
                    strType = pstrCustomAssembly.Replace("Ralrivel.MobilePro.", "");
                }
                else if (pstrCustomAssembly.Contains("."))
                {
                    // "Asm.PageV10" gives "Asm" and "PageV10"; only the first two dot-separated
                    // segments are read.
                    strLoadAssembly = pstrCustomAssembly.Split('.')[0];
                    strType = pstrCustomAssembly.Split('.')[1];
                }
                else
                {
                    throw new Exception("Invalid custom page assembly defined for page. '" + pstrCustomAssembly + "'");
                }

                System.Reflection.Assembly psyAssembly = Assembly.Load(strLoadAssembly);
                // Passing true makes a missing type throw instead of returning null. The type then
                // goes through the untyped overload, so the active version, or TEN when there is
                // no client profile, decides which class is built.
                Type psysType = psyAssembly.GetType(string.Format("{0}.{1}", strLoadAssembly, strType), true);
                return MobileProVersionFactory.CreateVersionedObject(psysType);
            }
            catch (Exception psysException)
            {
                // Every failure, including a bad string or a missing type, surfaces as one
                // MobileProException whose text names the app store for the current platform.
                throw new MobileProException("Failed to load custom code behind assembly " + pstrCustomAssembly + ". Ensure you have the latest Mobile Pro version from the " + ((Device.RuntimePlatform == "iOS") ? "Apple App Store " : "Google Play Store"), "Failed to load custom code behind assembly " + pstrCustomAssembly + ". Ensure you have the latest Mobile Pro version from the " + ((Device.RuntimePlatform == "iOS") ? "Apple App Store. " : "Google Play Store. ") + "Ralrivel administrators please ensure that Form and Table 'Assembly' metadata only references MobilePro assemblies, not Ralrivel portal assemblies.", psysException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }
    }


}
