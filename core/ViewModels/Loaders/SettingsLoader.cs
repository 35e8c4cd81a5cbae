/*
 * Keeps user settings as indented JSON at FilePath in the data folder, with colours handled by
 * SKColorJsonConverter. Load returns default settings when the file is absent or malformed. Save
 * creates the folder before writing.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using SkiaSharp;
using VectorEditor.Core.Service;

namespace VectorEditor.Core.ViewModels.Loaders
{
    /// <summary>
    /// Reads and writes the settings file, settings.json in the data folder.
    /// </summary>
    public static class SettingsLoader
    {
        public const string FileName = "settings.json";

        /// <summary>
        /// One shared options object for both reading and writing, so colours written by Save are
        /// read back by Load.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new SKColorJsonConverter() }
        };

        public static string FilePath => Path.Combine(GlobalServices.ApplicationInfo.DataDir, FileName);

        /// <summary>
        /// Defaults when there is no file or it cannot be read.
        /// </summary>
        public static Services.UserSettings.UserSettings Load()
        {
            try
            {
                // Only JsonException is caught; any other error while reading the file propagates
                // to the caller.
                if (File.Exists(FilePath))
                {
                    return JsonSerializer.Deserialize<Services.UserSettings.UserSettings>(File.ReadAllText(FilePath), options);
                }
            }
            catch (JsonException)
            {
            }
            return new Services.UserSettings.UserSettings();
        }

        public static void Save(Services.UserSettings.UserSettings settings)
        {
            // The data folder may not exist yet on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(settings, options));
        }
    }

    /// <summary>
    /// Colours as "#aarrggbb" text.
    /// </summary>
    public class SKColorJsonConverter : JsonConverter<SKColor>
    {
        public override SKColor Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            // Text that SKColor.TryParse rejects becomes black instead of failing the whole load.
            return SKColor.TryParse(reader.GetString(), out var c) ? c : SKColors.Black;
        }

        public override void Write(Utf8JsonWriter writer, SKColor value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
