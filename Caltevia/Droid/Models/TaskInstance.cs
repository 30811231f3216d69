/*
 * Groups milestones under one section title, with flags for whether its child footer is shown and
 * expanded.
 */
using System.Collections.Generic;
using Android.Runtime;
using Caltevia.ConsumerApi.Models;

namespace Caltevia.Droid.Models
{
    public class TaskInstance
    {
        public string Title { get; set; }
        public List<MilestoneInstance> Tasks { get; set; }
        public bool ChildFooterEnable { get; set; }
        public bool ChildFooterExpanded { get; set; }
    }
}
