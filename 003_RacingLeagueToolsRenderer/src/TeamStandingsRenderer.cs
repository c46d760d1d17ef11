/*
 * Renders team standings by adding one column of per-row statistics to the shared standings
 * renderer. PrepareData runs the base preparation and then sets the header picture. GetColumns
 * adds the statistics column after the base columns. GetDataLines clones a data-line asset for
 * each entry in DriversData, tints rows by the selection flags, and draws wins, silvers, bronzes
 * and starts on each one.
 */
using RacingLeagueTools.Renderer.Helpers;
using static RacingLeagueTools.SharedLibrary.ObjectManager;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Processing;

namespace RacingLeagueTools.Renderer
{
    internal class TeamStandingsRenderer : BaseRenderer<TeamStandingsData>
    {
        protected override string DriverLineFile { get => PathManager.GetPath("standings_teams", "\\driver_line.png"); }
        protected string DataLineFile { get => PathManager.GetPath("standings_teams", "\\data_line.png"); }
        protected string MainPicture { get => PathManager.GetPath("standings_teams", "\\standings_icon.png"); }

        public TeamStandingsRenderer() : base()
        {
        }

        protected override void PrepareData(TeamStandingsData data) {
            base.PrepareData(data);

            data.MainHeaderPicturePath = MainPicture; 
        }

        protected override IList<(ImageElement, IList<Image>, IList<TextElement>, int)> GetColumns(TeamStandingsData data) {

            var columns = base.GetColumns(data);
            columns.Add(GetDataLines(data));
            return columns;
        }   

        protected (ImageElement, IList<Image>, IList<TextElement>, int) GetDataLines(TeamStandingsData data)
        {
            ImageElement lineElement = ImageElements["dataLine"];

            List<Image> images = new();

            Image asset = TryAssetImageLoad(DataLineFile);

            var valueWins = TextElements["dataTextWins"];
            var valueSilvers = TextElements["dataTextSilvers"];
            var valueBronzes = TextElements["dataTextBronzes"];
            var valueFastLaps = TextElements["dataTextFastLaps"];
            var valueStarts = TextElements["dataTextStarts"];

            // Each header takes its X from the matching value element plus the line element's left
            // margin. The "Races" header uses the fast-laps X, which is also where starts are
            // drawn below.
            List<TextElement> columnHeaders = new()
            {
                new TextElement("1st").SetPositionX(valueWins.Position.X).AddPositionX(lineElement.MarginLeft),
                new TextElement("2nd").SetPositionX(valueSilvers.Position.X).AddPositionX(lineElement.MarginLeft),
                new TextElement("3rd").SetPositionX(valueBronzes.Position.X).AddPositionX(lineElement.MarginLeft),
                new TextElement("Races").SetPositionX(valueFastLaps.Position.X).AddPositionX(lineElement.MarginLeft)
            };

            for (int i = 0; i < data.DriversData.Count; i++)
            {
                StandingsDriver currentDriver = data.DriversData[i];

                // Each row draws on its own clone, so tinting and text never land on the shared
                // asset that later rows start from.
                Image img = asset.CloneImage();

                // At most one position tint applies, checked in this order. With both top flags
                // set, index 0 gets the top-1 colour and indexes 1 and 2 get the top-3 colour. If
                // only the top-3 flag is set, index 0 gets the top-3 colour too. Indexes 10 and up
                // get the out-of-10 colour.
                if (i == 0 && data.IsSelectTop1)
                    img = RendererHelpers.ColorizeImage(img, ImageElements["driverLineColorizeTop1"].Color);
                else if (i < 3 && data.IsSelectTop3)
                    img = RendererHelpers.ColorizeImage(img, ImageElements["driverLineColorizeTop3"].Color);
                else if (i > 9 && data.IsSelectOutOf10)
                    img = RendererHelpers.ColorizeImage(img, ImageElements["driverLineColorizeOutOf10"].Color);

                // The reserve tint is a separate check, so it is applied to an image that may
                // already carry a position tint.
                if (data.IsSelectReserve && currentDriver.Role == DriverRole.Reserve)
                    img = RendererHelpers.ColorizeImage(img, ImageElements["driverLineColorizeReserve"].Color);

                valueWins.Copy().SetText(currentDriver.Wins).SetVerticalCenterOf(img).Render(ref img);
                valueSilvers.Copy().SetText(currentDriver.Silvers).SetVerticalCenterOf(img).Render(ref img);
                valueBronzes.Copy().SetText(currentDriver.Bronzes).SetVerticalCenterOf(img).Render(ref img);
                // The starts element's own X is overridden with the fast-laps X, so the starts
                // value lines up under the "Races" header.
                valueStarts.Copy().SetText(currentDriver.Starts).SetVerticalCenterOf(img).SetPositionX(valueFastLaps.Position.X).Render(ref img);
                
                images.Add(img);
            }

            // The last tuple item is the width of the untouched asset, not of any tinted clone.
            return (lineElement, images, columnHeaders, asset.Width);
        }
    }
}
