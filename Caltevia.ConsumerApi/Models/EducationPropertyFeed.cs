/*
 * A feed entry pointing to an education page, with a short content string that Content flattens
 * for display.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    public class EducationPropertyFeed : CommonFeed
    {
        [JsonProperty("EducationPageId")]
        public int EducationPageId { get; set; }
        [JsonProperty("EducationPageShortContent")]
        public string EducationPageShortContent { get; set; }

        public string Content
        {
            get
            {
                string c = EducationPageShortContent;
                // A null short content returns null, so callers can get null from Content.
                if (c == null)
                {
                    return c;
                }
                // Tabs, line feeds and carriage returns are removed, not turned into spaces. Words
                // parted only by a line break run together.
                c = c.Replace("\t", string.Empty);
                c = c.Replace("\n", string.Empty);
                c = c.Replace("\r", string.Empty);
                // Double quotes become single quotes, so say "hi" comes out as say 'hi'.
                c = c.Replace("\"", "'");
                return c;
            }
        }
    }
}
