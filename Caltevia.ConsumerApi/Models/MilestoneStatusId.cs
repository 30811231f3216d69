namespace Caltevia.ConsumerApi.Models
{
    /// <summary>
    /// Enumerator for milestone statuses - must align to table gus.CalteviaMilestoneStatus
    /// </summary>
    public enum MilestoneStatusId
    {
        /// <summary>
        /// Numeric values are significant and must keep matching the table named above; renumbering
        /// breaks stored statuses.
        /// </summary>
        Pending = 1,
        Completed = 2,
        NotApplicable = 3
    }
}
