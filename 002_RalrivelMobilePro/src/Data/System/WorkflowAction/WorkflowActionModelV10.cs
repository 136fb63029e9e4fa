/*
 * Holds one workflow action record as public fields, and each derived class adds fields on top of
 * its base: V16 adds an update expression, V18 adds a report name and an email template number,
 * and V22 adds a geocode flag. Two helpers read the mobile action text, which has the form
 * name(params). The first returns the part before the first "(". The second takes the text between
 * the parentheses and splits it with the Tokenize extension, passing ',' and '\\'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrivel.MobilePro.Core;

#pragma warning disable CS1591
namespace Ralrivel.MobilePro.Data.System.WorkflowAction
{
    public class WorkflowActionModelV10
    {
        public WorkflowActionModelV10()
        {
            
        }

        public string mstrWorkFlowActionID;

        public string mstrWorkFlowProcessCode;

        public string mstrActionName;

        public string mstrDisplayText;

        public WorkflowActionType menmActionType;

        public string mstrStatusCode;

        public string mstrNextStatusCode;

        public string mstrValidateFunctionName;

        public string mstrActionSubName;

        public string mstrPassword;

        public bool mblnRequireCertificate;

        public string mstrTransitionForm;

        public string mstrBatchTable;

        public DateTime mdatCreateDate;

        public DateTime mdatModifyDate;

        public bool mblnAllowTableTransition;

        public string mstrTableTransitionForm;

        public bool mblnMobileEnabled;

        public int mintDisplaySequence;

        public string mstrDescription;

        public bool mblnEnabled;

        public string mstrImageName;

        public string mstrFPMobileAction;

        public bool mblnChecklistEnabled;

        public string mstrWorkflowFENREBEXTransferName;

        public bool mblnRevertToPreviousStatus;

        public bool mblnMultiSourceWorkflowAction;

        public int mintProcessMultipleMaxRecords;

        public string mstrReasonCodeFieldName;

        public string mstrNotesFieldName;

        public bool mblnIsCore;

        public bool mblnIsActive;

        public bool mblnIsCustomized;

        public bool mblnSecurityAllowModify;

        public bool mblnSecurityAllowDelete;

        public bool mblnInvalidated;

        /// <summary>
        /// Will parse the MobileProAction string without ()s
        /// </summary>
        /// <returns></returns>
        public string MobileProActionSub()
        {
            // Starts from the whole text, so null, whitespace, or text missing "(" or ")" comes
            // back unchanged; for "Approve(a,b)" the result is "Approve".
            var retActionSub = mstrFPMobileAction;

            if (!string.IsNullOrWhiteSpace(mstrFPMobileAction)
                && mstrFPMobileAction.Contains("(")
                && mstrFPMobileAction.Contains(")"))
                retActionSub = mstrFPMobileAction.Substring(0, mstrFPMobileAction.IndexOf("("));

            return retActionSub;
        }

        /// <summary>
        /// Returns a List<string> of an action optional parameters
        /// </summary>
        /// <returns></returns>
        public List<string> MobileProActionSubOptionalParameters()
        {
            // Returns null rather than an empty list when no parameter part exists, so callers
            // must check for null.
            List<string> retOptionalParams = null;
            // Unlike MobileProActionSub, this needs ")" to be the last character; text such as
            // "Approve(a) x" yields null here but still gives "Approve" there.
            if (!string.IsNullOrWhiteSpace(mstrFPMobileAction)
                && mstrFPMobileAction.Contains("(")
                && mstrFPMobileAction.EndsWith(")"))
            {
                // Slices from just after the first "(" to the first ")"; for "Approve(a,b)" the
                // start is 7+1=8 and the length is 11-8=3, giving "a,b".
                var strOptionalParam = mstrFPMobileAction.Substring(mstrFPMobileAction.IndexOf("(") + 1,
                                                                    mstrFPMobileAction.IndexOf(")") - (mstrFPMobileAction.IndexOf("(") + 1));
                retOptionalParams = new List<string>();

                // Each token is copied in order into the new list, so the result keeps the
                // parameter order written in the text.
                var tokenizedOptionalParams = strOptionalParam.Tokenize(',', '\\');
                foreach (var s in tokenizedOptionalParams)
                    retOptionalParams.Add(s);
            }

            return retOptionalParams;
        }
    }

    public class WorkflowActionModelV16 : WorkflowActionModelV10
    {
        public WorkflowActionModelV16() : base()
        {
            
        }

        public string mstrWorkflowUpdateExpression;
    }

    public class WorkflowActionModelV18 : WorkflowActionModelV16
    {
        public WorkflowActionModelV18() : base()
        {
            
        }

        public string mstrReportName;

        public int mintEmailTemplate;
    }

    public class WorkflowActionModelV22 : WorkflowActionModelV18
    {
        public WorkflowActionModelV22() : base()
        {
            
        }

        public bool mblnGeocode;
    }
}
