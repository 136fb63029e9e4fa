/*
 * Plain data holder for one workflow process row; the fields mirror the columns the workflow
 * process store selects and are filled there in column order, with dates as DateTime and each flag
 * true only when its stored integer is 1.
 */
using System;
#pragma warning disable CS1591
namespace Ralrivel.MobilePro.Data.System.WorkflowProcess
{
    public class WorkflowProcessModelV10
    {
        public WorkflowProcessModelV10()
        {

        }

        public string mstrWorkFlowProcessCode;

        public string mstrDescription;

        public string mstrApplication;

        public string mstrBaseTable;

        public string mstrEntity;

        public string mstrIDField;

        public string mstrStatusField;

        public string mstrScript;

        public string mstrMobileScript;

        public string mstrAsyncBusinessObjectCodeBehindAssembly;

        public DateTime mdatCreateDate;

        public DateTime mdatModifyDate;

        public bool mblnWorkflowProcessFeatureIsActive;

        public bool mblnIsCore;

        public bool mblnIsActive;

        public bool mblnIsCustomized;
    }
}
