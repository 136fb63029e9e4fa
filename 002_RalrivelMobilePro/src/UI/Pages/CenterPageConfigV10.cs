/*
 * Holds the settings for one center page, including its source, title, document, mode, type,
 * optional workflow models and a link field and value. Derived properties classify the mode and
 * build a type key, and Equals matches pages by identity.
 */
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.Data.System.WorkflowProcess;

namespace Ralrivel.MobilePro.UI.Pages
{
    public class CenterPageConfigV10
    {
        public string URL = string.Empty;
        public string Title = string.Empty;
        public string ID;
        public string Document = string.Empty;
        public MODE Mode = MODE.DEFAULT;
        public CenterPageType Type;

        public string LinkField = string.Empty;

        public WorkflowActionModelV10 msqlWorkflowActionModelV10;
        public WorkflowProcessModelV10 msqlWorkflowProcessModelV10;
        public string LinkValue;
        public LOADAS LoadAs;

        public bool IsAddMode
        {
            get
            {
                // Both plain ADD and SELECTLISTQUICKADD count as adding.
                return (Mode == MODE.ADD || Mode == MODE.SELECTLISTQUICKADD) ? true : false;
            }
        }

        public bool HasDependentParentForm
        {
            get
            {
                // Quick-add from a select list also depends on a parent form.
                return (Mode == MODE.TRANSITION || Mode == MODE.SELECTLISTQUICKADD) ? true : false;
            }
        }

        public string PageDocumentType
        {
            get
            {
                // The enum name and Document are joined with an underscore, so an empty Document
                // leaves a trailing underscore.
                return Type.ToString() + "_" + Document;
            }
        }

        public bool Equals(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            bool bolIsEquals = false;
            // Only ID, Document and Type are compared, so pages differing in URL, Title or Mode
            // still match. The argument must not be null.
            if (ID == pfptCenterPageConfigV10.ID && Document == pfptCenterPageConfigV10.Document && Type == pfptCenterPageConfigV10.Type)
            {
                bolIsEquals = true;
            }
            return bolIsEquals;
        }
    }
}
