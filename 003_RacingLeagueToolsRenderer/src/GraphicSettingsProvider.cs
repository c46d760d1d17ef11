/*
 * Builds the fonts, text alignment presets and layered GraphicSettings used to render league
 * graphics, and writes default JSON templates for mods. Init loads three font files into a shared
 * FontCollection and builds nine TextOptions presets from a 14-point font; every settings builder
 * below reads these static fields, so Init must run before any settings are requested. GetSettings
 * starts from the base layer, which already includes the user's render_base.json, then imports the
 * hard-coded layer for the data type, then that type's user JSON file. The JSON file names come
 * from the data class name. When a new mod is created, each built-in layer is exported as a
 * template file, and any file already on disk is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using RacingLeagueTools.Renderer.Helpers;
using RacingLeagueTools.Renderer.Models.Data;
using RacingLeagueTools.SharedLibrary.Interfaces;
using static RacingLeagueTools.SharedLibrary.ObjectManager;
using RacingLeagueTools.SharedLibrary.Models;
using Fonts = SixLabors.Fonts;

namespace RacingLeagueTools.Renderer
{
    /// <summary>
    /// Static holder; all state lives in public static fields that are replaced in place when fonts
    /// are reloaded.
    /// </summary>
    public static class GraphicSettingsProvider
    {
        /// <summary>
        /// Replaced with a fresh collection on every InitDefaultFonts run; CreateFontFamily adds
        /// files to whichever collection is current at that moment.
        /// </summary>
        public static FontCollection fontCollection;
        /// <summary>
        /// These three families are set by InitDefaultFonts and read by every settings builder
        /// below, so they are null until Init has run.
        /// </summary>
        public static FontFamily fontF1Regular;
        public static FontFamily fontF1Bold;
        public static FontFamily fontF1Wide;
        /// <summary>
        /// Created at 14 points. It is only the base font of the TextOptions presets; text elements
        /// below set their own Font.
        /// </summary>
        public static Font defaultFont;

        public static Dictionary<string, FontFamily> FontSet = new();

        /// <summary>
        /// Each preset is a single shared TextOptions instance referenced by many text elements, so
        /// changing a property on one changes every element that uses it.
        /// </summary>
        public static TextOptions textOptionsLeftAndTopAlignment;
        public static TextOptions textOptionsCenterAndTopAlignment;
        public static TextOptions textOptionsLeftAndBottomAlignment;
        public static TextOptions textOptionsCenterAndBottomAlignment;
        public static TextOptions textOptionsRightAndBottomAlignment;
        public static TextOptions textOptionsRightAndTopAlignment;
        public static TextOptions textOptionsLeftAndCenterAlignment;
        public static TextOptions textOptionsCenterAndCenterAlignment;
        public static TextOptions textOptionsRightAndCenterAlignment;

        /// <summary>
        /// Entry point: loads fonts unconditionally once, then hooks mod events so new mods receive
        /// templates and mod switches reload fonts.
        /// </summary>
        public static async Task Init()
        {
            // Forced so the font fields are filled even when the current mod uses the new
            // renderer; without this the builders would dereference null families.
            InitDefaultFonts(true);

            // CreateDefaultSettings catches its own errors, so a failed template export does not
            // surface through this event handler.
            ModManager.CreatedNewMod += async (object _, ModChangedArgs args) => await CreateDefaultSettings(args.Mod);
            // Not forced here, so switching to a mod with IsNewRenderer keeps the fonts and
            // presets from the previous load.
            ModManager.CurrentModChanged += (object _, ModChangedArgs mod) => InitDefaultFonts();
        }

        /// <summary>
        /// Rebuilds the font collection, the three families, the default font and all nine
        /// alignment presets in one pass, skipping the rebuild for new-renderer mods unless forced.
        /// </summary>
        private static void InitDefaultFonts(bool isForce = false)
        {
            // With isForce false the current mod is read, so this path relies on
            // ModManager.CurrentMod being set.
            if (!isForce && ModManager.CurrentMod.IsNewRenderer)
                return;

            // A new collection drops families added earlier through CreateFontFamily from the
            // current collection. Callers that still hold those FontFamily values keep them.
            fontCollection = new();

            // The files are looked up under the "fonts" folder through GetRequiredPath; if a file
            // cannot be resolved, the remaining fields are left unchanged from the previous load.
            fontF1Regular = fontCollection.Add(PathManager.GetRequiredPath("fonts", "Formula1-Regular.ttf"));
            fontF1Bold = fontCollection.Add(PathManager.GetRequiredPath("fonts", "Formula1-Bold.ttf"));
            fontF1Wide = fontCollection.Add(PathManager.GetRequiredPath("fonts", "Formula1-Wide.ttf"));

            // Size 14 is what any element that relies only on a preset's font would be measured
            // with.
            defaultFont = fontF1Regular.CreateFont(14);

            // The presets cover every combination of Left/Center/Right with Top/Center/Bottom.
            // Their names give horizontal first and vertical second.
            textOptionsLeftAndTopAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                VerticalAlignment = Fonts.VerticalAlignment.Top
            };

            textOptionsCenterAndTopAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Center,
                VerticalAlignment = Fonts.VerticalAlignment.Top
            };

            textOptionsRightAndTopAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                VerticalAlignment = Fonts.VerticalAlignment.Top
            };

            textOptionsLeftAndBottomAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                VerticalAlignment = Fonts.VerticalAlignment.Bottom
            };

            textOptionsRightAndBottomAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                VerticalAlignment = Fonts.VerticalAlignment.Bottom
            };

            textOptionsCenterAndBottomAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Center,
                VerticalAlignment = Fonts.VerticalAlignment.Bottom
            };

            textOptionsLeftAndCenterAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                VerticalAlignment = Fonts.VerticalAlignment.Center
            };

            textOptionsCenterAndCenterAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Center,
                VerticalAlignment = Fonts.VerticalAlignment.Center
            };

            textOptionsRightAndCenterAlignment = new(defaultFont)
            {
                HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                VerticalAlignment = Fonts.VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Resolves a font by name: an installed system family wins; otherwise the name is treated
        /// as a file under the "fonts" folder and added to the current collection.
        /// </summary>
        public static FontFamily CreateFontFamily(string fileName)
        {
            // TryGet matches a family name, not a file name, so "Arial" can resolve here while
            // "Arial.ttf" falls through to the file lookup.
            if (SystemFonts.TryGet(fileName, out var systemFontFamily))
            {
                return systemFontFamily;
            }

            // Example: "MyFont" becomes "MyFont.ttf", while "MyFont.otf" is kept as is because it
            // already has an extension.
            if (!Path.HasExtension(fileName))
                fileName += ".ttf";

            // Uses the static fontCollection, which is null until InitDefaultFonts has run at
            // least once.
            return fontCollection.Add(PathManager.GetRequiredPath("fonts", fileName));
        }

        #region settings provider

        /// <summary>
        /// Writes one settings layer as a JSON template under directory/templates, named after the
        /// data type.
        /// </summary>
        static async Task ExportSettings<T>(T data, GraphicSettings settings, string directory = null) where T : Data
        {
            string file = GetSettingsFullFileName(data, true, directory);

            // An existing template is never overwritten, so edits a user made to a template
            // survive later exports.
            if (!File.Exists(file))
                await Serialize(settings, file);
        }

        /// <summary>
        /// Creates the render_graphic_settings/templates folder for a new mod and fills it with one
        /// template per layer plus a readme. Every failure is swallowed.
        /// </summary>
        static async Task CreateDefaultSettings(ModDescription mod)
        {
            // Mods using the new renderer get no templates.
            if (mod.IsNewRenderer)
                return;

            // The trailing slashes have no effect on the later Path.Combine calls; files still
            // land at settingsDir/templates/<name>.json.
            var settingsDir = Path.Combine(mod.Directory, "render_graphic_settings/");
            var templateDir = Path.Combine(settingsDir, "templates/");

            // If the folder cannot be created, the method returns without exporting anything
            // rather than failing each write.
            if (!Directory.Exists(templateDir))
            {
                try
                {
                    Directory.CreateDirectory(templateDir);
                }
                catch
                {
                    return;
                }
            }

            try
            {
                // default(Data) is null, which GetSettingsFullFileName maps to render_base.json.
                // GetBaseSettings also imports the user's render_base.json from
                // PathManager.RenderGraphicSettingsPath, so that file's content is part of this
                // exported template.
                await ExportSettings(default(Data), GetBaseSettings(), settingsDir);
                await ExportSettings(new RaceResultsData(), GetRaceResultsSettings(), settingsDir);
                await ExportSettings(new DriverStandingsData(), GetDriverStandingsSettings(), settingsDir);
                // Team standings are exported with the driver standings layer, matching the layer
                // GetSettings picks for TeamStandingsData.
                await ExportSettings(new TeamStandingsData(), GetDriverStandingsSettings(), settingsDir);
                await ExportSettings(new LineupData(), GetLineupsSettings(), settingsDir);
                await ExportSettings(new Models.Data.StatisticsData(), GetStatisticsSettings(), settingsDir);

                // Runs after all templates are written; if any export throws, the readme is
                // skipped because the catch covers the whole block.
                PathManager.WriteResourceToFile("graphic_settings_readme.txt", Path.Combine(settingsDir, "readme.txt"), Assembly.GetExecutingAssembly());
            }
            catch { }
        }

        /// <summary>
        /// Produces the final settings for one render: base defaults (with the user's base file),
        /// then the hard-coded layer for the data's type, then that type's user file.
        /// </summary>
        public static GraphicSettings GetSettings<T>(T data) where T : Data
        {
            // A new GraphicSettings is built on every call, so callers can change the result
            // without affecting later renders.
            var settings = GetBaseSettings();

            // Only the first matching type check applies. A data type that matches none of them
            // gets only the base layer and its own user file.
            if (data is RaceResultsData)
            {
                settings.Import(GetRaceResultsSettings());
            }
            else if (data is DriverStandingsData)
            {
                settings.Import(GetDriverStandingsSettings());
            }
            else if (data is TeamStandingsData)
            {
                // Team standings intentionally share the driver standings layer; no separate team
                // layer exists.
                settings.Import(GetDriverStandingsSettings());
            }
            else if (data is LineupData)
            {
                settings.Import(GetLineupsSettings());
            }
            else if (data is Models.Data.StatisticsData)
            {
                settings.Import(GetStatisticsSettings());
            }

            // Imported last, after the type layer. LoadSettings returns null when the file or
            // settings folder is missing, so Import receives null in that case. A malformed file
            // throws here instead.
            settings.Import(LoadSettings(data));
            return settings;
        }

        /// <summary>
        /// Builds the default layer shared by every graphic: global spacing numbers, header, driver
        /// line, data column and badge elements. It ends by importing the user's render_base.json.
        /// </summary>
        private static GraphicSettings GetBaseSettings()
        {
            var settings = new GraphicSettings();

            // Global integer settings are looked up by key elsewhere. For example,
            // linesIndentTopWithHeaders (225) and linesIndentTopNoHeaders (169) differ by 56.
            settings.GlobalSettings.AddRange(new()
            {
                {"spacesBetweenLines", 5 },
                {"spacesBetweenColumns", 16 },

                {"teamLabelWidth", 12 },
                {"teamLabelHeight", 64 },

                {"driverNameCompressFreeSpace", 42 },

                {"lineBaseInfoWidth", 1058 },

                {"linesIndentLeft", 58 },
                {"linesIndentTopWithHeaders", 225 },
                {"linesIndentTopNoHeaders", 169 },
                {"linesIndentInter", 5 },

                {"imgBagIndentBefore", 40 },
                {"imgBagIndentAfter", 25 },
                {"imgBagIndentInter", 40 },

                {"hostIndentRight", 30 },
                {"hostIndentBottom", 45 },

                {"maxWidthName", 565 },

                {"statIndentBefore", 16 },
                {"statIndentInter", 16 },
            });

            // columnHeader uses a negative MarginTop (-10), so margins in these elements are
            // signed offsets, not only gaps.
            settings.TextElements.AddRange(new()
            {
                { "columnHeader", new() {
                        Font = fontF1Regular.CreateFont(20, FontStyle.Regular),
                        Color = Color.FromRgb(140,140,140),
                        MarginTop = -10,

                        TextOptions = textOptionsCenterAndCenterAlignment
                    }
                },
            });

            // The host image is configured only through padding; no font or position is set for it
            // here.
            settings.ImageElements.AddRange(new()
            {
                { "host", new() {
                        PaddingLeft = 72,
                        PaddingRight = 72,
                        PaddingTop = 20,
                        PaddingBottom = 54,
                    }
                },
            });


            // Header text elements. The "NoWeather" variants set only Position and move the
            // progress and session lines down by 17 each (46 to 63, 80 to 97), the same 17 step
            // that separates 80, 97 and 114.
            settings.TextElements.AddRange(new()
            {
                { "headLeagueName", new() {
                        Font = fontF1Wide.CreateFont(20, FontStyle.Regular),
                        Color = Color.FromRgb(0xD4, 0xD4, 0xD4),
                        Position = new(0, 54),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "headSeasonName", new() {
                        Font = fontF1Wide.CreateFont(18, FontStyle.Regular),
                        Color = Color.FromRgb(0xC8, 0xC8, 0xC8),
                        MarginTop = 0,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },

                { "headMain", new() {
                        Font = fontF1Wide.CreateFont(32, FontStyle.Regular),
                        Color = Color.FromRgb(0xE6, 0xE6, 0xE6),
                        MarginRight = 20,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "headMainExtended", new() {
                        Font = fontF1Wide.CreateFont(20, FontStyle.Regular),
                        Color = Color.FromRgb(0xE6, 0xE6, 0xE6),
                        MarginTop = 3,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "headProgress", new() {
                        Font = fontF1Wide.CreateFont(18, FontStyle.Regular),
                        Color = Color.FromRgb(0xB0, 0xB0, 0xB0),
                        Position = new(0, 46),
                        MarginRight = 0,

                        TextOptions = textOptionsRightAndCenterAlignment
                    }
                },
                { "headProgressNoWeather", new() {
                        Position = new(0, 63),
                    }
                },
                { "headProgressPercentage", new() {
                        Font = fontF1Wide.CreateFont(18, FontStyle.Regular),
                        Color = Color.FromRgb(0xB0, 0xB0, 0xB0),
                        Position = new(0, 97),
                        MarginRight = 0,

                        TextOptions = textOptionsRightAndCenterAlignment
                    }
                },
                { "headSessionInfo", new() {
                        Font = fontF1Wide.CreateFont(18, FontStyle.Regular),
                        Color = Color.FromRgb(0xCB, 0xCB, 0xCB),
                        Position = new(0, 80),
                        MarginRight = 0,

                        TextOptions = textOptionsRightAndCenterAlignment
                    }
                },
                { "headSessionInfoNoWeather", new() {
                        Position = new(0, 97),
                    }
                },
                { "headWeatherInfo", new() {
                        Font = fontF1Wide.CreateFont(17, FontStyle.Regular),
                        Color = Color.FromRgb(0xCB, 0xCB, 0xCB),
                        Position = new(0, 114),
                        MarginRight = 0,

                        TextOptions = textOptionsRightAndCenterAlignment
                    }
                },

                { "footerDescription", new() {
                        MarginTop = 24,
                        Font = fontF1Regular.CreateFont(20, FontStyle.Regular),
                        Color = Color.FromRgb(0x8C,0x8C,0x8C),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
            });

            // Header images. Unset properties keep their defaults in the GraphicSettings element
            // type, for example weatherIcon's Position of (0, 0).
            settings.ImageElements.AddRange(new()
            {
                { "mainHeaderPicture", new() {
                        Position = new(0, 108),
                        MarginRight = 20,
                        ScaleHeight = 72,

                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
                { "leagueLogo", new() {
                        Position = new(0, 80),
                        MarginLeft = 32,
                        ScaleHeight = 108,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
                { "weatherIcon", new() {
                        Position = new(0, 0),
                        MarginRight = 4,
                        MarginLeft = 32,
                        ScaleHeight = 36,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
                { "headSeparator", new() {
                        Position = new(0, 160),
                        MarginBottom = 48,

                        VerticalAlignment = Fonts.VerticalAlignment.Top,
                    }
                },
            });

            // Per-driver text. Variants such as driverNameDnf or mainValueSelect set a single
            // property (a colour or position) and leave every other property unset.
            settings.TextElements.AddRange(new()
            {
                { "driverPosition", new() {
                        Font = fontF1Regular.CreateFont(40, FontStyle.Regular),
                        Color = Color.FromRgb(25,25,25),
                        Position = new(44, 0),

                        TextOptions = textOptionsCenterAndCenterAlignment
                    }
                },
                { "driverPictureDescription", new() {
                        Font = fontF1Regular.CreateFont(25, FontStyle.Regular),
                        Color = Color.FromRgb(184,184,184),
                        Position=new(198,0),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "driverName", new() {
                        Font = fontF1Regular.CreateFont(42, FontStyle.Regular),
                        Color = Color.FromRgb(216,216,216),
                        Position=new(289, 0),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "driverNameWithOnlyPicture", new() {
                        Position=new(216, 32),
                    }
                },
                { "driverNameNoPicture", new() {
                        Position=new(133, 32),
                    }
                },
                { "driverNameDnf", new() {
                        Color=Color.FromRgb(130,130,130)
                    }
                },
                { "driverBadge", new() {
                        Font = fontF1Regular.CreateFont(19, FontStyle.Regular),
                        Color = Color.FromRgb(158,158,158),
                        Position=new(0, 28),
                        MarginLeft = 14,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "teamName", new() {
                        Font = fontF1Regular.CreateFont(22, FontStyle.Regular),
                        MarginRight = 4,
                        Color = Color.FromRgb(184,184,184),

                        TextOptions = textOptionsRightAndCenterAlignment
                    }
                },

                { "mainValue", new() {
                        Font = fontF1Regular.CreateFont(33),
                        Color = Color.FromRgb(195,195,195),
                        MarginLeft = 36,

                        TextOptions = textOptionsRightAndCenterAlignment
                    }
                },
                { "mainValueSelect", new() {
                        Color = Color.FromRgb(210, 80, 210),
                    }
                },
                { "arrowJump", new() {
                        Font = fontF1Regular.CreateFont(24, FontStyle.Regular),
                        MarginRight = 20,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "arrowJumpUp", new() {
                        Color = Color.FromRgb(7, 156, 7),
                    }
                },
                { "arrowJumpDown", new() {
                        Color = Color.FromRgb(168, 8, 8),
                    }
                }
            });

            // Row highlight colours use low alpha out of 255. For example, driverLineColorizeTop1
            // at 20/255 is about 8% opaque and driverLineColorizeTop3 at 10/255 is about 4%.
            settings.ImageElements.AddRange(new()
            {
                { "driverLine", new() {
                        Position = new(0, 0),
                        MarginLeft = 0,
                        PaddingRight = 28,

                        VerticalAlignment = Fonts.VerticalAlignment.Top,
                        HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                    }
                },
                { "driverLineColorizeTop1", new() {
                        Color = Color.FromRgba(220, 0, 220, 20)
                    }
                },
                { "driverLineColorizeTop3", new() {
                        Color = Color.FromRgba(255, 255, 0, 10)
                    }
                },
                { "driverLineColorizeOutOf10", new() {
                        Color = Color.FromRgba(0, 150, 150, 20)
                    }
                },
                { "driverLineColorizeReserve", new() {
                        Color = Color.FromRgba(0, 100, 100, 20)
                    }
                },

                { "teamLabel", new() {
                        Position = new(94, 8),
                    }
                },
                { "driverPicture", new() {
                        Position = new(131, 0),
                        ScaleHeight = 54,

                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },

                { "driverBadgeIcon", new() {
                        ScaleHeight = 24,
                        MarginLeft = -2,
                        MarginRight = 10,

                        PaddingRight = 6,

                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                        HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                    }
                },

                { "arrow", new() {
                        MarginRight = 3,
                        MarginLeft = 40,
                        ScaleHeight = 13,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
                { "driverTyres", new() {
                        MarginLeft = 24,
                        MarginRight = 4,
                        PaddingRight = 24,
                        ScaleWidth = 50,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
            });

            // Shared data-column text. dataTextRatingColor repeats the colour of dataTextRating
            // and sets no font.
            settings.TextElements.AddRange(new()
            {
                { "dataTextStandart", new() {
                        Font = fontF1Regular.CreateFont(35),
                        Color = Color.FromRgb(209,209,209),

                        TextOptions = textOptionsCenterAndCenterAlignment
                    }
                },
                { "dataTextStandartSelected", new() {
                        Color = Color.FromRgb(210, 90, 210),
                    }
                },
                { "dataTextTime", new() {
                        Font = fontF1Regular.CreateFont(32),
                        Color = Color.FromRgb(188,188,188),
                    }
                },
                { "dataTextRating", new() {
                        Font = fontF1Regular.CreateFont(35),
                        Color = Color.FromRgb(120,120,120),
                    }
                },
                { "dataTextRatingColor", new() {
                        Color = Color.FromRgb(120,120,120),
                    }
                },
                { "dataTextStints", new() {
                        Font = fontF1Regular.CreateFont(22, FontStyle.Regular),
                        Color = Color.FromRgb(225,225,225),

                        MarginLeft = -2,
                        MarginRight = 8,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "dataTextStintsPercent", new() {
                        MarginLeft = -2,
                    }
                },
            });

            // dataLineIntoGroup has a negative MarginLeft (-14), which pulls a grouped data line
            // left of its normal spacing.
            settings.ImageElements.AddRange(new()
            {
                { "dataLine", new() {
                        PaddingLeft = 32,
                        PaddingRight = 32
                    }
                },
                { "dataLineIntoGroup", new() {
                        MarginLeft = -14
                    }
                },
                { "dataLineSeparator", new() {
                        MarginLeft = 18
                    }
                },
                { "dataLineStints", new() {
                        PaddingLeft = 24,
                        PaddingRight = 24,
                    }
                },

                { "tyreStint", new() {
                        MarginRight = 6,
                        ScaleWidth = 50,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
            });

            // Badge text elements each set a Position; badgeDriver and badgeHeader also reserve 28
            // on the right through MarginRight.
            settings.TextElements.AddRange(new()
            {
                { "badgeHeader", new() {
                        Font = fontF1Regular.CreateFont(22),
                        Color = Color.FromRgb(190,190,190),
                        Position = new(30, 38),
                        MarginRight = 28,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "badgeDriver", new() {
                        Font = fontF1Regular.CreateFont(37),
                        Color = Color.FromRgb(216,216,216),
                        Position = new(23, 33),
                        MarginRight = 28,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },

                { "badgeData", new() {
                        Font = fontF1Regular.CreateFont(30),
                        Color = Color.FromRgb(143, 140, 143),
                        Position = new(20, 35),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
            });

            // Badge images are anchored at Left/Top, unlike most row images, which are centred
            // vertically.
            settings.ImageElements.AddRange(new()
            {
                { "badge", new() {
                        PaddingLeft = 36,
                        PaddingRight = 36,
                        MarginLeft = 0,
                        MarginRight = 36,

                        MarginTop = 48,
                        MarginBottom = 24,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                        VerticalAlignment = Fonts.VerticalAlignment.Top,
                    }
                },
                { "badgeTyres", new() {
                        ScaleWidth=44,
                        MarginLeft=16,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                        VerticalAlignment = Fonts.VerticalAlignment.Top,
                    }
                },
            });

            // The user's base overrides are imported inside the base layer itself, before any type
            // layer, so a type layer or type file can set the same keys again after them.
            var baseSmtSettings = LoadSettings(default(Data));
            settings.Import(baseSmtSettings);

            return settings;
        }

        /// <summary>
        /// Hard-coded layer for race results: penalty, fastest lap, stint and points columns. Some
        /// entries repeat the base values unchanged (dataTextStandart, dataTextStints, dataLine,
        /// dataLineStints, tyreStint).
        /// </summary>
        private static GraphicSettings GetRaceResultsSettings()
        {
            var settings = new GraphicSettings();

            // dataTextPenaltiesTeam sets no TextOptions, unlike the other penalty entries, so this
            // layer does not set its alignment.
            settings.TextElements.AddRange(new()
            {
                { "dataTextStandart", new() {
                        Font = fontF1Regular.CreateFont(35),
                        Color = Color.FromRgb(209,209,209),

                        TextOptions = textOptionsCenterAndCenterAlignment
                    }
                },
                { "dataTextPenaltiesGame", new() {
                        Font = fontF1Regular.CreateFont(28),
                        Color = Color.FromRgb(187,115,115),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "dataTextPenaltiesStewards", new() {
                        Font = fontF1Regular.CreateFont(28),
                        Color = Color.FromRgb(240, 50, 50),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "dataTextPenaltiesTeam", new() {
                        Font = fontF1Regular.CreateFont(28),
                        Color = Color.FromRgb(212,80,80)
                    }
                },
                { "dataTextFastestLap", new() {
                        Font = fontF1Regular.CreateFont(28),
                        Color = Color.FromRgb(209,209,209),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "dataTextFastestLapSelected", new() {
                        Color = Color.FromRgb(220,70, 220)
                    }
                },
                { "dataTextStints", new() {
                        Font = fontF1Regular.CreateFont(22, FontStyle.Regular),
                        Color = Color.FromRgb(225,225,225),

                        MarginLeft = -2,
                        MarginRight = 8,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "dataTextPoints", new() {
                        Font = fontF1Regular.CreateFont(38),
                        Color = Color.FromRgb(225,225,225)
                    }
                }
            });

            // dataLineFastestLapSelected is an entry with no properties set; it only makes the key
            // present in this layer.
            settings.ImageElements.AddRange(new()
            {
                { "dataLine", new() {
                        PaddingLeft = 32,
                        PaddingRight = 32
                    }
                },
                { "dataLineTimePenalties", new() {
                        PaddingLeft = 0,
                        PaddingRight = 0
                    }
                },
                { "dataLineFastestLap", new() {
                        PaddingLeft = 36,
                        PaddingRight = 36
                    }
                },
                { "dataLineFastestLapSelected", new() {
                    }
                },
                { "dataLineStints", new() {
                        PaddingLeft = 24,
                        PaddingRight = 24,
                    }
                },
                { "fastestLapTyre", new() {
                        MarginLeft = 12,
                        ScaleWidth = 36,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
                { "tyreStint", new() {
                        MarginRight = 6,
                        ScaleWidth = 50,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
                { "dataLinePoints", new() {
                        PaddingLeft = 48,
                        PaddingRight = 48,

                        Color=Color.FromRgba(0, 0, 0, 20)
                    }
                },
                { "dataLinePointsSelected", new() {
                        PaddingLeft = 16,
                        PaddingRight = 16,

                        Color=Color.FromRgba(100, 0, 100, 20)
                    }
                },
            });

            return settings;
        }

        /// <summary>
        /// Hard-coded layer used for both driver and team standings: larger main value, tally
        /// columns and a smaller header picture.
        /// </summary>
        private static GraphicSettings GetDriverStandingsSettings()
        {
            var settings = new GraphicSettings();

            // Tally columns sit at fixed x centres 79, 179, 277, 392 and 510, each drawn at 50
            // points and centred on that point. teamName is pinned at x 1098.
            settings.TextElements.AddRange(new()
            {
                { "teamName", new() {
                        Font = fontF1Regular.CreateFont(22, FontStyle.Regular),
                        MarginRight = 4,
                        Color = Color.FromRgb(184,184,184),

                        TextOptions = textOptionsRightAndCenterAlignment,
                        Position = new(1098, 0)
                    }
                },
                { "mainValue", new() {
                        Font = fontF1Regular.CreateFont(42),
                        Color = Color.FromRgb(210,210,210),
                        MarginLeft = 36,
                        MarginRight = 20,

                        TextOptions = textOptionsRightAndCenterAlignment,
                    }
                },
                { "dataTextWins", new() {
                        Font = fontF1Regular.CreateFont(50),
                        Color = Color.FromRgb(210,178,0),

                        TextOptions = textOptionsCenterAndCenterAlignment,
                        Position = new(79, 0)
                    }
                },
                { "dataTextSilvers", new() {
                        Font = fontF1Regular.CreateFont(50),
                        Color = Color.FromRgb(174,182,191),

                        TextOptions = textOptionsCenterAndCenterAlignment,
                        Position = new(179, 0)
                    }
                },
                { "dataTextBronzes", new() {
                        Font = fontF1Regular.CreateFont(50),
                        Color = Color.FromRgb(186,149,123),

                        TextOptions = textOptionsCenterAndCenterAlignment,
                        Position = new(277, 0)
                    }
                },
                { "dataTextFastLaps", new() {
                        Font = fontF1Regular.CreateFont(50),
                        Color = Color.FromRgb(196,106,196),

                        TextOptions = textOptionsCenterAndCenterAlignment,
                        Position = new(392, 0)
                    }
                },
                { "dataTextStarts", new() {
                        Font = fontF1Regular.CreateFont(50),
                        Color = Color.FromRgb(168,168,168),

                        TextOptions = textOptionsCenterAndCenterAlignment,
                        Position = new(510, 0)
                    }
                },
            });

            // Halves the header picture height from the base 72 to 36. The arrow's MarginLeft
            // drops from the base 40 to 0.
            settings.ImageElements.AddRange(new()
            {
                { "mainHeaderPicture", new() {
                        Position = new(0, 108),
                        MarginRight = 24,
                        ScaleHeight = 36,

                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },

                { "dataLine", new() {
                        MarginLeft = 8,

                        PaddingLeft = 30,
                        PaddingRight = 30,
                    }
                },

                { "arrow", new() {
                        MarginRight = 3,
                        MarginLeft = 0,
                        ScaleHeight = 13,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
            });

            return settings;
        }

        /// <summary>
        /// Hard-coded layer for lineups: tighter line spacing, team and reserve gaps, and driver
        /// columns moved to the right to leave room for team and car names.
        /// </summary>
        private static GraphicSettings GetLineupsSettings()
        {
            var settings = new GraphicSettings();

            // spacesBetweenLines is 2 here instead of the base 5. The other keys exist only in
            // this layer.
            settings.GlobalSettings.AddRange(new()
            {
                {"spacesBetweenLines", 2 },

                {"spacesBetweenTeams", 24 },
                {"spacesBetweenReserves", 48 },

                {"lineBgColorizeIntensity", 8 }
            });

            // Driver columns are the base positions shifted right by 341: picture description 198
            // to 539, name 289 to 630, name with only picture 216 to 557, name with no picture 133
            // to 474.
            settings.TextElements.AddRange(new()
            {
                { "driverPictureDescription", new() {
                        Font = fontF1Regular.CreateFont(25, FontStyle.Regular),
                        Color = Color.FromRgb(184,184,184),
                        Position=new(539,0),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },

                { "driverName", new() {
                        Font = fontF1Regular.CreateFont(42, FontStyle.Regular),
                        Color = Color.FromRgb(216,216,216),
                        Position=new(630, 0),

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },
                { "driverNameWithOnlyPicture", new() {
                        Position=new(557, 32),
                    }
                },
                { "driverNameNoPicture", new() {
                        Position=new(474, 32),
                    }
                },

                { "driverBadge", new() {
                        Font = fontF1Regular.CreateFont(19, FontStyle.Regular),
                        Color = Color.FromRgb(158,158,158),
                        Position=new(0, 28),
                        MarginLeft = 14,

                        TextOptions = textOptionsLeftAndCenterAlignment
                    }
                },

                { "teamName", new() {
                        Font = fontF1Regular.CreateFont(26, FontStyle.Regular),
                        MarginRight = 4,
                        Color = Color.FromRgb(205, 205, 205),

                        TextOptions = textOptionsLeftAndCenterAlignment,
                        Position = new Point(82, 0)
                    }
                },
                { "carName", new() {
                        Font = fontF1Regular.CreateFont(17, FontStyle.Regular),
                        MarginRight = 4,
                        Color = Color.FromRgb(232,232,232),

                        TextOptions = textOptionsLeftAndCenterAlignment,
                        Position = new Point(24, 0)
                    }
                },
                { "extData1", new() {
                        Font = fontF1Regular.CreateFont(28, FontStyle.Regular),
                        MarginRight = 4,
                        Color = Color.FromRgb(172,172,172),

                        TextOptions = textOptionsCenterAndCenterAlignment,
                        Position = new Point(1504, 0)
                    }
                },
            });

            // driverPicture moves by the same 341 (131 to 472) so it stays aligned with the
            // shifted text. teamLabel moves left from 94 to 45.
            settings.ImageElements.AddRange(new()
            {
                { "mainHeaderPicture", new() {
                        Position = new(0, 108),
                        MarginRight = 24,
                        ScaleHeight = 36,

                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },

                { "driverLine", new() {
                        Position = new(0, 0),
                        MarginLeft = 0,
                        PaddingRight = 24,

                        VerticalAlignment = Fonts.VerticalAlignment.Top,
                        HorizontalAlignment = Fonts.HorizontalAlignment.Left,
                    }
                },

                { "driverLineColorizeReserve", new() {
                        Color = Color.FromRgba(0, 100, 100, 20)
                    }
                },

                { "teamLabel", new() {
                        Position = new(45, 8)
                    }
                },

                { "driverPicture", new() {
                        Position = new(472, 0),
                        ScaleHeight = 54,

                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
            });

            return settings;
        }

        /// <summary>
        /// Hard-coded layer for statistics: a dimmer team name, a wider main value margin, a larger
        /// "Big" variant, and an event info line with its picture.
        /// </summary>
        private static GraphicSettings GetStatisticsSettings()
        {
            var settings = new GraphicSettings();

            // eventInfo uses the same y position (114) as the base headWeatherInfo but at 18
            // points instead of 17.
            settings.TextElements.AddRange(new()
            {
                { "teamName", new() {
                        Font = fontF1Regular.CreateFont(22, FontStyle.Regular),
                        MarginRight = 4,
                        Color = Color.FromRgb(92,92,92),

                        TextOptions = textOptionsRightAndCenterAlignment
                    }
                },

                { "mainValue", new() {
                        Font = fontF1Regular.CreateFont(32, FontStyle.Regular),
                        Color = Color.FromRgb(202,202,202),
                        MarginLeft = 60,

                        TextOptions = textOptionsRightAndCenterAlignment,
                    }
                },
                { "mainValueBig", new() {
                        Font = fontF1Regular.CreateFont(38, FontStyle.Regular),
                    }
                },

                { "eventInfo", new() {
                        Font = fontF1Wide.CreateFont(18, FontStyle.Regular),
                        Color = Color.FromRgb(0xCB, 0xCB, 0xCB),
                        Position = new(0, 114),
                        MarginRight = 0,

                        TextOptions = textOptionsRightAndCenterAlignment
                    }
                },
            });

            // eventPicture has the same anchors as the base weatherIcon but a MarginRight of 12
            // instead of 4.
            settings.ImageElements.AddRange(new()
            {
                { "eventPicture", new() {
                        Position = new(0, 0),
                        MarginRight = 12,
                        MarginLeft=32,
                        ScaleHeight = 36,

                        HorizontalAlignment = Fonts.HorizontalAlignment.Right,
                        VerticalAlignment = Fonts.VerticalAlignment.Center,
                    }
                },
            });

            return settings;
        }

        /// <summary>
        /// Reads the user's override file for the data type from the settings folder, returning
        /// null when that file is absent.
        /// </summary>
        private static GraphicSettings LoadSettings<T>(T data) where T : Data
        {
            var file = GetSettingsFullFileName(data);
            // GetSettingsFullFileName returns null when no settings folder is known;
            // File.Exists(null) is false, so that case also returns null.
            if (!File.Exists(file))
                return null;

            // Blocking on .Result runs the async read synchronously, so a parse failure surfaces
            // as an AggregateException wrapping the InvalidDataException.
            return Deserialize<GraphicSettings>(file).Result;
        }

        /// <summary>
        /// Builds render_&lt;type&gt;.json from the data class name, or render_base.json for null,
        /// inside the given folder or its templates subfolder.
        /// </summary>
        private static string GetSettingsFullFileName<T>(T data, bool isTemplate = false, string dir = null) where T : Data
        {
            // A caller-supplied folder wins; otherwise the global settings path is used.
            dir ??= PathManager.RenderGraphicSettingsPath;

            if (dir is null)
                return null;

            string fileName = "render_";
            if (data == null)
                fileName += "base";
            else
                fileName += data.GetType().Name;

            // Example: RaceResultsData gives "render_RaceResultsData", then "render_RaceResults",
            // then "render_raceresults.json". Replace is case-sensitive and removes every "Data",
            // so it must run before ToLower.
            fileName = fileName.Replace("Data","").ToLower();
            fileName += ".json";

            // Templates go one level down in "templates", which keeps them apart from the override
            // files that LoadSettings reads.
            if (isTemplate)
                return Path.Combine(dir, "templates", fileName);

            return Path.Combine(dir, fileName);
        }

        /// <summary>
        /// Writes an object as indented JSON, using converters for the colour, font, text option
        /// and alignment types.
        /// </summary>
        private static async Task Serialize<T>(T sObject, string filePath) where T : class, new()
        {
            // FileMode.Create truncates any existing file; ExportSettings checks for existence
            // first so templates are not replaced.
            await using var stream = new FileStream(filePath, FileMode.Create);
            // IgnoreNullValues leaves unset properties out, so a template lists only the values
            // its layer sets. MaxDepth 0 means the serializer's default depth limit.
            await JsonSerializer.SerializeAsync(stream, sObject, new JsonSerializerOptions
            {
                WriteIndented = true,
                IgnoreNullValues = true,
                IgnoreReadOnlyProperties = true,
                MaxDepth = 0,
                Converters =
                {
                    new ColorJsonConverter(),
                    new FontJsonConverter(),
                    new TextOptionsJsonConverter(),
                    new HorizontalAlignmentJsonConverter(),
                    new VerticalAlignmentJsonConverter(),
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads JSON with the same converters as Serialize and returns null when the file does not
        /// exist.
        /// </summary>
        private static async Task<T> Deserialize<T>(string filePath) where T : class, new()
        {
            var result = default(T);

            // Checked here as well as in LoadSettings, so a direct call on a missing path also
            // yields null instead of an exception.
            if (!File.Exists(filePath))
                return result;

            try
            {
                await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                result = await JsonSerializer.DeserializeAsync<T>(stream, new JsonSerializerOptions
                {
                    Converters =
                    {
                        new ColorJsonConverter(),
                        new FontJsonConverter(),
                        new TextOptionsJsonConverter(),
                        new HorizontalAlignmentJsonConverter(),
                        new VerticalAlignmentJsonConverter(),
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Every read or parse error is wrapped with the file path, so the caller can see
                // which settings file failed.
                throw new InvalidDataException($"Parsing json graphic settings ({filePath})", e);
            }

            return result;
        }

        #endregion
    }
}
