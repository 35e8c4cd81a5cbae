namespace VectorEditor.Core.Support
{
    /// <summary>
    /// The Lua file a plugin starts from.
    /// </summary>
    public class PluginEntryFile
    {
        public const string FileName = "main.lua";

        public PluginEntryFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
