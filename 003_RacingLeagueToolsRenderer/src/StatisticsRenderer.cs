/*
 * Renders the statistics card: it prepares the data, adds a column for each column-data entry
 * after the base columns, draws a header with content on both sides and ends with the base footer
 * plus a description. PrepareData sets the header picture, picks the large main-value style when
 * every main value is at most four characters, and transposes ColumnsData against the driver list.
 * GetColumns then reads ColumnsData in the shape PrepareData left it, routing stints columns to
 * their own builder.
 */
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer.Helpers;
using RacingLeagueTools.Renderer.Models.Data;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System.Collections.Generic;
using System.Linq;

namespace RacingLeagueTools.Renderer {
    internal class StatisticsRenderer : BaseRenderer<StatisticsData> {
        /// <summary>
        /// Path of the header icon under "statistics", resolved on each read and stored into the
        /// data by PrepareData.
        /// </summary>
        protected string MainPicture
            => SharedLibrary.ObjectManager.PathManager.GetPath("statistics", "\\statistics_icon.png");

        public StatisticsRenderer() : base() {
            
        }

        #region Data lines

        protected override void PrepareData(StatisticsData data)
        {
            base.PrepareData(data);

            data.MainHeaderPicturePath = MainPicture;

            // A null main value counts as length 0; values "12" and "1:05" switch to the big
            // style, while a single "12.345" keeps the normal one.
            var allMainValuesNormal = data.DriversData.All(d => (d.MainValueString?.Length ?? 0) <= 4);
            if (allMainValuesNormal)
            {
                // GetSettings builds the settings anew for every render, so the big style holds for
                // this card only.
                GraphicSettings.TextElements["mainValue"].Update(GraphicSettings.TextElements["mainValueBig"]);
            }

            // ColumnsData is transposed only when present.
            if (data.ColumnsData is not null)
                data.ColumnsData = ColumnDataValues.TransposeColumns(
                    data.Drivers.ToList<IDriverDataValues>(), data.ColumnsData);
        }

        protected override IList<(ImageElement lineElement, IList<Image> lines, IList<TextElement> columnHeaders, 
            int width)> GetColumns(StatisticsData data) 
        {
            var lines = base.GetColumns(data);
            // With no drivers or no column data only the base columns are returned.
            if (data.Drivers is null || data.Drivers.Count == 0 || data.ColumnsData is null)
                return lines;

            // prevData holds the last non-stints column and is passed to GetDataColumnItems;
            // stints columns skip the assignment through continue, so they never become prevData.
            ColumnDataValues prevData = null;
            for (var i = 0; i < data.ColumnsData.Count; i++)
            {
                var column = data.ColumnsData[i];
                if (column.Type == DataValueType.Stints)
                {
                    lines.Add(GetStintsLines(column));
                    continue;
                }

                lines.Add(GetDataColumnItems(column, prevData));

                prevData = column;
            }

            return lines;
        }

        #endregion

        #region Renderers

