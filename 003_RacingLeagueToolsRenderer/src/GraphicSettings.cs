/*
 * Holds a graphic's named layout settings (integer globals plus text and image elements keyed by
 * string, all starting empty) and merges another settings object's entries into them with the
 * AddRange helper.
 */
using RacingLeagueTools.Renderer.Helpers;
using System.Text.Json.Serialization;

namespace RacingLeagueTools.Renderer
{
    public class GraphicSettings
    {
        public Dictionary<string, int> GlobalSettings { get; set; }
        public Dictionary<string, TextElement> TextElements { get; set; }
        public Dictionary<string, ImageElement> ImageElements { get; set; }

        public GraphicSettings()
        {
            GlobalSettings = new Dictionary<string, int>();
            TextElements = new Dictionary<string, TextElement>();
            ImageElements = new Dictionary<string, ImageElement>();
        }

        public void Import(GraphicSettings? importFrom)
        {
            // A null source is ignored and leaves the current settings unchanged, so callers can
            // pass an optional settings object without checking it first.
            if (importFrom == null)
                return;

            GlobalSettings.AddRange(importFrom.GlobalSettings);
            TextElements.AddRange(importFrom.TextElements);
            ImageElements.AddRange(importFrom.ImageElements);
        }
    }
}
