using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomLabel;
using Ralrivel.MobilePro.UI.Toolkit.CustomMap;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.LabelFormFieldView;
using Ralrivel.MobilePro.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.MapFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapFormFieldViewV10 : FormFieldViewV10
    {
        // Local attributes
        private Position mmapPosition;
        /// <summary>
        /// Starts as null, so setting null or the same text first counts as no change and leaves
        /// the map as it is.
        /// </summary>
        private string mstrMapFieldValue = null;
        private string mstrAddress;

        #region Constructor
        public MapFormFieldViewV10()
		{
			InitializeComponent();
        }
        #endregion

        #region Virtual functions
        public override void Initialize(SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
        {
            // Initialize base
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
        }
        #endregion

        #region Overriden functions
        protected override string DisplayValueString
        {
            get
            {
                // If value is set or address has text
                if (!IsValueNull() || !string.IsNullOrEmpty(mstrAddress))
                    // Return address
                    return mstrAddress;
                // Return nothing
                else return null;
            }
            // The pin is drawn without awaiting it. Errors from geocoding and rendering are
            // handled inside RenderPinOnMap, not here.
            set
            {
                // Check value has changed
                if (mstrMapFieldValue != value)
                {
                    // Re initialize
                    mmapPosition = new Position();
                    // Clearing the address first means the label never shows the previous value's
                    // address while the new one is processed.
                    mstrAddress = "";

                    // Store value
                    mstrMapFieldValue = value;

                    // Show extracted value
                    xxamFormFieldReadonlyValueLabel.Text = mstrAddress;

                    // If value contains no text
                    if (string.IsNullOrEmpty(value))
                        // Remove pins from map
                        xxamFormFieldCustomMapV10.RemoveMapPins(CUSTOMMAPPINTYPE.DEFAULT, true);

                    // Otherwise
                    else
                    {
                        // Extract lat, lon and address from value
                        ExtractLatLonAddressFromValue(value);

                        // Show extracted address
                        xxamFormFieldReadonlyValueLabel.Text = mstrAddress;

                        // Render pin on map
                        Device.BeginInvokeOnMainThread(async () => await RenderPinOnMap());
                    }
                }
            }
        }
        #endregion

        #region Local functions
        /// <summary>
        /// Splits a value of the form "lat;lon;address", for example "51.5;-0.12;High St;Unit 4"
        /// gives 51.5, -0.12 and "High St;Unit 4". Values with fewer than two semicolons, or whose
        /// lat or lon is not a number in the server's format, become the address unchanged.
        /// </summary>
        private void ExtractLatLonAddressFromValue(string pstrFieldValue)
        {
            // Define variables
            string strLat;
            string strLon;
            string strExtractedFieldValue = pstrFieldValue;

            // Check value contains lat and lon
            if (strExtractedFieldValue.Count(x => x == ';') >= 2)
            {
                // Extract lat from value
                strLat = strExtractedFieldValue.Substring(0, strExtractedFieldValue.IndexOf(";"));
                // Dropping the text plus its separator leaves the next part at index 0, so
                // IndexOf(";") then finds the end of lon.
                strExtractedFieldValue = strExtractedFieldValue.Remove(0, strLat.Length + 1);

                // Extract lon from value
                strLon = strExtractedFieldValue.Substring(0, strExtractedFieldValue.IndexOf(";"));
                // Only the first two semicolons are separators, so any later ones stay part of the
                // address.
                strExtractedFieldValue = strExtractedFieldValue.Remove(0, strLon.Length + 1);

                // If lat and lon are numbers
                if (double.TryParse(strLat, NumberStyles.Float, FENREBEXRecordXmlNode.csysCurrentServerCultureInfo, out double dblLat)
                    && double.TryParse(strLon, NumberStyles.Float, FENREBEXRecordXmlNode.csysCurrentServerCultureInfo, out double dblLon))
                {
                    // Store extracted values
                    mmapPosition = new Position(dblLat, dblLon);
                    mstrAddress = strExtractedFieldValue;
                }
                else
                {
                    // Store address
                    mstrAddress = pstrFieldValue;
                }
            }
            // Otherwise
            else
            {
                // Store address
                mstrAddress = pstrFieldValue;
            }
        }

        /// <summary>
        /// Uses stored coordinates, or geocodes the address when there are none. On no result or
        /// any exception the default pins are removed, so the map is never left showing an older
        /// pin.
        /// </summary>
        private async Task RenderPinOnMap()
        {
            // Define variables
            Geocoder gcoder = new Geocoder();
            List<Position> gpositionsList = new List<Position>();

            // Latitude 0 stands for "no position", because a fresh Position has latitude 0. A
            // stored latitude of exactly 0 is treated the same way, and the address is geocoded
            // instead.
            try
            {
                // If no lat or lon has been extracted from field value
                if (mmapPosition.Latitude == 0)
                {
                    // Get positions for address
                    gpositionsList = (await gcoder.GetPositionsForAddressAsync(mstrAddress)).ToList();

                    // Store the first position returned for the address, if any
                    mmapPosition = gpositionsList.Count > 0 ? gpositionsList.First() : mmapPosition;
                }

                // If a position has returned from address
                if (mmapPosition.Latitude != 0)
                {
                    // Define variables
                    CUSTOMMAPPINTYPE emapPinType;

                    // Determine which type of address to render
                    switch (ActiveSystemFormPageV10.msqlFormModelV10.mstrEntity)
                    {
                        // Entity names are matched case-sensitively. Any other name gets the
                        // default pin.
                        case "Appointment":

                            // Store type of pin
                            emapPinType = CUSTOMMAPPINTYPE.APPOINTMENT;

                            // Exit switch
                            break;

                        case "Incident":

                            // Store type of pin
                            emapPinType = CUSTOMMAPPINTYPE.INCIDENT;

                            // Exit switch
                            break;
                        default:

                            // Store type of pin
                            emapPinType = CUSTOMMAPPINTYPE.DEFAULT;

                            // Exit switch
                            break;
                    }

                    await xxamFormFieldCustomMapV10.RenderPinOnMap(emapPinType, true, mstrAddress, mmapPosition, true, 14);
                }
                // Otherwise
                else
                {
                    // Remove pins from map
                    xxamFormFieldCustomMapV10.RemoveMapPins(CUSTOMMAPPINTYPE.DEFAULT, true);
                }
            }
            catch (Exception ex)
            {
                // Remove pins from map
                xxamFormFieldCustomMapV10.RemoveMapPins(CUSTOMMAPPINTYPE.DEFAULT, true);

                // Log error
                ErrorLogger.LogError(ErrorSeverity.Error, "Failed to render pin on the map for address '" + mstrAddress + "'.", ex, StatusMessageType.Generic, null);
            }
        }
        #endregion

        #region Event Handlers
        private void XxamFormFieldCustomMapV10_MapClicked(object sender, MapClickedEventArgs e)
        {
            // Failures here show a dialogue to the user, while pin rendering errors are only
            // logged.
            try
            {
                // If map clicks are enabled
                if (((CustomMapV10)sender).mblnMapClickedEnabled)
                {
                    // Creating centre page config object
                    CenterPageConfigV10 sqlCenterPageConfigV10 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
                    sqlCenterPageConfigV10.Type = CenterPageType.EXTERNALAPP;
                    // The location sent is the address text, not the coordinates, so the external
                    // app resolves it again on its own.
                    sqlCenterPageConfigV10.URL = "Target=Map|NavigationMode=None|Location=" + mstrAddress;
                    // The message key must match the one the main detail page subscribes to, or
                    // nothing opens.
                    MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", sqlCenterPageConfigV10);
                }
            }
            catch (Exception ex)
            {
                // Log error
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error opening native map app for location '" + mstrAddress + "'", ex, StatusMessageType.Generic);
            }
        }
        #endregion
    }
}
