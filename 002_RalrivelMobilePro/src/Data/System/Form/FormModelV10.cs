    /*
     * Holds one form's definition as a bag of public fields with no behavior, so whatever fills it
     * sets each field directly and nothing here checks them. Fields left unset stay at their
     * defaults: strings null, bools false, ints zero and dates DateTime.MinValue. FormModelV13
     * inherits every field and adds one, so code that takes a FormModelV10 can also be given a
     * FormModelV13.
     */
    using Ralrivel.MobilePro.Core;
    using System;

    namespace Ralrivel.MobilePro.Data.System.Form
    {
        public class FormModelV10
        {
            public Guid mguidID;
            public string mstrFormName;
            public string mstrApplication;
            public int mintWidth;
            public string mstrTitle;
            public string mstrBaseTable;
            public string mstrUpdateTable;
            public string mstrIDField;
            public string mstrLinkField;
            public int mintRows;
            public string mstrAlign;
            public string mstrUpdateExpression;
            public string mstrDeleteProcedure;
            public string mstrInitialMode;
            public string mstrWorkFlowProcessCode;
            public bool mblnAllowAdd;
            public bool mblnAllowModify;
            public bool mblnAllowDelete;
            /// <summary>
            /// Dates are value types, so an unset date reads as DateTime.MinValue rather than null.
            /// </summary>
            public DateTime mdatCreateDate;
            public DateTime mdatModifyDate;
            public string mstrTitleField;
            public string mstrReportName;
            public int mintMobileObjectType;
            public string mstrTimeZoneField;
            public bool mblnDefaultFirstRecord;
            public string mstrHelpURL;
            public int mintFormFieldLayoutMode;
            public string mstrWebResourceUri;
            public string mstrEntity;
            public string mstrCodeBehindAssembly;
            public string mstrDesignNotes;
            public string mstrApplicationFeatureActiveMode;
            public bool mblnAllowReminders;
            public string mstrClientType;
            public bool mblnFormFeatureIsActive;
            public bool mblnIsCore;
            public bool mblnIsActive;
            public bool mblnIsCustomized;
            public string mstrWorkFlowStatusField;
            /// <summary>
            /// These security flags are separate fields beside the mblnAllow flags above, and
            /// nothing in this class combines the two sets.
            /// </summary>
            public bool mblnSecurityAllowAdd;
            public bool mblnSecurityAllowDelete;
            public bool mblnSecurityAllowModify;
            public bool mblnSecurityAllowRead;
            public bool mblnSecurityAllowTabs;
            public bool mblnSecurityApplySessionFilter;
            public string mstrDependentEntities;
        }

        /// <summary>
        /// Adds only mstrWorkflowExpression; an instance still carries every field of FormModelV10.
        /// </summary>
        public class FormModelV13 : FormModelV10
        {
            public string mstrWorkflowExpression;
        }
    }
