/*
 * Kinds of workflow action, from adding, modifying and deleting records to status events.
 */
namespace Ralrivel.MobilePro.Data.System.WorkflowAction
{
    public enum WorkflowActionType
    {
        Add, Modify, Delete, Transition, StatusEnter, StatusExit, Action
    }
}
