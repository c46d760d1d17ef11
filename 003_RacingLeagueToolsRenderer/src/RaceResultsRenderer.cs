/*
 * Builds the race results card by adding result columns to the base renderer's columns and drawing
 * award badges in the footer. GetColumns takes the base column list and appends, in order, time
 * penalties, team penalties, fastest lap, stints and points. Each builder returns a tuple of
 * separator element, row images, header texts and column width, or (null, null, null, 0) when its
 * column is turned off or has no data. The time-penalty and fastest-lap builders emit one image
 * per entry of DriversData, in that order, so row i belongs to the same driver. RenderFooter draws
 * only the badges, handing curPosY by reference to the wrapping layout.
 */
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer.Helpers;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using System.Collections.Generic;
using System.Linq;
using static RacingLeagueTools.DAL.Entities.Base.DataValue;

namespace RacingLeagueTools.Renderer {
    internal class RaceResultsRenderer : BaseRenderer<RaceResultsData> {
        /// <summary>
        /// Path of the driver line image under "race_results", resolved through PathManager each
        /// time the property is read.
        /// </summary>
        protected override string DriverLineFile 
            => SharedLibrary.ObjectManager.PathManager.GetPath("race_results", "\\driver_line.png");

        #region Constructor

        public RaceResultsRenderer() : base() {
            
        }

        #endregion

        #region Data lines

        /// <summary>
        /// The base list is extended in place, so the new columns come after the base ones in the
        /// order added; a builder's (null, null, null, 0) tuple is still added to the list.
        /// </summary>
        protected override IList<(ImageElement lineElement, IList<Image> lines, IList<TextElement> columnHeaders, int width)> GetColumns(
            RaceResultsData data) 
        {
            var lines = base.GetColumns(data);

            lines.Add(GetTimePenaltiesLines(data));
            lines.Add(GetTeamPenaltiesLines(data));
            lines.Add(GetFastestLapLines(data));
            lines.Add(GetStintsLines(data));
            lines.Add(GetPointsLines(data));

            return lines;
        }

