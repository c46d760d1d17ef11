/*
 * Renders a ranking-style picture from league data and saves it to a file. Render fetches the
 * settings for the data, builds columns of per-row line images (the base only builds driver lines)
 * and stacks each column under the header separator, moving a horizontal cursor from column to
 * column. The header is drawn next, because its right-hand items are aligned to the measured
 * width, and then the footer. The canvas is then cropped, optionally scaled down and saved. Layout
 * numbers come from element dictionaries keyed by name, and shared pictures come from a
 * per-instance cache that hands out clones.
 */
using System.Numerics;
using RacingLeagueTools.DAL.Entities;
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer.Helpers;
using static RacingLeagueTools.SharedLibrary.ObjectManager;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace RacingLeagueTools.Renderer;

/// <summary>
/// Generic over the concrete Data type; subclasses override hooks such as GetColumns, PrepareData,
/// RenderFooter and DriverLineFile to change what is drawn while keeping the layout loop in Render.
/// </summary>
abstract class BaseRenderer<TData> where TData : Data
{
    /// <summary>
    /// Holds the first loaded copy of each asset, keyed by full path; GetAsset only ever returns
    /// clones of these, so callers can draw on or dispose what they get without touching the cached
    /// picture.
    /// </summary>
    private Dictionary<string, Image> _assetsCache = new();

    /// <summary>
    /// Replaced at the start of every Render with the settings chosen for that data, so all element
    /// lookups below reflect the current render.
    /// </summary>
    protected GraphicSettings GraphicSettings { get; set; } = new();
    /// <summary>
    /// Set by Render before any other step, so hooks called during the render can read the data
    /// being drawn.
    /// </summary>
    protected TData CurrentData { get; set; }

    /// <summary>
    /// Read through GraphicSettings on each access, so these follow the settings swap in Render; an
    /// unknown key throws KeyNotFoundException from the dictionary indexer.
    /// </summary>
    protected Dictionary<string, TextElement> TextElements => GraphicSettings.TextElements;
    protected Dictionary<string, ImageElement> ImageElements => GraphicSettings.ImageElements;
    protected Dictionary<string, int> GlobalSettings => GraphicSettings.GlobalSettings;

    /// <summary>
    /// Template picture for one driver row; its width becomes the width of the driver column.
    /// </summary>
    protected virtual string DriverLineFile => PathManager.GetPath("assets_common", "driver_line.png");

    /// <summary>
    /// Fills MainValueString from MainValue.Value only where it is empty, so a text already set by
    /// the caller or by an override is kept.
    /// </summary>
    protected virtual void PrepareData(TData data)
    {
        foreach (var d in data.Drivers)
        {
            if (string.IsNullOrEmpty(d.MainValueString))
                d.MainValueString = d.MainValue.Value;
        }
    }

    public virtual void Render(TData data, string fileName)
    {
        // Data is stored and settings fetched before PrepareData runs, so an override of
        // PrepareData can already use both.
        CurrentData = data;
        GraphicSettings = GraphicSettingsProvider.GetSettings(data);
        PrepareData(data);

        // A render with no drivers is rejected before any picture is loaded.
        if (data.Drivers == null || data.Drivers.Count == 0)
            throw new InvalidDataException("Empty drivers list in the render data");

        // The background clone is the drawing canvas; it is cropped to the measured size at the
        // end, so its own size is the upper bound of the output.
        var host = GetBackground();
        var hostElement = ImageElements["host"];
        // Rows start below the configured Y of the head separator plus its bottom margin, e.g. Y
        // 120 and margin 10 put the first row at 130.
        var drrLinesPosY = ImageElements["headSeparator"].Position.Y + ImageElements["headSeparator"].MarginBottom;
        // A bare element used only as a moving x cursor: it starts at the host's left padding and
        // marks the left edge of the next column.
        var currentLinePosX = new TextElement().SetPositionX(hostElement.PaddingLeft);
        // After the loop this holds the bottom of the last column rendered, which the footer and
        // the final height build on.
        var posY = drrLinesPosY;
        var columns = GetColumns(data);
        GraphicElement headSeparator;
        var hostWidth = 0;
        for (var i = 0; i < columns.Count; i++)
        {
            var column = columns[i];
            // Columns with null lines (GetDataColumnItems and GetStintsLines return these when
            // there is nothing to show) take no width and no spacing.
            if (column.lines == null)
                continue;
            // Every column starts at the same top, so columns sit side by side.
            posY = drrLinesPosY;
            
            // The column's left margin is added to the cursor here, which is why RenderColumn sets
            // each line's own left margin to zero.
            currentLinePosX.AddPositionX(column.lineElement.MarginLeft);
            RenderColumn(ref host, column.lineElement, column.lines, parentLeft: currentLinePosX, ref posY, column.columnHeaders);
            
            // Between columns the cursor moves by width, spacing and right margin; e.g. cursor 40,
            // width 300, spacing 8, right margin 2 puts the next column at 350 plus its own left
            // margin.
            if (i < columns.Count - 1)
                currentLinePosX.AddPositionX(column.width + GlobalSettings["spacesBetweenColumns"] +
                                             column.lineElement.MarginRight);
            else
                currentLinePosX.AddPositionX(column.width); //last column doesn't need paddings
        }

        // Total width is where the cursor stopped plus the host's right padding.
        hostWidth = currentLinePosX.Position.X + hostElement.PaddingRight;
        // The header is drawn only now because its right-hand side is laid out leftwards from
        // hostWidth.
        RenderHeader(ref host, data, hostWidth, out headSeparator);
        // The footer may draw below the columns and push posY further down.
        RenderFooter(ref host, data, hostElement, ref posY, hostWidth);
        var hostHeight = posY + hostElement.PaddingBottom;

        // Crop keeps the top-left region that the layout used, dropping the unused rest of the
        // background.
        host.Mutate(x => x.Crop(new Rectangle(0, 0, hostWidth, hostHeight)));
        // Scaling runs after the crop so the quality percentage applies to the final width.
        ScaleHost(ref host, data);
        // ImageSharp chooses the encoder from the file name's extension.
        host.Save(fileName);
        host.Dispose();
    }

    /// <summary>
    /// The order of this list is the left-to-right order of the columns; subclasses can add data or
    /// stint columns after the driver lines.
    /// </summary>
    protected virtual IList<(ImageElement lineElement, IList<Image> lines, IList<TextElement> columnHeaders , int width)> GetColumns(TData data)
    {
        List<(ImageElement lineElement, IList<Image> lines, IList<TextElement> columnHeaders , int width)> columns = new();

        columns.Add(GetDriverLines(data));
        
        return columns;
    }
    
