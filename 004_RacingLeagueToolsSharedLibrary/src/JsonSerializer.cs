using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace RacingLeagueTools.SharedLibrary;

/// <summary>
/// Обертка над Json сериализацией, с учетом конфигурации сериализации RL Tools.
/// </summary>
public static class JsonSerializer
{
    /// <summary>
    /// Сериализовать объект в файл.
    /// </summary>
    public static async Task SerializeAsync<T>(T sObject, string filePath) where T : class, new()
    {
        // FileMode.Create truncates an existing file, so a shorter document never leaves bytes
        // from the previous one at its end.
        await using var stream = new FileStream(filePath, FileMode.Create);
        await System.Text.Json.JsonSerializer.SerializeAsync(stream, sObject, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, IgnoreNullValues = true, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip }).ConfigureAwait(false);
    }

    /// <summary>
    /// Десериализовать объект из файла. Если файла нет, вернет null.
    /// </summary>
    public static async Task<T> DeserializeAsync<T>(string filePath) where T : class, new()
    {
        if (!File.Exists(filePath))
        {
            return null;
        }

        // Options match the writer, so files written by SerializeAsync read back. Comments and
        // trailing commas in hand-edited files are accepted. WriteIndented and Encoder only matter
        // when writing.
        await using FileStream stream = new(filePath, FileMode.Open, FileAccess.Read);
        return await System.Text.Json.JsonSerializer.DeserializeAsync<T>(stream, new JsonSerializerOptions { WriteIndented = true, IgnoreNullValues = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip }).ConfigureAwait(false);
    }

    /// <summary>
    /// Десериализовать объект из json строки. Для пустой строки вернет null.
    /// </summary>
    public static T DeserializeFromString<T>(string jsonContent) where T : class, new()
    {
        // Whitespace-only text returns null instead of making the parser throw.
        if (string.IsNullOrWhiteSpace(jsonContent))
        {
            return null;
        }
        return System.Text.Json.JsonSerializer.Deserialize<T>(jsonContent, new JsonSerializerOptions { WriteIndented = true, IgnoreNullValues = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip });
    }
}
