using System.Drawing;
using System.IO;

namespace TRfemGH.Properties
{
    /// <summary>The icons and example meshes embedded from Properties/Resources/.</summary>
    internal static class Resources
    {
        static Stream Open(string file) =>
            typeof(Resources).Assembly.GetManifestResourceStream("TRfemGH.Properties.Resources." + file);

        static Bitmap Icon(string name) => new Bitmap(Open(name + ".png"));

        static byte[] Data(string name)
        {
            using (var stream = Open(name + ".bin"))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        internal static Bitmap isosurfaceIcon => Icon(nameof(isosurfaceIcon));
        internal static Bitmap partIcon => Icon(nameof(partIcon));
        internal static Bitmap previewtmIcon => Icon(nameof(previewtmIcon));
        internal static Bitmap solverIcon => Icon(nameof(solverIcon));
        internal static Bitmap cuboidIcon => Icon(nameof(cuboidIcon));
        internal static Bitmap licenseIcon => Icon(nameof(licenseIcon));
        internal static Bitmap trfemMainIcon => Icon(nameof(trfemMainIcon));
        internal static Bitmap iconee_24 => Icon(nameof(iconee_24));
        internal static Bitmap condensation => Icon(nameof(condensation));

        /// <summary>The Part example: float32 x, y, z per vertex.</summary>
        internal static byte[] coords => Data(nameof(coords));
        /// <summary>The Part example: int32, four 1-based vertex indices per tet.</summary>
        internal static byte[] tets => Data(nameof(tets));
        /// <summary>The I-beam example (half, in millimetres): float32 x, y, z per vertex.</summary>
        internal static byte[] coordsMainHalf => Data(nameof(coordsMainHalf));
        /// <summary>The I-beam example: int32, four 1-based vertex indices per tet.</summary>
        internal static byte[] tetsMainHalf => Data(nameof(tetsMainHalf));
    }
}