    /// <summary>
    /// Lays out two groups: the items built with RenderRightOf chain rightwards from a spacer at
    /// the left padding, and the items built with RenderLeftOf are placed leftwards from a spacer
    /// at the right edge. Last comes a separator stretched across the width. Each text and picture
    /// template is copied before it is changed.
    /// </summary>
    protected virtual void RenderHeader(ref Image host, TData data, int hostWidth, out GraphicElement headSeparator)
    {
        //right
        var spacesOfCommonHeader = new ImageElement().SetMargin(Direction.Right, ImageElements["host"].PaddingLeft);
        // Anchored at x = hostWidth with a left margin equal to the host's right padding, so the
        // items placed left of it end that far inside the right edge.
        var spaceBeforeLeagueLogo = new ImageElement().SetMargin(Direction.Left, ImageElements["host"].PaddingRight);
        spaceBeforeLeagueLogo.Position = new Point(hostWidth, 0);

        var headLeagueNamePrintData = TextElements["headLeagueName"].Copy()
            .SetText(data.LeagueName)
            .RenderRightOf(ref host, spacesOfCommonHeader);
        
        // The bullet prefix joins the season to the league name; RenderIf suppresses it when there
        // is no season name.
        var headSeasonNamePrintData = TextElements["headSeasonName"].Copy()
            .SetText($" • {data.SeasonName}")
            .RenderIf(!string.IsNullOrEmpty(data.SeasonName))
            .RenderRightOf(ref host, headLeagueNamePrintData);

        // Anchored to the same left spacer as the league name rather than to it, so it begins its
        // own run at the left edge; a missing or unreadable file gives a null picture from
        // TryImageLoad.
        var mainHeaderPicturePrintData = ImageElements["mainHeaderPicture"]
            .Copy()
            .SetImage(TryImageLoad(data.MainHeaderPicturePath))
            .RenderRightOf(ref host, spacesOfCommonHeader);

        // The main header text follows the picture, and the extended part follows the main text
        // with one leading space.
        var textMainHeaderPrintData = TextElements["headMain"]
            .Copy()
            .SetText(data.MainHeader)
            .RenderRightOf(ref host, mainHeaderPicturePrintData);

        var textMainHeaderExtendedPrintData = TextElements["headMainExtended"]
            .Copy()
            .SetText(" " + data.MainHeaderExtended)
            .RenderIf(!string.IsNullOrEmpty(data.MainHeaderExtended))
            .RenderRightOf(ref host, textMainHeaderPrintData);

        //left
        var leagueLogoPrintData = ImageElements["leagueLogo"]
            .Copy()
            .SetImage(TryImageLoad(data.LeagueLogo))
            .RenderLeftOf(ref host, spaceBeforeLeagueLogo);

        // When there is no weather text, the NoWeather template is merged over this one, so the
        // progress line can use a different layout in that case.
        var headProgressElement = TextElements["headProgress"];
        var headProgressPrintData = headProgressElement
            .Copy()
            .SetText(data.ProgressSeason)
            .UpdateIf(string.IsNullOrEmpty(data.WeatherInfo), TextElements["headProgressNoWeather"])
            .RenderLeftOf(ref host, leagueLogoPrintData);

        TextElement headProgressPercentageElement = TextElements["headProgressPercentage"];
        var weatherElement = TextElements["headWeatherInfo"];
        
        // Progress percentage, session info and weather text are each placed left of the logo, not
        // left of one another; their separate placement comes from their own templates.
        var headProgressPercentagePrintData = headProgressPercentageElement
            .Copy()
            .SetText(data.ProgressSeasonPercentageDescription)
            .RenderIf(!string.IsNullOrEmpty(data.ProgressSeasonPercentageDescription))
            .RenderLeftOf(ref host, leagueLogoPrintData);

        var headSessionInfoElement = TextElements["headSessionInfo"];
        // Session info and duration are joined with a bullet only when a duration exists, e.g.
        // "Race" and "45 min" give "Race • 45 min".
        var headSessionInfoText = data.SessionInfo;
        if (!string.IsNullOrEmpty(data.SessionDuration))
            headSessionInfoText += " • " + data.SessionDuration;
        
        var headSessionInfoPrintData = headSessionInfoElement
            .Copy()
            .SetText(headSessionInfoText)
            .UpdateIf(string.IsNullOrEmpty(data.WeatherInfo), TextElements["headSessionInfoNoWeather"])
            .RenderLeftOf(ref host, leagueLogoPrintData);

        var headWeatherInfoPrintData = weatherElement
            .Copy()
            .SetText(data.WeatherInfo)
            .RenderIf(!string.IsNullOrEmpty(data.WeatherInfo))
            .RenderLeftOf(ref host, leagueLogoPrintData);

        // The weather icon sits left of the weather text and is drawn only when there is weather
        // text; an unknown weather type makes GetWeatherIcon throw.
        _ = ImageElements["weatherIcon"]
            .Copy()
            .SetImage(GetWeatherIcon(data.WeatherType))
            .RenderIf(!string.IsNullOrEmpty(data.WeatherInfo))
            .RenderLeftOf(ref host, headWeatherInfoPrintData);

        // The separator is inset by half of each side padding; e.g. left padding 40, right padding
        // 30, width 900 give margins 20 and 15 and a stretched width of 900 − 35 = 865.
        var separatorSpaceForRightSide = spacesOfCommonHeader.MarginRight / 2;
        var separatorSpaceForLeftSide = spaceBeforeLeagueLogo.MarginLeft / 2;
        var separatorScaleWidth = hostWidth - (separatorSpaceForRightSide + separatorSpaceForLeftSide);
        
        var separatorData = ImageElements["headSeparator"]
            .SetImage(
                GetSeparator()
                    .TransformImageByWidth(separatorScaleWidth))
            .SetMargin(Direction.Left, separatorSpaceForRightSide)
            .SetMargin(Direction.Right, separatorSpaceForLeftSide)
            .Render(ref host);

        headSeparator = separatorData;
    }

    /// <summary>
    /// Empty hook: a subclass can draw below the columns and advance curPosY, which Render then
    /// uses for the final height.
    /// </summary>
    protected virtual void RenderFooter(ref Image host, TData data, ImageElement hostElement, ref int curPosY, in int hostWidth )
    {
        
    }
    
