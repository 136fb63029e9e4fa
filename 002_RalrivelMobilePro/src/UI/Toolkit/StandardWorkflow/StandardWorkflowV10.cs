/*
 * Abstract base for workflow steps that holds a record, a workflow manager and a center page, and
 * leaves Run to subclasses. Its helper reads form field views only from a page that is a
 * SystemFormPage.
 */
using Ralrivel.MobilePro.Data.DynamicTable;
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;

namespace Ralrivel.MobilePro.UI.Toolkit.StandardWorkflow
{
    public abstract class StandardWorkflowV10
    {
        public DynamicTableRecordV10 mdicDynamicTableFieldV10s;
        public WorkflowManager.WorkflowManagerV10 mfptWorkflowManagerV10;
        /// <summary>
        /// Must be set to a SystemFormPage before GetFormFieldView is called.
        /// </summary>
        public CenterPageV10 mfptBusinessObjectCenterPageV10;


        public abstract bool Run(string pstrSubroutineName, List<string> plstOptionalParameters, bool pblnEntityDataIsCommitted);
        #region "FormFields"

        public FormFieldViewV10 GetFormFieldView(string pstrFieldName)
        {
            var lobjFormFieldViewResult = default(FormFieldViewV10);
            // A null page or a page of any other type throws instead of returning a default view.
            if (mfptBusinessObjectCenterPageV10 != null && mfptBusinessObjectCenterPageV10 is SystemFormPage)
            {
                lobjFormFieldViewResult = ((SystemFormPage)mfptBusinessObjectCenterPageV10).GetFormFieldView(pstrFieldName);
            }
            else
            {
                throw new Exception("CenterPageV10 object is null or not SystemFormPage");
            }
            return lobjFormFieldViewResult;
        }

        #endregion
    }
}
