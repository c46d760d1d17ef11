using System.Collections.Generic;
using System.Text;
using System.Text.Json.Serialization;

namespace RacingLeagueTools.SharedLibrary.Models;

/// <summary>
/// Deserialized from a theme's description JSON. Only members without JsonIgnore come from the
/// file.
/// </summary>
public class ModDescription
{
    /// <summary>
    /// JSON keys match the property names except where JsonPropertyName maps them: "Version" feeds
    /// VersionRaw and "UseDefaultLayouts" feeds IsUseDefaultLayouts. Renaming those properties
    /// keeps the keys.
    /// </summary>
    public string Name { get; set; }
    public string Author { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// The enum is read and written by name, not by number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ThemeStyle ThemeStyle { get; set; }

    /// <summary>
    /// Сырое представление версии.
    /// </summary>
    [JsonPropertyName("Version")]
    public string VersionRaw { get; set; }

    [JsonPropertyName("UseDefaultLayouts")]
    public bool IsUseDefaultLayouts { get; set; }

    /// <summary>
    /// Путь до папки (полный), в которой находится мод. Это поле не берется из файла Description.json, это служебное поле.
    /// </summary>
    [JsonIgnore]
    public string Directory { get; set; }

    /// <summary>
    /// Полный путь.
    /// ВНИМАНИЕ! Это не берется из файла Description.json, это служебный прапоерть. Для специальных случаев.
    /// </summary>
    [JsonIgnore]
    public string DirectoryFullPath { get; set; }

    /// <summary>
    /// Служебное попе, признак темы, которая является официальной.
    /// </summary>
    [JsonIgnore]
    public bool IsOfficialTheme { get; set; } = false;

    /// <summary>
    /// Служебное поле, признак темы, которая является дефолтной для нового рендера.
    /// </summary>
    [JsonIgnore]
    public bool IsDefaultTheme { get; set; } = false;

    /// <summary>
    /// Это шаблонов для нового рендерера.
    /// </summary>
    public bool IsNewRenderer { get; set; }

    /// <summary>
    /// Приоритет применения (влияет на порядок сортировки в списке тем), чем меньше приоритет, тем выше в списке тема.
    /// </summary>
    [JsonIgnore]
    public int Priority { get; set; } = 0;

    [JsonIgnore]
    public bool IsCurrent { get; set; } = false;

    /// <summary>
    /// Список раскладок.
    /// </summary>
    [JsonIgnore]
    public IList<LayoutDescription> Layouts { get; set; }

    /// <summary>
    /// Список доступных локализаций.
    /// </summary>
    [JsonIgnore]
    public IList<string> Localizations { get; set; }

    /// <summary>
    /// Текущая локализация.
    /// </summary>
    [JsonIgnore]
    public string ActiveLocalization { get; set; }

    /// <summary>
    /// Публичные переменные, которые использует мод.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, object> PublicProperties { get; set; }

    /// <summary>
    /// Parsed on first access and then cached. A later change to VersionRaw does not change
    /// Version.
    /// </summary>
    [JsonIgnore]
    public VersionDescription Version 
    {
        // A null VersionRaw gives version 1.0.
        get => _version ??= new VersionDescription(VersionRaw);
    }
    private VersionDescription _version;
}

/// <summary>
/// The class only implements IComparer, so comparisons go through Compare or the &lt; and &gt;
/// operators.
/// </summary>
public class VersionDescription : IComparer<VersionDescription>
{
    public VersionDescription(string stringVersion)
    {
        Parse(stringVersion);
    }

    private int _majorVersion = 0;
    private int _minorVersion = 0;
    private int _buildVersion = 0;
    private int _revisionVersion = 0;

    public override string ToString()
    {
        var version = new StringBuilder();

        version.Append(_majorVersion);
        version.Append("." + _minorVersion.ToString());
        if (_buildVersion != 0 || _revisionVersion != 0)
            version.Append("." + _buildVersion.ToString());
        if (_revisionVersion != 0)
            version.Append("." + _revisionVersion.ToString());

        return version.ToString();
    }


    /// <summary>
    /// Величина версии одним числом XXXX: major * 1000 + minor * 100 + build * 10 + revision.
    /// </summary>
    public int IntegerValue => _majorVersion * 1000 + _minorVersion * 100 + _buildVersion * 10 + _revisionVersion;

    private void Parse(string stringVersion)
    {
        // Defaults are set first. A part that is not an integer keeps its default: "2.x" gives
        // 2.0, and "beta" gives 1.0.
        _majorVersion = 1;
        _minorVersion = 0;
        _buildVersion = 0;
        _revisionVersion = 0;

        if (stringVersion == null)
            return;

        // Parts after the fourth are ignored: "1.2.3.4.5" gives 1.2.3.4.
        var splittedVersion = stringVersion.Split('.');
        if (splittedVersion.Length > 0 && int.TryParse(splittedVersion[0], out var majorPart))
        {
            _majorVersion = majorPart;
        }
        if (splittedVersion.Length > 1 && int.TryParse(splittedVersion[1], out var minorPart))
        {
            _minorVersion = minorPart;
        }
        if (splittedVersion.Length > 2 && int.TryParse(splittedVersion[2], out var buildPart))
        {
            _buildVersion = buildPart;
        }
        if (splittedVersion.Length > 3 && int.TryParse(splittedVersion[3], out var revisionPart))
        {
            _revisionVersion = revisionPart;
        }
    }

    public int Compare(VersionDescription x, VersionDescription y)
    {
        // == here is reference equality, which covers both the same instance and both null.
        if (x == y) return 0;
        // Null sorts before any version.
        if (y is null) return 1;
        if (x is null) return -1;

        int majorComparison = x._majorVersion.CompareTo(y._majorVersion);
        if (majorComparison != 0)
            return majorComparison;

        int minorComparison = x._minorVersion.CompareTo(y._minorVersion);
        if (minorComparison != 0)
            return minorComparison;

        int buildComparison = x._buildVersion.CompareTo(y._buildVersion);
        if (buildComparison != 0)
            return buildComparison;

        return x._revisionVersion.CompareTo(y._revisionVersion);
    }

    public static bool operator > (VersionDescription v1, VersionDescription v2)
    {
        // The call goes through v1's instance, so v1 must be non-null even though Compare itself
        // accepts nulls.
        var v = v1.Compare(v1, v2);
        return v > 0;
    }    
    
    public static bool operator <(VersionDescription v1, VersionDescription v2)
    {
        var v = v1.Compare(v1, v2);
        return v < 0;
    }
}