    /// <summary>
    /// Draws the column headers level with the column top, then stacks the line pictures downwards,
    /// leaving posY at the bottom edge of the last line.
    /// </summary>
    protected virtual void RenderColumn(ref Image host, ImageElement lineElement, IList<Image> lines,
        GraphicElement parentLeft, ref int posY, IList<TextElement> columnHeaders)
    {
        // An empty column draws nothing and leaves posY unchanged.
        if (lines == null || lines.Count == 0)
            return;
        //column headers
        if (columnHeaders != null)
        {
            // Headers are given the first line so that headers with X = 0 can be centred on the
            // line width.
            foreach (var columnHeader in columnHeaders)
                RenderColumnHeader(ref host, columnHeader, parentLeft, posY, lines[0]);
        }

        //results
        foreach (var lineImage in lines)
        {
            // The left margin is set to zero because Render has already added it to the cursor, so
            // it is not applied twice; the element is disposed once it has been drawn onto the
            // host.
            lineElement.Copy()
                .SetMargin(Direction.Left, 0)
                .SetImage(lineImage)
                .SetPositionY(posY)
                .RenderRightOf(ref host, parentLeft)
                .Dispose();
            posY += lineImage.Height + GlobalSettings["spacesBetweenLines"];
        }
        // Takes back the spacing added after the final line, so posY is that line's bottom edge
        // (258 in the example above).
        posY -= GlobalSettings["spacesBetweenLines"]; //last strings need other margin
    }

    protected virtual void RenderColumnHeader(ref Image host, TextElement columnHeader,
        GraphicElement parentLeft, int posY, Image parent = null)
    {
        var posX = columnHeader.Position.X;
        if (posX == 0 && parent != null) //auto-center
            posX = parent.Width / 2;
        posX += parentLeft.Position.X + parentLeft.MarginRight;
        
        // The shared "columnHeader" template supplies the base style, and the header's own
        // settings are merged over it before its text and position are set.
        TextElements["columnHeader"]
            .Copy()
            .Update(columnHeader)
            .SetText(columnHeader.Text)
            .SetPositionX(posX)
            .SetPositionY(posY + TextElements["columnHeader"].MarginTop)
            .Render(ref host);
    }
    
    /// <summary>
    /// Builds one picture per driver from the driver line template. The right-hand anchors (jump
    /// text, jump arrow, tyres, main value, team name) are computed from right to left, and then
    /// each line gets every part that the data needs. The returned width is the unscaled template
    /// width.
    /// </summary>
    protected virtual (ImageElement lineElement, IList<Image> lines, IList<TextElement> columnHeaders, int width) GetDriverLines(TData data)
    {
        var drrLines = new List<Image>();
        var thead = new List<TextElement>();
        var lineElement = ImageElements["driverLine"];
        
        // The template is disposed when the method ends; each row draws on its own clone.
        using var drrLine = TryAssetImageLoad(DriverLineFile);
        var lineImageInitialWidth = drrLine.Width;

        var isRenderDriverPicture = data.IsRenderDriverPicture;
        var isRenderDescription = data.IsRenderDriverPictureDescription;
        // Each part is shown for every row if any driver needs it, so columns line up: jump if any
        // driver moved, main value if any has text, tyres if any has a tyre.
        var isRenderJump = data.Drivers.Any(d => d.PositionJump != 0);
        var isRenderMainValue = !data.Drivers.All(d => string.IsNullOrEmpty(d.MainValueString));
        var isRenderTyres = data.Drivers.Any(d => d.Tyres != null);

        // Picture and description are switched off when no driver has one, whatever the data flags
        // say.
        if (data.Drivers.All(d => string.IsNullOrEmpty(d.PicturePath))) isRenderDriverPicture = false;
        if (data.Drivers.All(d => string.IsNullOrEmpty(d.PictureDescription))) isRenderDescription = false;
        // Tyres and the jump share the right-hand slot, and tyres take it.
        if (isRenderTyres) isRenderJump = false;

        var driverPicturePos = ImageElements["driverPicture"].Position;
        var descriptionPosition = TextElements["driverPictureDescription"].Position;
        var driverNamePosition = TextElements["driverName"].Position;
        // E.g. template width 800, right padding 20 and jump right margin 10 put the jump text
        // anchor at 770; the arrow anchor is further left by the jump's left margin and the
        // arrow's right margin.
        var jumpIdentRight = lineImageInitialWidth - lineElement.PaddingRight - TextElements["arrowJump"].MarginRight;
        var jumpArrowIdentRight = jumpIdentRight - TextElements["arrowJump"].MarginLeft -
                                  ImageElements["arrow"].MarginRight;
        var tyresIdentRight = lineImageInitialWidth - lineElement.PaddingRight - ImageElements["driverTyres"].MarginRight;
        var mainValueIdentRight = jumpArrowIdentRight - ImageElements["arrow"].MarginLeft -
                                  TextElements["mainValue"].MarginRight;
        // Without the jump, the main value sits at the right edge, inside the padding and its own
        // margin.
        if(!isRenderJump) mainValueIdentRight = lineImageInitialWidth - lineElement.PaddingRight - TextElements["mainValue"].MarginRight;
        // With tyres, the main value is left of the tyre icon: the tyre anchor minus the tyre's
        // left margin, its scaled width and the value's right margin.
        if (isRenderTyres) mainValueIdentRight = tyresIdentRight - ImageElements["driverTyres"].MarginLeft - ImageElements["driverTyres"].ScaleWidth - TextElements["mainValue"].MarginRight;
        var teamNameIdentRight = mainValueIdentRight - TextElements["teamName"].MarginRight;

        //define max "MainValue" column text length
        if (isRenderMainValue)
        {
            // The team name must end left of the widest main value; e.g. anchor 700, value margins
            // 6 and 10 and a widest text of 84 give 700 − 6 − 84 − 10 = 600.
            var mainValueColumnMaxLength = data.Drivers.Max(d => d.MainValueString.GetTextWidth(TextElements["mainValue"].Font));
            teamNameIdentRight = mainValueIdentRight - TextElements["mainValue"].MarginLeft - mainValueColumnMaxLength - TextElements["teamName"].MarginLeft;
        }

        // A positive X for teamName in the settings overrides the computed anchor.
        if (TextElements["teamName"].Position.X > 0)
            teamNameIdentRight = TextElements["teamName"].Position.X;

        // Without pictures there is no description either, and the name uses the NoPicture
        // position; a picture without a description uses its own name position.
        if (!isRenderDriverPicture)
        {
            isRenderDescription = false;
            driverNamePosition = TextElements["driverNameNoPicture"].Position;
        }
        else if (!isRenderDescription)
        {
            driverNamePosition = TextElements["driverNameWithOnlyPicture"].Position;
        }

        // The main value header uses the main value anchor as its X, so RenderColumnHeader does
        // not centre it on the line.
        if (!string.IsNullOrEmpty(data.MainValueHeader))
        {
            thead.Add(new TextElement
            {
                Text = data.MainValueHeader,
                TextOptions = new TextOptions(GraphicSettingsProvider.defaultFont)
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                },
                Position = new Point(mainValueIdentRight, 0)
            });
        }
        
