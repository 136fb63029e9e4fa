/*
 * Empty internal workflow status model with only a default constructor.
 */
namespace Ralrivel.MobilePro.Data.System.WorkflowStatus
{
    class WorkflowStatusModelV10
    {
        public WorkflowStatusModelV10()
        {
        }
    }
}
