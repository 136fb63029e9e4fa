/*
 * Runs one workflow action against a record's field dictionary, and separately shows toast
 * messages one at a time. Initialize stores the action, the process and the record fields, and may
 * create a script object that shares the same dictionary. Do_Workflow stores the transaction and
 * then, for Transition or Action entries, runs four steps in order: the exit actions of the
 * current status, the status update and marker fields, the action's own script method, and the
 * enter actions of the next status. A pass with uncommitted data fetches and caches both action
 * lists and writes the marker fields, and a committed pass reuses those lists and removes the
 * fields. ToastControlV10 renders the first toast at once, queues the rest, and drains the queue
 * with a repeating UI timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.UI.Toolkit.WorkflowManager
{
    /// <summary>
    /// Holds the state for one workflow action; Initialize must run before Do_Workflow, because
    /// Do_Transition reads the models, the store and the dictionary that Initialize sets.
    /// </summary>
    public class WorkflowManagerV10
    {
        /// <summary>
        /// Protected so WorkflowManagerV22 can cast it to the V22 model and read its geocode flag
        /// and report name.
        /// </summary>
        protected Data.System.WorkflowAction.WorkflowActionModelV10 msqlWorkflowActionModelV10;
        private Data.System.WorkflowAction.WorkflowActionStoreV10 msqlWorkflowActionStoreV10;

        /// <summary>
        /// Exit actions of the current status. This stays null until the first uncommitted pass and
        /// is then reused, so a later committed pass runs the same list without querying again.
        /// </summary>
        List<Data.System.WorkflowAction.WorkflowActionModelV10> mlstOnExitWorkflowActionModelV10s;
        /// <summary>
        /// Enter actions of the next status, cached the same way as the exit list.
        /// </summary>
        List<Data.System.WorkflowAction.WorkflowActionModelV10> mlstOnEnterWorkflowActionModelV10s;
        private Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 msqlMobileProSqliteTransactionV10;

        /// <summary>
        /// Null before the first Do_Workflow call, and replaced on every call.
        /// </summary>
        public Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 CurrentWorkflowTransaction => msqlMobileProSqliteTransactionV10;

        /// <summary>
        /// The same instance is handed to the script object, so fields added, changed or removed
        /// here are seen by the script as well.
        /// </summary>
        private Data.DynamicTable.DynamicTableRecordV10 mdicDynamicTableFieldV10s;
        private Data.System.WorkflowProcess.WorkflowProcessModelV10 msqlWorkflowProcessModelV10;
        /// <summary>
        /// Null when the process has no mobile script or the created object is not a
        /// StandardWorkflowV10; ExecuteCustomCodeRunMethod then does nothing.
        /// </summary>
        private Toolkit.StandardWorkflow.StandardWorkflowV10 mfptCodeBehindScript;
        public string Entity
        {
            get {
                // Null until Initialize has supplied a process model.
                if (msqlWorkflowProcessModelV10 == null) return null;
                return msqlWorkflowProcessModelV10.mstrEntity;
            }
        }        
        /// <summary>
        /// psqlWorkflowProcessModelV10 must not be null, because its script name is read right
        /// away. The script object is created only once, so a repeated Initialize keeps the first
        /// script, which still points at the earlier dictionary and page.
        /// </summary>
        public void Initialize(Data.System.WorkflowAction.WorkflowActionModelV10 psqlWorkflowActionModelV10, Data.System.WorkflowProcess.WorkflowProcessModelV10 psqlWorkflowProcessModelV10, Data.DynamicTable.DynamicTableRecordV10 pdictRecordData, Pages.CenterPage.CenterPageV10 pfptBusinessObject)
        {
        
            msqlWorkflowActionModelV10 = psqlWorkflowActionModelV10;
            mdicDynamicTableFieldV10s = pdictRecordData;
            msqlWorkflowProcessModelV10 = psqlWorkflowProcessModelV10;
            // A new store is created on each call; the cached action lists are not cleared here.
            msqlWorkflowActionStoreV10 = Core.MobileProVersionFactory.CreateVersionedObject<Data.System.WorkflowAction.WorkflowActionStoreV10>();
            if (!String.IsNullOrWhiteSpace(msqlWorkflowProcessModelV10.mstrMobileScript) && mfptCodeBehindScript == null) InititializeCustomCode(pfptBusinessObject);
        }

        
        /// <summary>
        /// Only Transition and Action entries do any work; other action types just store the
        /// transaction. The catch rethrows the exception unchanged, so a status mismatch from
        /// UpdateWorkflowStatusCode reaches the caller.
        /// </summary>
        public void Do_Workflow(bool pblnDataCommitted, Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {            
            // Stored before the type check, so CurrentWorkflowTransaction reflects this call even
            // when no action runs.
            msqlMobileProSqliteTransactionV10 = psqlMobileProSqliteTransactionV10;
            try
            {
                if (msqlWorkflowActionModelV10 != null)
                {                    
                    if (msqlWorkflowActionModelV10.menmActionType == Data.System.WorkflowAction.WorkflowActionType.Transition  || msqlWorkflowActionModelV10.menmActionType == Data.System.WorkflowAction.WorkflowActionType.Action)
                        Do_Transition(pblnDataCommitted);
                }                
            }
            catch {
                throw;
            }
        }        
        /// <summary>
        /// The order is: exit scripts, then the status change and marker fields, then the action's
        /// script, then the enter scripts. Exit scripts therefore see the old status in the
        /// dictionary, and enter scripts see the new one.
        /// </summary>
        private void Do_Transition(bool pblnEntityDataIsCommitted)
        {                
            // The exit list is looked up by the current status code, while the enter list below is
            // looked up by the next status code. Both are fetched only on an uncommitted pass.
            if (mlstOnExitWorkflowActionModelV10s == null && !pblnEntityDataIsCommitted) 
                mlstOnExitWorkflowActionModelV10s = msqlWorkflowActionStoreV10.FetchStatusExitActions(msqlMobileProSqliteTransactionV10, msqlWorkflowProcessModelV10.mstrWorkFlowProcessCode, msqlWorkflowActionModelV10.mstrStatusCode);
            if (mlstOnEnterWorkflowActionModelV10s == null && !pblnEntityDataIsCommitted)
                mlstOnEnterWorkflowActionModelV10s = msqlWorkflowActionStoreV10.FetchStatusEnterActions(msqlMobileProSqliteTransactionV10, msqlWorkflowProcessModelV10.mstrWorkFlowProcessCode, msqlWorkflowActionModelV10.mstrNextStatusCode);            

            foreach (var wfa in mlstOnExitWorkflowActionModelV10s)
            {
                // Entries without a mobile action are skipped; MobileProActionSub supplies the
                // name passed to the script's Run method.
                if(!String.IsNullOrWhiteSpace(wfa.mstrFPMobileAction)) ExecuteCustomCodeRunMethod(wfa.MobileProActionSub(), wfa.MobileProActionSubOptionalParameters(), pblnEntityDataIsCommitted);
            }            
            // On an uncommitted pass the status and marker fields are written; on a committed pass
            // the same markers are removed, so they do not stay in the record dictionary
            // afterwards.
            if (!pblnEntityDataIsCommitted)
            {
                // Action entries leave the status unchanged; only Transition entries move it. A
                // mismatch throws here, after the exit scripts have already run but before any
                // marker field is written.
                if (msqlWorkflowActionModelV10.menmActionType != Data.System.WorkflowAction.WorkflowActionType.Action) UpdateWorkflowStatusCode();
                AddWorkflowRelatedNodesToFieldsDictionary(msqlWorkflowActionModelV10.mstrActionName);
                
            }
            else RemoveWorkflowRelatedNodesFromFieldsDictionary();

            // The action's own script runs after the status change; on a committed pass it runs
            // after the markers have been removed.
            if (!String.IsNullOrWhiteSpace(msqlWorkflowActionModelV10.mstrFPMobileAction)) ExecuteCustomCodeRunMethod(msqlWorkflowActionModelV10.MobileProActionSub(), msqlWorkflowActionModelV10.MobileProActionSubOptionalParameters(), pblnEntityDataIsCommitted);

            foreach (var wfa in mlstOnEnterWorkflowActionModelV10s)
            {
                if (!String.IsNullOrWhiteSpace(wfa.mstrFPMobileAction)) ExecuteCustomCodeRunMethod(wfa.MobileProActionSub(), wfa.MobileProActionSubOptionalParameters(), pblnEntityDataIsCommitted);
            }
        }        

        /// <summary>
        /// Each marker is upserted: an existing node is overwritten, otherwise a new node is
        /// created through the factory and added. Every node gets mblnSaveToSqliteDB false.
        /// </summary>
        private void AddWorkflowRelatedNodesToFieldsDictionary(String pstrWFActionName)
        {
            Data.DynamicTable.DynamicTableFieldV10 lfptFieldCodeNode;
            if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowProcessAction"))
            {
                mdicDynamicTableFieldV10s["FENREBEXWorkflowProcessAction"].ValueString = pstrWFActionName;
                mdicDynamicTableFieldV10s["FENREBEXWorkflowProcessAction"].mblnSaveToSqliteDB = false;
            }
            else
            {
                lfptFieldCodeNode = Core.MobileProVersionFactory.CreateVersionedObject<Data.DynamicTable.DynamicTableFieldV10>();
                lfptFieldCodeNode.ValueString = pstrWFActionName;
                lfptFieldCodeNode.mblnSaveToSqliteDB = false;
                mdicDynamicTableFieldV10s.Add("FENREBEXWorkflowProcessAction", lfptFieldCodeNode);
            }

            if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowActionCompletedDateTime"))
            {
                mdicDynamicTableFieldV10s["FENREBEXWorkflowActionCompletedDateTime"].ValueDateTime = Utilities.SysUtils.SysUtilsV10.DateTimeNowHoursMinutesSecondsMilliseconds;
                mdicDynamicTableFieldV10s["FENREBEXWorkflowActionCompletedDateTime"].mblnSaveToSqliteDB = false;
            }
            else
            {
                lfptFieldCodeNode = Core.MobileProVersionFactory.CreateVersionedObject<Data.DynamicTable.DynamicTableFieldV10>();
                lfptFieldCodeNode.ValueDateTime = Utilities.SysUtils.SysUtilsV10.DateTimeNowHoursMinutesSecondsMilliseconds;
                lfptFieldCodeNode.mblnSaveToSqliteDB = false;
                mdicDynamicTableFieldV10s.Add("FENREBEXWorkflowActionCompletedDateTime", lfptFieldCodeNode);
            }
            if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowAdditionalInfo"))
            {
                // Reset to an empty string each time, which clears any text left over from an
                // earlier action.
                mdicDynamicTableFieldV10s["FENREBEXWorkflowAdditionalInfo"].ValueString = "";
                mdicDynamicTableFieldV10s["FENREBEXWorkflowAdditionalInfo"].mblnSaveToSqliteDB = false;
            }
            else
            {
                lfptFieldCodeNode = Core.MobileProVersionFactory.CreateVersionedObject<Data.DynamicTable.DynamicTableFieldV10>();
                lfptFieldCodeNode.ValueString = "";
                lfptFieldCodeNode.mblnSaveToSqliteDB = false;
                mdicDynamicTableFieldV10s.Add("FENREBEXWorkflowAdditionalInfo", lfptFieldCodeNode);
            }   
            // Geolocation fields are written only when the subclass enables geocoding and a
            // location has been set. Otherwise any existing latitude and longitude nodes keep
            // their old values.
            if (IsGeocodeEnabled() && mxamCurrentGeoLocation != null)  
            {
                double latitude = mxamCurrentGeoLocation.Latitude;
                double longitude = mxamCurrentGeoLocation.Longitude;
                if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowActionLongitude"))
                {
                    mdicDynamicTableFieldV10s["FENREBEXWorkflowActionLongitude"].ValueDouble = longitude;
                    mdicDynamicTableFieldV10s["FENREBEXWorkflowActionLongitude"].mblnSaveToSqliteDB = false;
                }
                else
                {
                    lfptFieldCodeNode = Core.MobileProVersionFactory.CreateVersionedObject<Data.DynamicTable.DynamicTableFieldV10>();                
                    lfptFieldCodeNode.ValueDouble = longitude;
                    lfptFieldCodeNode.mblnSaveToSqliteDB = false;
                    mdicDynamicTableFieldV10s.Add("FENREBEXWorkflowActionLongitude", lfptFieldCodeNode);
                }
                if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowActionLatitude"))
                {
                    mdicDynamicTableFieldV10s["FENREBEXWorkflowActionLatitude"].ValueDouble = latitude;
                    mdicDynamicTableFieldV10s["FENREBEXWorkflowActionLatitude"].mblnSaveToSqliteDB = false;
                }
                else
                {
                    lfptFieldCodeNode = Core.MobileProVersionFactory.CreateVersionedObject<Data.DynamicTable.DynamicTableFieldV10>();
                    lfptFieldCodeNode.ValueDouble = latitude;
                    lfptFieldCodeNode.mblnSaveToSqliteDB = false;
                    mdicDynamicTableFieldV10s.Add("FENREBEXWorkflowActionLatitude", lfptFieldCodeNode);
                }
            }
            // The base class returns an empty name, so this field is added only by a subclass that
            // returns a non-empty report name.
            String reportName = GetWorkflowActionReportName();
            if (!String.IsNullOrEmpty(reportName))
            {
                if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowActionReportName"))
                {
                    mdicDynamicTableFieldV10s["FENREBEXWorkflowActionReportName"].ValueString = reportName;
                    mdicDynamicTableFieldV10s["FENREBEXWorkflowActionReportName"].mblnSaveToSqliteDB = false;
                }
                else
                {
                    lfptFieldCodeNode = Core.MobileProVersionFactory.CreateVersionedObject<Data.DynamicTable.DynamicTableFieldV10>();
                    lfptFieldCodeNode.ValueString = reportName;
                    lfptFieldCodeNode.mblnSaveToSqliteDB = false;
                    mdicDynamicTableFieldV10s.Add("FENREBEXWorkflowActionReportName", lfptFieldCodeNode);
                }
            }
        }

        /// <summary>
        /// Every key is checked first, so calling this with no markers present does nothing.
        /// Latitude and longitude are removed only while geocoding is enabled.
        /// </summary>
        private void RemoveWorkflowRelatedNodesFromFieldsDictionary()
        {
            if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowProcessAction")) mdicDynamicTableFieldV10s.Remove("FENREBEXWorkflowProcessAction");
            if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowActionCompletedDateTime")) mdicDynamicTableFieldV10s.Remove("FENREBEXWorkflowActionCompletedDateTime");
            if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowAdditionalInfo")) mdicDynamicTableFieldV10s.Remove("FENREBEXWorkflowAdditionalInfo");
            if (IsGeocodeEnabled())
            {
                if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowActionLongitude")) mdicDynamicTableFieldV10s.Remove("FENREBEXWorkflowActionLongitude");
                if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowActionLatitude")) mdicDynamicTableFieldV10s.Remove("FENREBEXWorkflowActionLatitude");
            }
            if (this.mdicDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowActionReportName")) mdicDynamicTableFieldV10s.Remove("FENREBEXWorkflowActionReportName");
        }

        /// <summary>
        /// When the dictionary has no status field, nothing changes and no error is raised.
        /// </summary>
        private void UpdateWorkflowStatusCode()
        {
            
            if (mdicDynamicTableFieldV10s.ContainsKey(msqlWorkflowProcessModelV10.mstrStatusField))
            {                
                // The comparison uses the current culture and ignores case. For example, a field
                // value "open" matches the status code "OPEN", and the field then receives the
                // next status code.
                if (mdicDynamicTableFieldV10s[msqlWorkflowProcessModelV10.mstrStatusField].ValueString.Equals(msqlWorkflowActionModelV10.mstrStatusCode, StringComparison.CurrentCultureIgnoreCase))
                {
                    mdicDynamicTableFieldV10s[msqlWorkflowProcessModelV10.mstrStatusField].ValueString = msqlWorkflowActionModelV10.mstrNextStatusCode;
                    // The new status code replaces the old one, and mblnSyncToRalrivel is cleared
                    // for the status field.
                    mdicDynamicTableFieldV10s[msqlWorkflowProcessModelV10.mstrStatusField].mblnSyncToRalrivel = false;                    
                }
                else
                {
                    // The closing hint depends on whether MOBILEPROSYNCERROROCCURRED holds 1: with
                    // 1 it asks the user to review the error, otherwise to try again.
                    string lstrErrorMsg = "The " + msqlWorkflowActionModelV10.mstrDisplayText + " Action cannot be run while the record is in " +
                        mdicDynamicTableFieldV10s[msqlWorkflowProcessModelV10.mstrStatusField].ValueString + " Status." +
                        (mdicDynamicTableFieldV10s["MOBILEPROSYNCERROROCCURRED"].ValueInt == 1 ? " Please close this transition form and review the error message." : " Please close this transition form and try again.");

                    // Throwing here ends Do_Transition, so no marker fields, action script or
                    // enter scripts run for this pass.
                    throw new Utilities.MobileProException(lstrErrorMsg, "The current status is no longer " + msqlWorkflowActionModelV10.mstrStatusCode + ".", Utilities.StatusMessageType.ServerSync, Utilities.MobileProExceptionDisplayType.DEFAULT);
                }
            }            
        }

        /// <summary>
        /// Creates the script object from the type name held in the process model. It then wires in
        /// a back reference, the shared field dictionary and the page, so the script works on the
        /// same record.
        /// </summary>
        private void InititializeCustomCode(UI.Pages.CenterPage.CenterPageV10 pfptBusinessObject)
        {
            if (!string.IsNullOrWhiteSpace(msqlWorkflowProcessModelV10.mstrMobileScript))
            {
                //- create the code object
                Object lobjClassObject;
                lobjClassObject = Core.MobileProVersionFactory.CreateVersionedObject(msqlWorkflowProcessModelV10.mstrMobileScript);
                // Any other object type is ignored, which leaves mfptCodeBehindScript null and
                // turns script calls into no-ops.
                if (lobjClassObject != null && lobjClassObject is Toolkit.StandardWorkflow.StandardWorkflowV10)
                {
                    mfptCodeBehindScript = lobjClassObject as Toolkit.StandardWorkflow.StandardWorkflowV10;
                    mfptCodeBehindScript.mfptWorkflowManagerV10 = this;
                    mfptCodeBehindScript.mdicDynamicTableFieldV10s = mdicDynamicTableFieldV10s;
                    mfptCodeBehindScript.mfptBusinessObjectCenterPageV10 = pfptBusinessObject;
                }
            }
        }

        /// <summary>
        /// Returns false when there is no script; otherwise it returns Run's result, which
        /// Do_Transition does not use.
        /// </summary>
        bool ExecuteCustomCodeRunMethod(String pstrActionName, List<string> plstOptionalParameters, bool pblnEntityDataIsCommitted)
        {   
            Boolean retVal = false;

            if (mfptCodeBehindScript != null)
            {
                retVal = mfptCodeBehindScript.Run(pstrActionName, plstOptionalParameters, pblnEntityDataIsCommitted);
            }
            return retVal;
        }

        /// <summary>
        /// Set by InitializeGeoStampingProperties or by the setter; null when permission is
        /// missing. It is read only when geocoding is enabled.
        /// </summary>
        private Xamarin.Essentials.Location mxamCurrentGeoLocation;
        public Xamarin.Essentials.Location CurrentGeoLocation 
        { 
            get { return mxamCurrentGeoLocation; } 
            set { mxamCurrentGeoLocation = value; } 
        }

        /// <summary>
        /// Needs to finish before Do_Workflow for the location to be stamped. With permission, it
        /// takes the last known location, which can itself be null. Without permission, it clears
        /// the location, asks the main tabbed page to request permission when that page exists, and
        /// tries once more.
        /// </summary>
        public async System.Threading.Tasks.Task InitializeGeoStampingProperties()
        {
            Utilities.GPSTracking.GPSTrackingV10 fptGPSTrackingV10 = Core.MobileProVersionFactory.CreateVersionedObject<Utilities.GPSTracking.GPSTrackingV10>();
            if (await fptGPSTrackingV10.GPSPermissionGranted())
            {
                mxamCurrentGeoLocation = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
            }
            else
            {
                mxamCurrentGeoLocation = null;
                if (MobileProApp.Instance.MobileProMainPageV10 != null && MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null) 
                {
                    await MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10.CheckAndRequestLocationPermission();
                    if (await fptGPSTrackingV10.GPSPermissionGranted())
                    {
                        mxamCurrentGeoLocation = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Geocoding is off in the base class; WorkflowManagerV22 reads it from the action model.
        /// </summary>
        public virtual Boolean IsGeocodeEnabled()
        {
            return false;
        }
        public virtual String GetWorkflowActionReportName()
        {
            return String.Empty;
        }
    }

    /// <summary>
    /// When the action model is not a WorkflowActionModelV22, the cast yields null and both
    /// overrides fall back to false and an empty name.
    /// </summary>
    public class WorkflowManagerV22 : WorkflowManagerV10
    {
        public override bool IsGeocodeEnabled()
        {
            Boolean retVal = false;
            Data.System.WorkflowAction.WorkflowActionModelV22 fptWorkflowActionModelV22 = msqlWorkflowActionModelV10 as Data.System.WorkflowAction.WorkflowActionModelV22;
            if (fptWorkflowActionModelV22 != null)
            {
                retVal = fptWorkflowActionModelV22.mblnGeocode;
            }
            return retVal;
        }

        public override string GetWorkflowActionReportName()
        {
            String retVal = String.Empty;
            Data.System.WorkflowAction.WorkflowActionModelV22 fptWorkflowActionModelV22 = msqlWorkflowActionModelV10 as Data.System.WorkflowAction.WorkflowActionModelV22;
            if (fptWorkflowActionModelV22 != null)
            {
                retVal = fptWorkflowActionModelV22.mstrReportName;
            }
            return retVal;
        }
    }
}

namespace Ralrivel.MobilePro.UI.Toolkit.ToastControl
{
    /// <summary>
    /// Shows one toast at a time. Each toast is displayed for 3000 ms, and the timer ticks every
    /// 5000 ms (3000 plus a 2000 ms gap) to show the next queued toast.
    /// </summary>
    public class ToastControlV10
    {
        public readonly object mobjToastLock = new object();
        const int cintToastDisplayDurationMilliSeconds = 3000;
        const int cintToastDelayDurationMilliSeconds = 2000;
        ConcurrentQueue<Tuple<String, Acr.UserDialogs.ToastPosition>> msysConcurrentQueue = new ConcurrentQueue<Tuple<String, Acr.UserDialogs.ToastPosition>>();
        /// <summary>
        /// Counts the toast on screen plus every queued toast; the timer keeps repeating while this
        /// is above zero.
        /// </summary>
        int mintNumberOfToasts = 0;

        public void ShowToast(Utilities.StatusInfo pfptStatusInfo, Acr.UserDialogs.ToastPosition penmToastPosition = Acr.UserDialogs.ToastPosition.Bottom)
        {
            Tuple<String, Acr.UserDialogs.ToastPosition> tplToastMessageAndPosition;
            // Captured before the timer starts. If the counter has changed when the timer fires,
            // pending toasts are dropped instead of being shown under a different profile.
            int intActiveClientProfileCounterAtTimerStart = MobileProApp.Instance.mintActiveClientProfileCounter;
            if (MobileProApp.Instance.HasActiveClientProfile())
            {
                // The setting is parsed as an ErrorSeverity and defaults to Error; a toast shows
                // only when the setting is at or above the message's severity. Enum.Parse throws
                // on a setting string that is not an ErrorSeverity name.
                if ((Utilities.ErrorSeverity)Enum.Parse(typeof(Utilities.ErrorSeverity), MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.NotificationErrorSeverity", Utilities.ErrorSeverity.Error.ToString())) >= pfptStatusInfo.menmStatusSeverity)
                {
                    bool blnIsToastsBeingDisplayed;
                    lock (mobjToastLock)
                    {
                        blnIsToastsBeingDisplayed = mintNumberOfToasts > 0;
                        // Deciding to render or queue and incrementing the count happen under one
                        // lock, so two callers cannot both see zero and render at the same time.
                        if (!blnIsToastsBeingDisplayed) RenderToastInUI(pfptStatusInfo.mstrStatusMessage, penmToastPosition);
                        else msysConcurrentQueue.Enqueue(new Tuple<String, Acr.UserDialogs.ToastPosition>(pfptStatusInfo.mstrStatusMessage, penmToastPosition));
                        mintNumberOfToasts++;   //- it is extremely important that the mintNumberOfToasts queue be exited out of the thread lock 
                    }
                    // Only the caller that found the count at zero starts the timer; later callers
                    // rely on that timer already running.
                    if (!blnIsToastsBeingDisplayed)
                    {
                        // Device.StartTimer repeats while the callback returns true. For example,
                        // with A, B and C sent together, A shows and the count is 3. At 5 s the
                        // count is 2 and B shows, at 10 s it is 1 and C shows, and at 15 s it
                        // reaches 0 and the timer stops.
                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(cintToastDisplayDurationMilliSeconds + cintToastDelayDurationMilliSeconds), () =>
                        {
                            lock (mobjToastLock)
                            {
                                if (intActiveClientProfileCounterAtTimerStart != MobileProApp.Instance.mintActiveClientProfileCounter)
                                {
                                    mintNumberOfToasts = 0;
                                    // The queue is replaced rather than drained, so the stale
                                    // messages are discarded together.
                                    msysConcurrentQueue = new ConcurrentQueue<Tuple<string, Acr.UserDialogs.ToastPosition>>();
                                }
                                else
                                {
                                    if (mintNumberOfToasts > 0) mintNumberOfToasts--;
                                    if (msysConcurrentQueue.TryDequeue(out tplToastMessageAndPosition))
                                    {
                                        RenderToastInUI(tplToastMessageAndPosition.Item1, tplToastMessageAndPosition.Item2);
                                    }
                                }
                                // Returning false stops this timer; the next ShowToast then finds
                                // the count at zero and starts a new one.
                                return mintNumberOfToasts > 0;
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Uses a dark gray background and the same 3000 ms display time that the timer interval is
        /// built from.
        /// </summary>
        private void RenderToastInUI(String pstrMessage, Acr.UserDialogs.ToastPosition penmToastPosition)
        {
            Acr.UserDialogs.ToastConfig fptToastConfig = new Acr.UserDialogs.ToastConfig(pstrMessage);
            fptToastConfig.SetDuration(cintToastDisplayDurationMilliSeconds);
            fptToastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(51, 51, 51));
            fptToastConfig.SetPosition(penmToastPosition);
            Acr.UserDialogs.UserDialogs.Instance.Toast(fptToastConfig);
        }

        /// <summary>
        /// After this reset, a running timer finds a zero count and an empty queue on its next
        /// tick, and stops without showing anything.
        /// </summary>
        public void ClearToastUIQueue()
        {
            lock (mobjToastLock)
            {
                //Clear any Toasts that maybe already in the queue and reset the count.
                mintNumberOfToasts = 0;
                msysConcurrentQueue = new ConcurrentQueue<Tuple<string, Acr.UserDialogs.ToastPosition>>();
            }
        }
    }
}