        /// <summary>
        /// Merges each driver's game and stewards penalties into one cell, drawing each part in its
        /// own text style with " / " between them when both exist.
        /// </summary>
        protected (ImageElement Separator, IList<Image> Lines, IList<TextElement> Headers, int ColumnWidth) GetTimePenaltiesLines(
            RaceResultsData data) 
        {
            var sep = ImageElements["dataLineTimePenalties"];
            if (!data.IsRenderTimePenalties)
                return (null, null, null, 0);

            var gameExists = data.DriversData.Any(d => !string.IsNullOrEmpty(d.PenaltyGame));
            var stewardsExists = data.DriversData.Any(d => !string.IsNullOrEmpty(d.PenaltyStewards));

            // Returning here when no driver has either penalty also keeps itemsName non-empty, so
            // the Max call below always has input.
            if (!gameExists && !stewardsExists)
                return (null, null, null, 0);

            var headers = new List<TextElement> {
                new("Penalties")
            };

            var textPenGame = TextElements["dataTextPenaltiesGame"];
            var textPenStew = TextElements["dataTextPenaltiesStewards"];

            // Both value lists are built from DriversData in the same order, so index i pairs one
            // driver's game and stewards penalties.
            var dataPenGame = data.DriversData.Select(d => (d.PenaltyGame, d.IsTimePenaltySelected))
                .Select(d1 => new DataValue {
                    Value = d1.PenaltyGame, IsSelect = d1.IsTimePenaltySelected, 
                    LogicalType = DataValueType.String
                }).ToList();

            var dataPenSteward = data.DriversData.Select(d => (d.PenaltyStewards, d.IsTimePenaltySelected))
                .Select(d1 => new DataValue {
                    Value = d1.PenaltyStewards, IsSelect = d1.IsTimePenaltySelected,
                    LogicalType = DataValueType.String
                }).ToList();

            var divider = sep;
            var images = new List<Image>();
            var columnSep = GetDataLine();
            var columnSepElement = ImageElements["dataLine"].Copy()
                .SetImage(columnSep);
            var textPenaltiesGame = TextElements["dataTextStandart"].Copy().Update(textPenGame);
            var textPenaltiesSteward = TextElements["dataTextStandart"].Copy().Update(textPenStew);
            var textRating = TextElements["dataTextRating"];
            var textTime = TextElements["dataTextTime"];
            // When the time-penalty separator exists, its settings are copied onto the data-line
            // element, which is tinted only if that separator has a non-default color; from here
            // divider is that combined element, so its paddings set the width below.
            if (divider != null)
                columnSepElement.Update(divider).ColorizeIf(!divider.Color.IsDefault(), 100, false);
            divider = columnSepElement;
            textPenGame = textPenaltiesGame;
            textPenStew = textPenaltiesSteward;
            const string Divider = " / ";
            var itemsName = new List<string>();
            // Builds the full text per driver: game "+5s" and stewards "+3s" give "+5s / +3s", one
            // part alone gives just that part, and neither gives an empty string.
            for (var i = 0; i < dataPenGame.Count; i++)
            {
                var game = dataPenGame[i].Value;
                var steward = dataPenSteward[i].Value;
                var val = "";
                if (!string.IsNullOrEmpty(game))
                {
                    val += game;
                    if (!string.IsNullOrEmpty(steward))
                        val += Divider;
                }
                if (!string.IsNullOrEmpty(steward))
                    val += steward;
                itemsName.Add(val);
            }
            // The column width: the widest combined text plus the divider's left and right
            // padding.
            var maxImageWidth = itemsName.Max(d => RendererHelpers.GetTextWidth(d, textPenGame.Font));
            maxImageWidth += divider.PaddingLeft + divider.PaddingRight;
            // The separator image is stretched to the final column width once, then cloned for
            // every row.
            columnSep = RendererHelpers.TransformImageByWidth(columnSep, maxImageWidth);

            for (var i = 0; i < dataPenGame.Count; i++)
            {
                var img = columnSep.CloneImage();
                var textGame = dataPenGame[i].Value ?? "";
                var textSteward = dataPenSteward[i].Value ?? "";

                // The temporary canvas is exactly as wide as the combined text; a width of 0
                // (driver with no penalty) is raised to 1 because an image cannot have zero width.
                var curW = RendererHelpers.GetTextWidth(itemsName[i], textPenGame.Font);
                Image curImage = new Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(curW == 0 ? 1 : curW, img.Height);
                // The game part is drawn first, and the element it returns is the anchor the
                // stewards part is placed to the right of.
                var penGameElement = textPenGame.Copy().SetText(textGame)
                    .SetVerticalCenterOf(curImage)
                    .Render(ref curImage)
                    .MovePositionRight();

                // The divider is put before the stewards text only when both parts exist, matching
                // the text measured in itemsName so the canvas fits it.
                if (textGame.Length > 0 && textSteward.Length > 0)
                    textSteward = Divider + textSteward; 

                if (textSteward.Length > 0)
                    textPenStew.Copy().SetText(textSteward)
                        .SetVerticalCenterOf(curImage)
                        .RenderRightOf(ref curImage, penGameElement);

                // The canvas is centered on this row's separator clone and the temporary element
                // is disposed after drawing; img becomes the driver's row.
                new ImageElement {
                    HorizontalAlignment = HorizontalAlignment.Center
                }.SetImage(curImage)
                .SetVerticalCenterOf(columnSep)
                .SetHorizontalCenterOf(columnSep)
                .Render(ref img)
                .Dispose();
                images.Add(img);
            }

            return (sep, images, headers, maxImageWidth);
        }

