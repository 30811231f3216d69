/*
 * Holds one app menu entry read from JSON, where each JsonProperty maps a key of the same name
 * onto a string: the title, two image names, the target view controller and the storyboard.
 */
using Newtonsoft.Json;
namespace Caltevia.ConsumerApi.Models
{
    public class AppMenuItemModel
    {
        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("ImageName")]
        public string ImageName { get; set; }

        [JsonProperty("SelectedImageName")]
        public string SelectedImageName { get; set; }

        [JsonProperty("TargetViewController")]
        public string TargetViewController { get; set; }

        [JsonProperty("TargetStoryboard")]
        public string TargetStoryboard { get; set; }

        public AppMenuItemModel()
        {
        }
    }
}
