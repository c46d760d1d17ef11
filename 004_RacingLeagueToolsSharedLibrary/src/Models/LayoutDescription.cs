using System.Text.Json.Serialization;

namespace RacingLeagueTools.SharedLibrary.Models
{
    /// <summary>
    /// Read from JSON. JsonIgnore members are filled by code. DirectoryName is the key for layout
    /// images in ImageThemeIndex.
    /// </summary>
    public class LayoutDescription
    {
        public string LayoutName { get; set; }
        public string RenderCaption { get; set; }

        /// <summary>
        /// Път до папки, в которой использован данный layout.
        /// ВНИМАНИЕ! Это не берется из файла Description.json, это служебный прапоерть. Для специальных случаев.
        /// </summary>
        [JsonIgnore]
        public string DirectoryName { get; set; }

        /// <summary>
        /// Шответствующий полный путь.
        /// ВНИМАНИЕ! Это не берется из файла Description.json, это служебный прапоерть. Для специальных случаев.
        /// </summary>
        [JsonIgnore]
        public string DirectoryFullPath { get; set; } 

        /// <summary>
        /// The enum is read and written by name, not by number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public RenderType RenderType { get; set; }


        /// <summary>
        /// Служебное поле, порядок в котором загружаются раскладки.
        /// </summary>
        public int Index { get; set; }
    }
}
