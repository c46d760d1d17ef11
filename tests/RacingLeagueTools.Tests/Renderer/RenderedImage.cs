using RacingLeagueTools.Renderer;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace RacingLeagueTools.Tests.Renderer;

/// <summary>
/// A graphic rendered through Renderer and read back: the driver rows are the bands that differ
/// from the background at the rows' left edge, below the header separator; the columns are the
/// blocks crossed by the middle of the first row.
/// </summary>
public sealed class RenderedImage
{
    private static readonly Rgba32 Background = new(0x14, 0x17, 0x1e);
    private static readonly Rgba32 Separator = new(0x8a, 0x8f, 0x9a);

    public Image<Rgba32> Image { get; }
    public IList<(int Top, int Bottom)> Rows { get; }
    public IList<(int Left, int Right)> Columns { get; } = new List<(int, int)>();

    /// <summary>
    /// Where the rows are scanned: just inside their left edge, the host's left padding.
    /// </summary>
    private const int RowsLeft = 74;

    private RenderedImage(Image<Rgba32> image)
    {
        Image = image;
        var y = 0;
        while (y < image.Height && !image[image.Width / 2, y].Equals(Separator)) y++;
        while (y < image.Height && image[image.Width / 2, y].Equals(Separator)) y++;
        Rows = Runs(y, image.Height, i => image[RowsLeft, i]);
        if (Rows.Count == 0) return;
        var middle = (Rows[0].Top + Rows[0].Bottom) / 2;
        Columns = Runs(0, image.Width, i => image[i, middle]);
    }

    /// <summary>
    /// The stretches of a scan line, from start to end, whose pixels differ from the background.
    /// </summary>
    private static IList<(int, int)> Runs(int start, int end, Func<int, Rgba32> pixel)
    {
        var runs = new List<(int, int)>();
        for (var i = start; i < end; i++)
        {
            if (pixel(i).Equals(Background)) continue;
            var first = i;
            while (i < end && !pixel(i).Equals(Background)) i++;
            runs.Add((first, i - 1));
        }
        return runs;
    }

    public static async Task<RenderedImage> RenderAsync<T>(T data) where T : Data
    {
        await Host.InitAsync();
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        try
        {
            await new RacingLeagueTools.Renderer.Renderer().RenderAsync(RenderTheme.Default, file, data);
            return new RenderedImage(SixLabors.ImageSharp.Image.Load<Rgba32>(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Pixels of a row's block that stand out from the block's own background: its text and
    /// icons.
    /// </summary>
    public int Ink(int row, int column = 0)
    {
        var (top, bottom) = Rows[row];
        var (left, right) = Columns[column];
        var background = Image[left + 1, top + 1];
        var count = 0;
        for (var y = top; y <= bottom; y++)
            for (var x = left; x <= right; x++)
            {
                var p = Image[x, y];
                if (Math.Abs(p.R - background.R) + Math.Abs(p.G - background.G) + Math.Abs(p.B - background.B) > 60) count++;
            }
        return count;
    }

    public int Gap(int row) => Rows[row + 1].Top - Rows[row].Bottom - 1;
}
