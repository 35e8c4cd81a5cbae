using UniformTypeIdentifiers;

namespace VectorEditor.Mac.PlatformServices
{
    /// <summary>
    /// The content types the file panels offer: the system's, and the app's own drawing type.
    /// </summary>
    public static class UTTypes
    {
        public static UTType Svg => UniformTypeIdentifiers.UTTypes.Svg;
        public static UTType Pdf => UniformTypeIdentifiers.UTTypes.Pdf;
        public static UTType Png => UniformTypeIdentifiers.UTTypes.Png;
        public static UTType Jpeg => UniformTypeIdentifiers.UTTypes.Jpeg;
        public static UTType EvbevelArtworkType { get; } = UTType.CreateFromIdentifier(EvbevelDocument.EvbevelUTI);
    }
}