        for (var i = 0; i < data.Drivers.Count; i++)
        {
            var driver = data.Drivers[i];

            // Each row is drawn on a fresh clone so the template itself stays unchanged.
            var currentLine = drrLine.CloneImage();

            //select line background
            if (i == 0 && data.IsSelectTop1)
                currentLine = currentLine.ColorizeImage(ImageElements["driverLineColorizeTop1"].Color);
            else if (i < 3 && data.IsSelectTop3)
                currentLine = currentLine.ColorizeImage(ImageElements["driverLineColorizeTop3"].Color);
            else if (i > 9 && data.IsSelectOutOf10)
                currentLine = currentLine.ColorizeImage(ImageElements["driverLineColorizeOutOf10"].Color);
            
            // The reserve colour is applied after the rank colours, on top of them.
            if (data.IsSelectReserve && driver.Role == DriverRole.Reserve)
                currentLine = currentLine.ColorizeImage(ImageElements["driverLineColorizeReserve"].Color);

            //position
            TextElements["driverPosition"]
                .Copy()
                .SetText(driver.Position)
                .SetVerticalCenterOf(currentLine)
                .Render(ref currentLine);

            //team label
            if (driver.TeamColor.GetColor().IsDefault() == false)
            {
                
                // A copy is used so the position change below does not alter the settings entry.
                var imgTeamLabelElement = ImageElements["teamLabel"].Copy();
                
                // A positive left margin moves the label to just right of the team name anchor,
                // e.g. anchor 600 and margin 8 give x = 608; otherwise the configured position is
                // kept.
                if (imgTeamLabelElement.MarginLeft > 0)
                { 
                    imgTeamLabelElement= imgTeamLabelElement.SetPositionX(teamNameIdentRight + imgTeamLabelElement.MarginLeft);
                }
                
                // The label is a filled rectangle teamLabelWidth by teamLabelHeight with its
                // top-left corner at the label position; it is skipped above when the team colour
                // is the default.
                currentLine.Mutate(x =>
                    x.FillPolygon(driver.TeamColor.GetColor(),
                        new PointF(imgTeamLabelElement.Position.X, imgTeamLabelElement.Position.Y),
                        new PointF(imgTeamLabelElement.Position.X + GlobalSettings["teamLabelWidth"], imgTeamLabelElement.Position.Y),
                        new PointF(imgTeamLabelElement.Position.X + GlobalSettings["teamLabelWidth"],
                            imgTeamLabelElement.Position.Y + GlobalSettings["teamLabelHeight"]),
                        new PointF(imgTeamLabelElement.Position.X,
                            imgTeamLabelElement.Position.Y + GlobalSettings["teamLabelHeight"])
                    )
                );
            }

            //driver picture
            if (isRenderDriverPicture)
            {
                // Pictures are loaded from disk for each row and are not cached; a missing file
                // gives null.
                var driverPic = TryImageLoad(driver.PicturePath);
                ImageElements["driverPicture"]
                    .Copy()
                    .SetImage(driverPic)
                    .SetVerticalCenterOf(currentLine)
                    .Render(ref currentLine)
                    .Dispose();
            }
            
            //driver picture description
            if (isRenderDescription)
            {
                _ = TextElements["driverPictureDescription"]
                    .Copy()
                    .SetText(driver.PictureDescription)
                    .SetVerticalCenterOf(currentLine)
                    .Render(ref currentLine);
            }

            //position jump
            if (isRenderJump && driver.PositionJump != 0)
            {
                // A negative jump draws the down arrow, and the text shows only the size, e.g. −3
                // gives the down arrow and "3", with the up or down template chosen by the sign.
                var driverJump = driver.PositionJump < 0 ? GetImageArrowDown() : GetImageArrowUp();
                
                ImageElements["arrow"]
                    .Copy()
                    .SetImage(driverJump)
                    .SetVerticalCenterOf(currentLine)
                    .SetPositionX(jumpArrowIdentRight)
                    .Render(ref currentLine)
                    .Dispose();

                _ = TextElements["arrowJump"]
                    .Copy()
                    .SetText(Math.Abs(driver.PositionJump).ToString())
                    .UpdateIf(driver.PositionJump > 0, TextElements["arrowJumpUp"])
                    .UpdateIf(driver.PositionJump < 0, TextElements["arrowJumpDown"])
                    .SetVerticalCenterOf(currentLine)
                    .SetPositionX(jumpIdentRight)
                    .Render(ref currentLine);
            }
            
            //driver tyre
            if (isRenderTyres && driver.Tyres.HasValue)
            {
                // Only drivers with a tyre value get an icon; the others leave the slot empty.
                ImageElements["driverTyres"]
                    .Copy()
                    .SetImage(GetTyresIcon(driver.Tyres.Value))
                    .SetVerticalCenterOf(currentLine)
                    .SetPositionX(tyresIdentRight)
                    .Render(ref currentLine)
                    .Dispose();
            }
            
            //main value
            if (isRenderMainValue)
            {
                // The templates are merged in order, so rating styling is applied after selection
                // styling and overrides what they share; the value is then coloured by its rating
                // when it is a rating.
                TextElements["mainValue"]
                    .Copy()
                    .SetText(driver.MainValueString)
                    .UpdateIf(driver.MainValue.IsSelect, TextElements["mainValueSelect"])
                    .UpdateIf(driver.MainValue.LogicalType == DataValueType.Rating, TextElements["dataTextRatingColor"])
                    .ColorizeAsRatingIf(driver.MainValue, driver.MainValue.LogicalType == DataValueType.Rating)
                    .SetVerticalCenterOf(currentLine)
                    .SetPositionX(mainValueIdentRight)
                    .Render(ref currentLine);
            }

            //team name
            var teamNameData =  TextElements["teamName"]
                .Copy()
                .SetText(driver.Team)
                .SetVerticalCenterOf(currentLine)
                .SetPositionX(teamNameIdentRight)
                .Render(ref currentLine);

            //badges
            var badgeIcons = GetDriverBadgeIcons(driver.BadgeIcons);
            // Collects the badge icons with their margins set: the first icon takes the badge
            // text's left margin, later icons have no left margin, and every icon except the last
            // gets its right padding as its right margin.
            var badgeIconElements = new List<ImageElement>();
            // The summed widths, margins included, are taken from the space left for the driver
            // name.
            var badgeIconsWidth = 0;
            var badgeElement = TextElements["driverBadge"].Copy().SetText(driver.Badge);
            if (badgeIcons != null)
            {
                for (var index = 0; index < badgeIcons.Count; index++)
                {
                    var badgeIcon = badgeIcons[index];
                    // Icons take the badge text's Y, so icons and text share a baseline position.
                    var badgeIconElement = ImageElements["driverBadgeIcon"].Copy().SetImage(badgeIcon)
                        .SetPositionY(badgeElement.Position.Y).ProcessScaling();
                    if (index == 0)
                        badgeIconElement = badgeIconElement.SetMargin(Direction.Left,
                            badgeIconElement.MarginLeft + badgeElement.MarginLeft);
                    if (index == 0 && badgeIcons.Count > 1)
                        badgeIconElement = badgeIconElement.SetMargin(Direction.Right, badgeIconElement.PaddingRight);
                    if (index > 0 && index < badgeIcons.Count-1)
                        badgeIconElement = badgeIconElement.SetMargin(Direction.Left, 0)
                            .SetMargin(Direction.Right, badgeIconElement.PaddingRight);
                    if (index > 0 && index == badgeIcons.Count-1)
                        badgeIconElement = badgeIconElement.SetMargin(Direction.Left, 0);

                    badgeIconsWidth += badgeIconElement.GetWidth(true);
                    badgeIconElements.Add(badgeIconElement);
                }

                // Once icons are present the gap before the badge text is carried by the icons, so
                // the text's own left margin is removed.
                badgeElement.SetMargin(Direction.Left, 0);
            }
            
            //driver name and badge
            var driverNamePositionX = driverNamePosition.X;
            // The name is compressed to the space left before the team name; e.g. 600 − team 150 −
            // badge 30 − icons 40 − name X 90 − free space 10 leaves 280. A driver who did not
            // finish gets the DNF style.
            var driverNameData = TextElements["driverName"]
                .Copy()
                .SetText(driver.Name)
                .UpdateIf(!driver.IsFinished, TextElements["driverNameDnf"])
                .Compress(teamNameIdentRight - teamNameData.GetWidth() - badgeElement.GetWidth(true) - badgeIconsWidth - driverNamePositionX - GlobalSettings["driverNameCompressFreeSpace"]) //dynamic compressing
                .SetPosition(driverNamePosition) //position after compress
                .SetVerticalCenterOf(currentLine)
                .Render(ref currentLine)
                .MovePositionRight();

            // The rendered name element is the anchor: without icons the badge text follows it
            // directly, otherwise each icon chains from the previous one and the text follows the
            // last icon.
            if (badgeIcons == null)
            {
                badgeElement.RenderRightOf(ref currentLine, driverNameData);
            }
            else
            {
                GraphicElement parent = driverNameData;
                foreach (var badgeIconElement in badgeIconElements)
                {
                    parent = badgeIconElement.RenderRightOf(ref currentLine, parent);
                }

                badgeElement.RenderRightOf(ref currentLine, parent);
            }

            // The caller owns these pictures; RenderColumn disposes each drawing element after it
            // has been drawn onto the host.
            drrLines.Add(currentLine);
        }
        return (
            lineElement,
            drrLines, 
            thead,
            lineImageInitialWidth
            );
    }

    /// <summary>
    /// Decodes each badge from its raw PNG bytes and drops the ones that fail; returns null both
    /// for no input and for no decodable badge, which callers test for.
    /// </summary>
    protected IList<Image> GetDriverBadgeIcons(IEnumerable<ImageData> badgeIcons)
    {
        if (badgeIcons == null || !badgeIcons.Any())
            return null;

        var images = new List<Image>();
        foreach (var badge in badgeIcons)
        {
            var img = TryImageLoad(badge.PngRaw);
            if (img != null)
                images.Add(img);
        }

        if (images.Count == 0)
            return null;

        return images;
    }
    
    /// <summary>
    /// Returns the empty tuple, which Render skips, for a missing column, a group marker, no values
    /// or only blank values. The line style depends on the previous column: the same positive
    /// GroupId gives the in-group style, and a preceding group marker gives the separator style,
    /// which is merged last.
    /// </summary>
    protected (ImageElement lineElement, IList<Image> lines, IList<TextElement> headers, int width) GetDataColumnItems(ColumnDataValues columnData, ColumnDataValues prevColumnData = null)
    {
        if (columnData == null || columnData.DataValues == null || columnData.Type == DataValueType.Group || columnData.DataValues.Count == 0
            || columnData.DataValues.All(d => string.IsNullOrEmpty(d.Value))) 
            return (null, null, null, 0);
        
        var dataLineElement = ImageElements["dataLine"].Copy();
        
        if(columnData.GroupId > 0 && prevColumnData != null && prevColumnData.GroupId == columnData.GroupId)
        {
            dataLineElement.Update(ImageElements["dataLineIntoGroup"]);
        }
        if (prevColumnData != null && prevColumnData.Type == DataValueType.Group)
        {
            dataLineElement.Update(ImageElements["dataLineSeparator"]);
        }
        
        var dataTemp = TextElements["dataTextStandart"];
        var dataTempSel = TextElements["dataTextStandartSelected"];
        
        var thead = new List<TextElement>();
        // The header has X = 0, so RenderColumnHeader centres it on the line.
        if (!string.IsNullOrEmpty(columnData.Header))
            thead.Add(new TextElement(columnData.Header));
        
        // No selected line element is passed, so selected cells change only their text style, not
        // the line colour.
        var lines = GetDataColumnImages(
            columnData.DataValues,
            out var width,
            dataLineElement,
            dataTemp,
            null,
            dataTempSel);
        return (dataLineElement, lines, thead, width);
    }
    
    /// <summary>
    /// The column width is the widest value text plus the line's left and right padding, e.g. 58 +
    /// 12 + 12 = 82. The line picture is stretched to that width once and cloned for each value,
    /// and the text is centred both ways. An empty sequence makes Max throw
    /// InvalidOperationException.
    /// </summary>
    protected virtual IList<Image> GetDataColumnImages(IEnumerable<DataValue> data,
        out int width, ImageElement lineElement = null, TextElement textElement = null,
        ImageElement lineSelectedElement = null,
        TextElement textSelectedElement = null)
    {
        var imageElements = new List<Image>();
        var dataLineImage = GetDataLine();
        var dataImageElement = ImageElements["dataLine"].Copy().SetImage(dataLineImage);
        
        var dataTemp = TextElements["dataTextStandart"].Copy();
        var dataTempRating = TextElements["dataTextRating"];
        var dataTempTime = TextElements["dataTextTime"];
        
        // A given line element is merged over the data line, and the line is coloured only when
        // that element has a non-default colour.
        if (lineElement != null)
        {
            dataImageElement
                .Update(lineElement)
                .ColorizeIf(!lineElement.Color.IsDefault());
        }
        if (textElement != null)
        {
            dataTemp.Update(textElement);
        }

        // From here the parameters refer to the merged elements, not to the caller's templates.
        lineElement = dataImageElement;
        textElement = dataTemp;

        width = data.Max(d => d.Value.GetTextWidth(textElement.Font));
        width += lineElement.PaddingLeft + lineElement.PaddingRight;
        dataLineImage = dataLineImage.TransformImageByWidth(width);

        foreach (var dataItem in data)
        {
            var dataLine = dataLineImage.CloneImage();
            // A selected row gets the selected line colour only when that element exists and has a
            // non-default colour.
            if (dataItem.IsSelect && lineSelectedElement != null && !lineSelectedElement.Color.IsDefault())
                dataLine = dataLine.ColorizeImage(lineSelectedElement.Color);

            //overlap text data to image
            textElement.Copy()
                .SetText(dataItem.Value)
                .UpdateIf(dataItem.LogicalType == DataValueType.Rating, dataTempRating)
                .UpdateIf(dataItem.LogicalType == DataValueType.Time || dataItem.LogicalType == DataValueType.Text, dataTempTime)
                .ColorizeAsRatingIf(dataItem, dataItem.LogicalType == DataValueType.Rating)
                .UpdateIf(dataItem.IsSelect && textSelectedElement != null, textSelectedElement)
                .SetHorizontalCenterOf(dataLine)
                .SetVerticalCenterOf(dataLine)
                .Render(ref dataLine);

            imageElements.Add(dataLine);
        }

        return imageElements;
    }
    
    protected virtual IList<Image> GetDataColumnImages(IEnumerable<(string value, bool isSelected)> data,
        out int width, ImageElement lineElement = null, TextElement textElement = null, ImageElement lineSelectedElement = null,
        TextElement textSelectedElement = null)
    {
        // Tuple values are wrapped as Number values, so none of the rating or time templates apply
        // to them.
        var enumerable = data.Select(d => new DataValue() { Value = d.value, IsSelect = d.isSelected, LogicalType = DataValueType.Number });
        return GetDataColumnImages(enumerable, out width, lineElement, textElement, lineSelectedElement, textSelectedElement);
    }
    
    /// <summary>
    /// Builds one picture per driver with a tyre icon for each stint, optionally followed by its
    /// lap count or percentage. The column width is the widest driver's stint run plus the line
    /// paddings. Drivers with no stints get a blank line so rows stay aligned with the other
    /// columns.
    /// </summary>
    protected virtual (ImageElement lineElement, IList<Image> lines, IList<TextElement> headers, int width) GetStintsLines(ColumnDataValues columnStints)
    {
        var dataLineElement = ImageElements["dataLineStints"];

        //is not visible
        if (!columnStints.IsVisible || columnStints.TyresStints.All(d => d == null || d.Count() == 0))
        {
            return (null, null, null, 0);
        }

        var strings = new List<Image>();
        var thead = new List<TextElement> { new (columnStints.Header) };
        
        var dataLineImage = GetDataLine();
        var tyreElement = ImageElements["tyreStint"];
        var lapsElement = TextElements["dataTextStints"];
        
        if (columnStints.IsShowStintsAsPercentage)
        {
            // The left margin is copied explicitly as well as merged.
            lapsElement.Update(TextElements["dataTextStintsPercent"]);
            lapsElement.MarginLeft = TextElements["dataTextStintsPercent"].MarginLeft;
        }
        
        var isSaveLapsMargin = true; //defines adding laps after every stint or not 
        var additionalSign = string.Empty;
        if (columnStints.IsShowStintsAsPercentage)
            additionalSign = "%";
        // When every lap count is zero, no lap text is drawn and the width only packs the tyre
        // icons.
        if (columnStints.TyresStints.Where(d => d != null).All(d => d.All(s => s.Laps == 0)))
            isSaveLapsMargin = false;
        
        //intermediate width calculation
        var intermediateWidth = 0;
        if(isSaveLapsMargin)
            intermediateWidth = columnStints.TyresStints.Where(d => d != null)
                .Max(d =>
                {
                    // E.g. two stints with tyre width 24, text width 14, tyre right margin 2 and
                    // lap margins 4 and 6: each stint adds 50, so 100 − 6 = 94.
                    var tmpWidh = 0;
                    foreach (var stint in d)
                    {
                        tmpWidh += tyreElement.ScaleWidth 
                                   + (stint.Laps+additionalSign).GetTextWidth(lapsElement.Font) + tyreElement.MarginRight + lapsElement.MarginLeft + lapsElement.MarginRight;
                    }
                    // The last stint needs no trailing lap margin.
                    tmpWidh -= lapsElement.MarginRight;
                
                    return tmpWidh;
                });
        else intermediateWidth = columnStints.TyresStints.Where(d => d != null)
            .Max(d =>
            {
                // E.g. three tyres 24 wide with right margin 2: 3 × 26 − 2 = 76.
                var tmpWidh = 0;
                foreach (var stint in d)
                {
                    tmpWidh += tyreElement.ScaleWidth + tyreElement.MarginRight;
                }
                tmpWidh -= tyreElement.MarginRight;
                
                return tmpWidh;
            });
            
        // Column width adds the stint line's left and right padding to the widest driver's
        // content.
        var width = dataLineElement.PaddingLeft + dataLineElement.PaddingRight + intermediateWidth;

        dataLineImage = dataLineImage.TransformImageByWidth(width);

        foreach (var stints in columnStints.TyresStints)
        {
            var dataLine = dataLineImage.CloneImage();

            if (stints != null)
            {
                //overlap tyres to image
                var currentPositionElement = new GraphicElement
                {
                    Position = new Point(dataLineElement.PaddingLeft, 0)
                };
                // The cursor starts at the line's left padding and then moves to each drawn tyre
                // and each lap text, so every item is placed right of the one before it.
                foreach (var stint in stints)
                {
                    var tyre = tyreElement.Copy()
                        .SetImage(GetTyresIcon(stint.Tyres))
                        .SetVerticalCenterOf(dataLine)
                        .RenderRightOf(ref dataLine, currentPositionElement);

                    currentPositionElement = tyre;

                    //after every tyre adding laps is optional
                    if (isSaveLapsMargin)
                    {
                        // The gap from tyre to lap text is the tyre's right margin plus the text's
                        // left margin; the text's position is then shifted back by that left
                        // margin so the next tyre is measured from the text itself.
                        currentPositionElement.SetMargin(Direction.Right, currentPositionElement.MarginRight + lapsElement.MarginLeft);
                        var laps = lapsElement.Copy()
                        .SetText(stint.Laps + additionalSign)
                        .SetVerticalCenterOf(dataLine)
                        .RenderRightOf(ref dataLine, currentPositionElement)
                        .AddPositionX(-lapsElement.MarginLeft);
                    
                        currentPositionElement = laps;
                    }
                }
            }
            strings.Add(dataLine);
        }
        return (dataLineElement, strings, thead, width);
    }

    /// <summary>
    /// Builds the stints column from the drivers' values under the fixed header "Stints" and hands
    /// it to the column overload.
    /// </summary>
    protected virtual (ImageElement lineElement, IList<Image> lines, IList<TextElement> headers, int width) GetStintsLines(Data data)
    {
        var columnStints = new ColumnDataValues
        {
            Header = "Stints",
            Type = DataValueType.Stints
        };
        columnStints = ColumnDataValues.TransponseColumn(data.Drivers.ToList<IDriverDataValues>(), columnStints, 0);

        return GetStintsLines(columnStints);
    }

    /// <summary>
    /// Draws the footer text left-aligned at the left padding plus the text margin and wraps it
    /// inside the right padding; e.g. width 900, padding 40 each side and margin 10 give a wrap
    /// length of 900 − 50 − 40 = 810. curPosY then moves past the margin and the rendered height.
    /// </summary>
    protected virtual void RenderFooterDescription(ref Image host, Data data, ImageElement hostElement, ref int curPosY,
        int maxWidthHost)
    {
        if (string.IsNullOrEmpty(data.FooterDescription))
            return;
        var textElement = TextElements["footerDescription"];
        var posX = hostElement.PaddingLeft + textElement.MarginLeft;

        curPosY += textElement.MarginTop;
        // The options are set on the settings entry before it is copied, so the copy carries the
        // wrapping settings.
        textElement.TextOptions = new TextOptions(textElement.Font)
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            WrappingLength = (maxWidthHost - posX - hostElement.PaddingRight)
        };
        textElement = textElement.Copy()
            .SetText(data.FooterDescription)
            .SetPositionX(posX)
            .SetPositionY(curPosY)
            .Render(ref host);
        curPosY += textElement.GetTextHeight(true);
    }

    /// <summary>
    /// Returns null for a missing file and for any load error, so optional pictures simply drop
    /// out.
    /// </summary>
    protected Image TryImageLoad(string path)
    {
        if (!File.Exists(path))
            return null;
        Image img;
        try
        {
            img = Image.Load(path);
        }
        catch
        {
            return null;
        }

        return img;
    }

    /// <summary>
    /// The bytes are decoded as PNG only; null input or a decode failure gives null.
    /// </summary>
    protected Image TryImageLoad(byte[] rawBytes)
    {
        if (rawBytes == null)
            return null;
        Image img;
        try
        {
            img = Image.Load(rawBytes, new PngDecoder());
        }
        catch
        {
            return null;
        }

        return img;
    }

    /// <summary>
    /// Any load failure, including a file that exists but cannot be decoded, becomes
    /// FileNotFoundException with the path, so a missing required asset stops the render.
    /// </summary>
    protected Image TryAssetImageLoad(string path)
    {
        Image img;
        try
        {
            img = Image.Load(path);
        }
        catch
        {
            throw new FileNotFoundException(path);
        }

        return img;
    }

    /// <summary>
    /// Draws the header, driver and data texts in a row on a transparent canvas the size of the
    /// badge picture, with an optional tyre icon after them. The badge background is then stretched
    /// to the content width plus the right padding, and the canvas is drawn over it.
    /// </summary>
    protected Image RenderBadge(BadgeType badgeType, string header, string driver, string data, TyresType? tyres = null)
    {
        var badge = GetBadgeImage(badgeType);
        // A new Rgba32 image starts with all pixels transparent, so only the drawn text covers the
        // background.
        Image temp = new Image<Rgba32>(badge.Width, badge.Height);
        var hostElement = ImageElements["badge"];
        var badgeHeader = TextElements["badgeHeader"];
        var badgeDriver = TextElements["badgeDriver"];
        var badgeData = TextElements["badgeData"];
        var badgeTyres = ImageElements["badgeTyres"];

        badgeHeader = badgeHeader.Copy()
            .SetText(header)
            .SetVerticalCenterOf(badge)
            .SetPositionX(hostElement.PaddingLeft)
            .Render(ref temp)
            .MovePositionRight();
        
        badgeDriver = badgeDriver.Copy()
            .SetText(driver)
            .SetVerticalCenterOf(badge)
            .RenderRightOf(ref temp, badgeHeader);
        
        badgeData = badgeData.Copy()
            .SetText(data)
            .SetVerticalCenterOf(badge)
            .RenderRightOf(ref temp, badgeDriver);

        // The content width starts from the data text's X; a tyre icon adds its left margin and
        // scaled width.
        var hostWidth = badgeData.Position.X;
        if (tyres.HasValue)
        {
            badgeTyres.Copy()
                .SetImage(GetTyresIcon(tyres.Value))
                .SetVerticalCenterOf(badge)
                .RenderRightOf(ref temp, badgeData);
            hostWidth += badgeTyres.MarginLeft + badgeTyres.ScaleWidth;
        }

        // The background is stretched after the content is known, so the badge grows with its
        // text.
        badge = badge.TransformImageByWidth(hostWidth + hostElement.PaddingRight);

        new ImageElement().SetImage(temp).Render(ref badge).Dispose();
        return badge;
    }

    /// <summary>
    /// Places pictures left to right and starts a new row when the next picture would cross the
    /// right padding edge. curPosX = 0 marks the start of a row and is replaced by the left padding
    /// plus margin. E.g. width 500, padding 20 and margins 5 with pictures 100 wide put them at 25,
    /// 130, 235 and 340, and a fifth would wrap because 445 + 100 &gt; 480.
    /// </summary>
    protected void RenderImagesWrap(ref Image host, IList<Image> images, ImageElement hostElement,
        ImageElement imageElement, int maxWidthHost, ref int curPosY)
    {
        if (images == null || images.Count == 0)
            return;

        curPosY += imageElement.MarginTop;
        var curPosX = 0;
        foreach (var img in images)
        {
            if (curPosX + img.Width > maxWidthHost - hostElement.PaddingRight)
            {
                curPosX = 0;
                // The row step uses the height of the picture being wrapped plus the bottom
                // margin.
                curPosY += img.Height + imageElement.MarginBottom;
            }

            if (curPosX == 0)
                curPosX = hostElement.PaddingLeft + imageElement.MarginLeft;
            var pos = new Point(curPosX, curPosY);
            host.Mutate(x => x.DrawImage(img, pos, 1f));

            curPosX += img.Width + imageElement.MarginRight;
        }

        // The last row's height is taken from the first picture, so pictures of one height are
        // assumed here.
        curPosY += images[0].Height;
    }

    /// <summary>
    /// Loads each path once through TryAssetImageLoad, so a missing asset throws, and then hands
    /// out a clone each time.
    /// </summary>
    private Image GetAsset(string path)
    {
        if (!_assetsCache.ContainsKey(path))
            _assetsCache[path] = TryAssetImageLoad(path);
        // Cloning with a no-op step (GetCurrentSize only reads the size) gives an independent copy
        // of the cached picture.
        return _assetsCache[path].Clone(x => x.GetCurrentSize());
    }
    
    protected Image GetDriverLine() =>
        GetAsset(DriverLineFile);
    protected Image GetImageArrowUp()
    {
        var driverJump = PathManager.GetPath("assets_common", "arrow_up.png");
        return GetAsset(driverJump);
    }
    protected Image GetImageArrowDown()
    {
        var driverJump = PathManager.GetPath("assets_common", "arrow_down.png");
        return GetAsset(driverJump);
    }
    protected Image GetSeparator()
    {
        var separatorPath = PathManager.GetPath("assets_common", "separator.png");
        return GetAsset(separatorPath);
    }
    
    protected Image GetBackground()
    {
        var bgPath = PathManager.GetPath("assets_common", "bg.png");
        return GetAsset(bgPath);
    }
    
    protected Image GetDataLine()
    {
        var dataLinePath = PathManager.GetPath("assets_common", "data_line.png");
        return GetAsset(dataLinePath);
    }

    /// <summary>
    /// Each weather type maps to a fixed icon; any other value throws InvalidOperationException.
    /// </summary>
    protected Image GetWeatherIcon(WeatherType weatherType)
    {
        switch (weatherType)
        {
            case WeatherType.Clear:
                return GetAsset(PathManager.GetPath("weather", "weather_clear.png"));
            case WeatherType.LightCloud:
                return GetAsset(PathManager.GetPath("weather", "weather_light_cloud.png"));
            case WeatherType.Overcast:
                return GetAsset(PathManager.GetPath("weather", "weather_overcast.png"));
            case WeatherType.LightRain:
                return GetAsset(PathManager.GetPath("weather", "weather_light_rain.png"));
            case WeatherType.HeavyRain:
                return GetAsset(PathManager.GetPath("weather", "weather_heavy_rain.png"));
            case WeatherType.Storm:
                return GetAsset(PathManager.GetPath("weather", "weather_storm.png"));
            default:
                throw new InvalidOperationException();
        }
    }
    
    /// <summary>
    /// Each tyre type maps to a fixed icon; any other value throws InvalidOperationException.
    /// </summary>
    protected Image GetTyresIcon(TyresType tyresType)
    {
        switch (tyresType)
        {
            case TyresType.Soft:
                return GetAsset(PathManager.GetPath("tyres", "tyres_soft.png"));
            case TyresType.Medium:
                return GetAsset(PathManager.GetPath("tyres", "tyres_medium.png"));
            case TyresType.Hard:
                return GetAsset(PathManager.GetPath("tyres", "tyres_hard.png"));
            case TyresType.Inter:
                return GetAsset(PathManager.GetPath("tyres", "tyres_inter.png"));
            case TyresType.Wet:
                return GetAsset(PathManager.GetPath("tyres", "tyres_wet.png"));
            default:
                throw new InvalidOperationException();
        }
    }
    
    /// <summary>
    /// Only the purple and yellow badge types have a picture; any other value throws.
    /// </summary>
    protected Image GetBadgeImage(BadgeType badgeType)
    {
        switch (badgeType)
        {
            case BadgeType.Purple:
                return GetAsset(PathManager.GetPath("assets_common", "badge_purple.png"));
            case BadgeType.Yellow:
                return GetAsset(PathManager.GetPath("assets_common", "badge_yellow.png"));
            default:
                throw new InvalidOperationException();
        }
    }
    
    /// <summary>
    /// Returns null for an empty name or a missing file, and otherwise whatever TryImageLoad gives.
    /// </summary>
    protected Image GetDriverBadgeIcon(string nameIcon)
    {
        if (string.IsNullOrEmpty(nameIcon))
            return null;
        // The icon path is relative, so it depends on the working directory.
        var pathIcon = Path.Combine("images/badges", nameIcon + ".png");
        if (!File.Exists(pathIcon))
            return null;
        return TryImageLoad(pathIcon);
    }
    
    /// <summary>
    /// Scales the width to OutputImageQuality percent, rounding up; a height of 0 keeps the aspect
    /// ratio in ImageSharp. E.g. 1000 px at 75 gives 750, and 1001 px at 75 gives 750.75, rounded
    /// up to 751.
    /// </summary>
    private void ScaleHost(ref Image host, TData data)
    {
        // At exactly 100 no resampling is done.
        if (data.OutputImageQuality == 100)
            return;
        var nativeWidth = host.Width;
        var scaleWidth = Convert.ToInt32(Math.Ceiling(nativeWidth / 100.0 * data.OutputImageQuality));
        host.Mutate(x => x.Resize(scaleWidth, 0, KnownResamplers.Lanczos8));
    }
}