        /// <summary>
        /// Team penalty column: uses the time-penalty separator, is returned only when
        /// IsRenderPoints is set and at least one driver has a team penalty, and marks no value as
        /// selected; row images and width come from GetDataColumnImages.
        /// </summary>
        protected (ImageElement Separator, IList<Image> Lines, IList<TextElement> Headers, int ColumnWidth) GetTeamPenaltiesLines(
            RaceResultsData data)
        {
            var sep = ImageElements["dataLineTimePenalties"];
            if (!data.IsRenderPoints || data.DriversData.All(d => string.IsNullOrEmpty(d.PenaltyTeam)))
                return (null, null, null, 0);

            var headers = new List<TextElement> {
                new("Team pen.")
            };

            var textPen = TextElements["dataTextPenaltiesTeam"];
            var selectedSeparator = ImageElements["dataLinePointsSelected"];
            var dataPen = data.DriversData.Select(d => (d.PenaltyTeam, false))
                .Select<(string, bool), DataValue>(d1 => new() { 
                    Value = d1.Item1, IsSelect = d1.Item2,
                    LogicalType = DataValueType.String 
                });

            var images = GetDataColumnImages(dataPen, out var width, sep, textPen, selectedSeparator);
            return (sep, images, headers, width);
        }

        /// <summary>
        /// Fastest lap column: each cell holds the lap text and, when tyres are known, a tyre icon
        /// to its right, centered on the row separator.
        /// </summary>
        protected (ImageElement Separator, IList<Image> Lines, IList<TextElement> Headers, int ColumnWidth) GetFastestLapLines(
            RaceResultsData data)
        {
            var sep = ImageElements["dataLine"].Update(ImageElements["dataLineFastestLap"]);
            if (!data.IsRenderFastestLap || data.DriversData.All(d => string.IsNullOrEmpty(d.FastestLap)))
                return (null, null, null, 0);

            var headers = new List<TextElement> {
                new("Fastest lap")
            };

            var textElement = TextElements["dataTextStandart"].Copy()
                .Update(TextElements["dataTextFastestLap"]);
            var tyreElement = ImageElements["fastestLapTyre"];
            // Width is measured only over drivers with a lap time; the All check above guarantees
            // at least one, so Max has input. Example: text 80 plus icon 20 with margins 4 and 4
            // gives 108, before the separator paddings are added.
            var maxImageWidth = data.DriversData.Where(d => !string.IsNullOrEmpty(d.FastestLap))
                .Max(d => {
                    var val = RendererHelpers.GetTextWidth(d.FastestLap, textElement.Font);
                    if (d.FastestLapTyres is not null)
                        val += tyreElement.ScaleWidth + tyreElement.MarginLeft + tyreElement.MarginRight;
                    return val;
                });
            maxImageWidth += sep.PaddingLeft + sep.PaddingRight;

            var images = new List<Image>();
            var columnSep = GetDataLine();
            columnSep = RendererHelpers.TransformImageByWidth(columnSep, maxImageWidth);

            foreach (var d in data.DriversData)
            {
                var img = columnSep.CloneImage();
                // Drivers without a lap time still get a row, the plain separator clone, so rows
                // stay aligned with the other columns.
                if (!string.IsNullOrEmpty(d.FastestLap))
                {
                    var curW = RendererHelpers.GetTextWidth(d.FastestLap, textElement.Font);
                    if (d.FastestLapTyres is not null)
                        curW += tyreElement.ScaleWidth + tyreElement.MarginLeft + tyreElement.MarginRight;
                    Image curImage = new Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(curW, img.Height);
                    // An empty element serves as the starting anchor the lap text is rendered
                    // right of.
                    GraphicElement gr = new();
                    // Selected drivers get the highlighted lap style; the returned element anchors
                    // the tyre icon.
                    var lapElem = textElement.Copy().SetText(d.FastestLap)
                        .UpdateIf(d.IsFastesLapSelected, TextElements["dataTextFastestLapSelected"])
                        .SetVerticalCenterOf(img)
                        .RenderRightOf(ref curImage, gr);

                    if (d.FastestLapTyres is not null)
                    {
                        var tyreElem = tyreElement.Copy().SetImage(GetTyresIcon(d.FastestLapTyres.Value))
                            .SetVerticalCenterOf(img)
                            .RenderRightOf(ref curImage, lapElem);
                    }

                    new ImageElement {
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center
                    }.SetImage(curImage)
                    .SetVerticalCenterOf(img)
                    .SetHorizontalCenterOf(img)
                    .Render(ref img)
                    .Dispose();
                }

                images.Add(img);
            }

            return (sep, images, headers, maxImageWidth);
        }

