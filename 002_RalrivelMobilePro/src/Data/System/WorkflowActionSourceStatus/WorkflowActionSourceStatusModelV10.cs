/*
 * Holds one workflow action source status record as plain public fields: identifying codes, action
 * name, status code, create and modify times, and core, active, customized and security flags,
 * with no logic or validation.
 */
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;
using Xamarin.Forms.Internals;


namespace Ralrivel.MobilePro.Data.System.WorkflowActionSourceStatus
{
    class WorkflowActionSourceStatusModelV10
    {     
        public string mstrID;

        public string mstrWorkFlowProcessCode;

        public string mstrActionName;

        public string mstrStatusCode;

        public DateTime mdatCreateDate;

        public DateTime mdatModifyDate;

        public bool mblnIsCore;

        public bool mblnIsActive;

        public bool mblnIsCustomized;

        public bool mblnSecurityAllowRead;

        public bool mblnSecurityAllowModify;

        public bool mblnSecurityAllowDelete;
    }
}
