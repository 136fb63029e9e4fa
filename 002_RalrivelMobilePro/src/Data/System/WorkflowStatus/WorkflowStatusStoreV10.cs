/*
 * Empty internal workflow status store with only a default constructor.
 */
namespace Ralrivel.MobilePro.Data.System.WorkflowStatus
{
    class WorkflowStatusStoreV10
    {
        public WorkflowStatusStoreV10()
        {
        }
    }
}
