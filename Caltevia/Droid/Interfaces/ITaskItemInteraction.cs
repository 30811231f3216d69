namespace Caltevia.Droid.Interfaces
{
    /// <summary>
    /// Taps in the task list (info icon, group indicator) and the task dialogs' results.
    /// </summary>
    public interface ITaskItemInteraction
    {
        void TaskInfoClick(int groupPosition, int childPosition);
        void GroupIndicatorClick(bool isExpand, int groupPosition);
        void MarkIncompleteClick(long milestoneId);
        void MarkCompleteClick(long milestoneId, string selectedDate);
    }
}
