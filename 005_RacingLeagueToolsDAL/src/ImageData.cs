namespace RacingLeagueTools.DAL.Entities
{
    /// <summary>
    /// An image held as the raw bytes of a PNG file.
    /// </summary>
    public class ImageData
    {
        public byte[] PngRaw { get; set; }
    }
}
