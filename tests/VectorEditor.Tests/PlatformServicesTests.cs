/*
 * Four platform services are exercised, each in its own test on a freshly made instance: font
 * listing and lookup, the file operator's copy, delete and permission helpers on a temporary tree,
 * signing and encryption through the crypto service with an RSA key made on the spot, and the
 * system clipboard's text and bitmap slots. No test depends on another's state.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SkiaSharp;
using VectorEditor.Mac.PlatformServices;

namespace VectorEditor.Tests
{
    /// <summary>The platform services the Core calls, through the app's own classes.</summary>
    public class PlatformServicesTests
    {
        [Fact]
        public void FontManagerListsTheMachinesFamiliesAndLoadsThem()
        {
            var fonts = new FontManager();

            // The list is materialised once, so the order check compares what the manager returned
            // with a sorted copy of the same list.
            var families = fonts.FontFaces.ToList();
            Assert.Contains("DejaVu Sans", families);
            // OrderBy builds a sorted copy, so the two are equal only if the manager already
            // returned families in ascending order.
            Assert.Equal(families.OrderBy(f => f), families);
            Assert.Equal("DejaVu Sans", fonts.GetTypeface("DejaVu Sans").FamilyName);
            // An unknown family gives null rather than falling back to the default face checked
            // next.
            Assert.Null(fonts.GetTypeface("No Such Family"));
            Assert.NotNull(fonts.DefaultTypeface);
        }

        [Fact]
        public void FileOperatorCopiesTreesAndAddsPermissions()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            var src = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "a");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "b");
            var files = new FileOperator();

            // The first copy creates dest. Copying again onto the now-existing dest throws
            // ArgumentException, while the Try form reports success and also creates the missing
            // intermediate "new" folder.
            files.RecursiveCopy(src, Path.Combine(root, "dest"));
            Assert.Equal("b", File.ReadAllText(Path.Combine(root, "dest", "sub", "b.txt")));
            Assert.Throws<System.ArgumentException>(() => files.RecursiveCopy(src, Path.Combine(root, "dest")));
            Assert.True(files.TryRecursiveCopy(src, Path.Combine(root, "new", "dest"), out _));
            Assert.Equal("b", File.ReadAllText(Path.Combine(root, "new", "dest", "sub", "b.txt")));
            // Removing a path that does not exist still counts as success.
            Assert.True(files.TryRecursiveMurder(Path.Combine(root, "missing"), out _));

            var file = Path.Combine(root, "dest", "a.txt");
            // The file starts user-read only, so the assertion shows that the chmod on the folder
            // reached a file inside the tree and set its whole mode to exactly the value passed.
            File.SetUnixFileMode(file, UnixFileMode.UserRead);
            files.RecursiveChmod(Path.Combine(root, "dest"), 0x1ED);
            Assert.Equal((UnixFileMode)0x1ED, File.GetUnixFileMode(file));
        }

        [Fact]
        public void CryptoSignsAndEncryptsRoundTrip()
        {
            string keyXml;
            using (var rsa = RSA.Create(2048))
            {
                // The XML includes the private key, so the one string serves for signing,
                // verifying, encrypting and decrypting.
                keyXml = rsa.ToXmlString(true);
            }
            var crypto = new Crypto();
            var data = Encoding.UTF8.GetBytes("drawing");

            var signature = crypto.SignData(data, keyXml);
            Assert.True(crypto.VerifySignature(data, signature, keyXml));
            Assert.False(crypto.VerifySignature(Encoding.UTF8.GetBytes("other"), signature, keyXml));
            Assert.Equal(data, crypto.Decrypt(crypto.Encrypt(data, keyXml), keyXml));
            // Bytes that were never encrypted make Decrypt return null instead of throwing.
            Assert.Null(crypto.Decrypt(new byte[256], keyXml));
        }

        [Fact]
        public void SystemClipboardHoldsWhatWasPutOnItLast()
        {
            var clipboard = new SystemClipboard();

            // Clearing first keeps whatever the machine's clipboard held before the test from
            // affecting IsEmpty.
            clipboard.Clear();
            Assert.True(clipboard.IsEmpty);
            clipboard.SetText("AAAAA-BBBBB");
            Assert.True(clipboard.ContainsText());
            Assert.Equal("AAAAA-BBBBB", clipboard.GetText());
            // A second SetText replaces the first text.
            clipboard.SetText("CCCCC-DDDDD");
            Assert.Equal("CCCCC-DDDDD", clipboard.GetText());

            var red = new SKBitmap(2, 2, SKColorType.Rgba8888, SKAlphaType.Premul);
            red.Erase(SKColors.Red);
            clipboard.SetBitmap(red);
            // Putting a bitmap on the clipboard drops the earlier text, so only the last item set
            // is held.
            Assert.False(clipboard.ContainsText());
            // The whole bitmap was erased to red, so any pixel, here (1,1), must read back red
            // after the round trip.
            Assert.Equal(SKColors.Red, clipboard.GetBitmap().GetPixel(1, 1));
        }
    }
}