        /// <summary>
        /// Points column: one string value per driver carrying its selection flag; it is returned
        /// only when points rendering is on and at least one driver has points.
        /// </summary>
        protected (ImageElement Separator, IList<Image> Lines, IList<TextElement> Headers, int ColumnWidth) GetPointsLines(
            RaceResultsData data) 
        {
            var sep = ImageElements["dataLinePoints"];
            if (!data.IsRenderPoints || data.DriversData.All(d => string.IsNullOrEmpty(d.Points)))
                return (null, null, null, 0);

            var headers = new List<TextElement> {
                new("Pts")
            };

            var textPTS = TextElements["dataTextPoints"];
            var selectedSeparator = ImageElements["dataLinePointsSelected"];
            var dataPTS = data.DriversData.Select(d => (d.Points, d.IsPointsSelected))
                .Select<(string, bool), DataValue>(d1 => new() { 
                    Value = d1.Item1, IsSelect = d1.Item2,
                    LogicalType = DataValueType.String
                });

            var images = GetDataColumnImages(dataPTS, out var width, sep, textPTS, selectedSeparator);
            return (sep, images, headers, width);
        }

        #endregion

        #region Renderers

        /// <summary>
        /// The footer of this card consists of the badges only.
        /// </summary>
        protected override void RenderFooter(ref Image host, RaceResultsData data,
            ImageElement hostElement, ref int curPosY, in int hostWidth)
        {
            RenderBadges(ref host, data, hostElement, ref curPosY, hostWidth);
        }

        /// <summary>
        /// Collects badges in a fixed order, fastest lap (purple, with tyres), driver of the day
        /// (yellow), then one yellow badge per previous-win entry, and lays them out wrapped within
        /// maxWidthHost. Empty headers on the first two fall back to default titles; previous-win
        /// headers are used as given.
        /// </summary>
        protected void RenderBadges(ref Image host, RaceResultsData data,
            ImageElement hostElement, ref int curPosY, int maxWidthHost)
        {
            var toRenders = new List<Image>();
            var badgeElement = ImageElements["badge"];
            if (data.FastLapInfo is not null)
            {
                var element = RenderBadge(BadgeType.Purple, 
                    string.IsNullOrEmpty(data.FastLapInfo.Value.Header) ? "FASTEST LAP" : data.FastLapInfo.Value.Header,
                    data.FastLapInfo.Value.Driver, data.FastLapInfo.Value.Data, data.FastLapInfo.Value.Tyres);
                toRenders.Add(element);
            }

            if (data.DriverDayInfo is not null)
            {
                var element = RenderBadge(BadgeType.Yellow, 
                    string.IsNullOrEmpty(data.DriverDayInfo.Value.Header) ? "DRIVER OF THE DAY" : data.DriverDayInfo.Value.Header,
                    data.DriverDayInfo.Value.Driver, data.DriverDayInfo.Value.Data);
                toRenders.Add(element);
            }

            if (data.PrevWinsInfo is not null)
            {
                foreach (var prevWin in data.PrevWinsInfo)
                {
                    var element = RenderBadge(BadgeType.Yellow, prevWin.Header,
                        prevWin.Driver, prevWin.Data);
                    toRenders.Add(element);
                }
            }

            RenderImagesWrap(ref host, toRenders,
                hostElement, badgeElement, maxWidthHost, ref curPosY);
        }

        #endregion
    }
}