        /// <summary>
        /// The left side anchors the league name with season, and the main picture with main header
        /// and extension, to the left margin element; the right side places the league logo at the
        /// right edge, with progress, percentage, session and event info left of it and the event
        /// picture left of the event info. With empty WeatherInfo, progress and session text switch
        /// to their no-weather styles.
        /// </summary>
        protected override void RenderHeader(ref Image host, StatisticsData data,
            int hostWidth, out GraphicElement headSeparator)
        {
            // The two empty elements are edge anchors: leagueTextMargin carries the host's left
            // padding as its right margin, and progressMargin sits at x = hostWidth with the right
            // padding as its left margin.
            var leagueTextMargin = new ImageElement()
                .SetMargin(Direction.Right, ImageElements["host"].PaddingLeft);
            var progressMargin = new ImageElement()
                .SetMargin(Direction.Left, ImageElements["host"].PaddingRight);
            progressMargin.Position = new(hostWidth, 0);

            var lastElement = TextElements["headLeagueName"].Copy()
                .SetText(data.LeagueName)
                .RenderRightOf(ref host, leagueTextMargin);

            TextElements["headSeasonName"].Copy()
                .SetText(" • " + data.SeasonName)
                .RenderIf(!string.IsNullOrEmpty(data.SeasonName))
                .RenderRightOf(ref host, lastElement);

            var mainPictureElement = ImageElements["mainHeaderPicture"].Copy()
                .SetImage(TryImageLoad(data.MainHeaderPicturePath))
                .RenderRightOf(ref host, leagueTextMargin);

            var middleLogoHeader = TextElements["headMain"].Copy()
                .SetText(data.MainHeader)
                .RenderRightOf(ref host, mainPictureElement);

            TextElements["headMainExtended"].Copy()
                .SetText("/ " + data.MainHeaderExtended)
                .RenderIf(!string.IsNullOrEmpty(data.MainHeaderExtended))
                .RenderRightOf(ref host, middleLogoHeader);

            var leaguePicture = ImageElements["leagueLogo"].Copy()
                .SetImage(TryImageLoad(data.LeagueLogo))
                .RenderLeftOf(ref host, progressMargin);

            var progressElement = TextElements["headProgress"];
            var sessionInfoElement = TextElements["headSessionInfo"];
            progressElement.Copy()
                .SetText(data.ProgressSeason)
                .UpdateIf(string.IsNullOrEmpty(data.WeatherInfo), TextElements["headProgressNoWeather"])
                .RenderLeftOf(ref host, leaguePicture);

            TextElements["headProgressPercentage"].Copy()
                .SetText(data.ProgressSeasonPercentageDescription)
                .RenderIf(!string.IsNullOrEmpty(data.ProgressSeasonPercentageDescription))
                .RenderLeftOf(ref host, leaguePicture);

            // Duration is appended when present, so "Race" and "45 min" give "Race • 45 min".
            var sessionInfo = data.SessionInfo;
            if (!string.IsNullOrEmpty(data.SessionDuration))
                sessionInfo += " • " + data.SessionDuration;
            sessionInfoElement.Copy()
                .SetText(sessionInfo)
                .UpdateIf(string.IsNullOrEmpty(data.WeatherInfo), TextElements["headSessionInfoNoWeather"])
                .RenderLeftOf(ref host, leaguePicture);

            var eventLogoElement = TextElements["eventInfo"].Copy()
                .SetText(data.EventHeader)
                .RenderIf(!string.IsNullOrEmpty(data.EventHeader))
                .RenderLeftOf(ref host, leaguePicture);

            ImageElements["eventPicture"].Copy()
                .SetImage(TryImageLoad(data.EventPicturePath))
                .RenderIf(!string.IsNullOrEmpty(data.EventPicturePath))
                .RenderLeftOf(ref host, eventLogoElement);

            // The separator spans the host minus half of each margin: paddings 40 and 30 give left
            // 20 and right 15, so a 1200 host gets a 1165 wide separator, returned as
            // headSeparator.
            var left = leagueTextMargin.MarginRight / 2;
            var right = progressMargin.MarginLeft / 2;
            var sepWidth = hostWidth - (left + right);
            var sepMargin = ImageElements["headSeparator"]
                .SetImage(RendererHelpers.TransformImageByWidth(GetSeparator(), sepWidth))
                .SetMargin(Direction.Left, left)
                .SetMargin(Direction.Right, right)
                .Render(ref host);
            headSeparator = sepMargin;
        }

        /// <summary>
        /// The base footer runs first; the description is drawn with the curPosY it leaves.
        /// </summary>
        protected override void RenderFooter(ref Image host, StatisticsData data,
            ImageElement hostElement, ref int curPosY, in int hostWidth)
        {
            base.RenderFooter(ref host, data, hostElement, ref curPosY, in hostWidth);
            RenderFooterDescription(ref host, data, hostElement, ref curPosY, hostWidth);
        }

        #endregion
    }
}
