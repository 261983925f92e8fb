/*
 * Checks the private static unpackers of WorkspacePackageProvider, reached by reflection. A tar
 * archive built in memory and wrapped in the LZMA alone format must unpack into the product's
 * version folder. A package with an entry that climbs out of that folder must fail as a whole.
 * Unreadable LZMA or zip data must fail while the files unpacked earlier stay. Each unpacker
 * returns null on success and an error string otherwise.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Tar;
using ObvaVex.Commissioning.DataModels;
using SharpCompress.Compressors.LZMA;
using Xunit;

namespace ObvaVex.Tests.Commissioning
{
    public class WorkspacePackageProviderTests : IDisposable
    {
        /// <summary>
        /// This is only a name: nothing here creates the folder, so Dispose deletes it only if the
        /// test made it.
        /// </summary>
        private readonly string appFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(appFolder))
                Directory.Delete(appFolder, true);
        }

        [Fact]
        public void UnpacksAnLzmaTarPackageIntoTheVersionFolderAndRefusesEntriesOutsideIt()
        {
            var paths = new WorkspacePathsProvider { AppFolder = appFolder };
            paths.SetProductPath("oem1", "oven", "2.1", "M7");

            Assert.Null(Untar(paths, Lzma(Tar(("manifest.xml", "<Manifest />"), ("i18n/en.sti18n", "hello")))));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(paths.VersionFolder, "i18n", "en.sti18n")));
            Assert.True(File.Exists(Path.Combine(paths.VersionFolder, "manifest.xml")));

            // An entry that climbs out of the package folder fails the whole package and leaves the version in place.
            Assert.NotNull(Untar(paths, Lzma(Tar(("ok.txt", "x"), ("../../escape.txt", "x")))));
            Assert.False(File.Exists(Path.Combine(paths.ProductPath, "escape.txt")));
            Assert.False(File.Exists(Path.Combine(appFolder, "escape.txt")));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(paths.VersionFolder, "i18n", "en.sti18n")));

            // An empty stream fails with this exact message.
            Assert.Equal("invalid *.lzma file", Untar(paths, new MemoryStream()));

            // A zip package that can't be read says so, and the version stays.
            MethodInfo unzip = typeof(WorkspacePackageProvider).GetMethod("UnzipFile", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.NotNull(unzip.Invoke(null, new object[] { paths, new MemoryStream(Encoding.UTF8.GetBytes("not a zip")), CancellationToken.None }));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(paths.VersionFolder, "i18n", "en.sti18n")));
        }

        private static string Untar(WorkspacePathsProvider paths, Stream lzma)
        {
            MethodInfo untar = typeof(WorkspacePackageProvider).GetMethod("UntarLZMAFile", BindingFlags.NonPublic | BindingFlags.Static);
            // The first argument is null because the method is static.
            return (string)untar.Invoke(null, new object[] { paths, lzma, CancellationToken.None });
        }

        private static byte[] Tar(params (string Name, string Content)[] files)
        {
            var output = new MemoryStream();
            // IsStreamOwner false leaves the memory stream open when the tar stream is disposed,
            // and that dispose writes the archive's end blocks before ToArray runs.
            using (var tar = new TarOutputStream(output, Encoding.UTF8) { IsStreamOwner = false })
            {
                foreach (var (name, content) in files)
                {
                    byte[] data = Encoding.UTF8.GetBytes(content);
                    TarEntry entry = TarEntry.CreateTarEntry(name);
                    // The size goes into the entry's header, so it must be set before
                    // PutNextEntry.
                    entry.Size = data.Length;
                    tar.PutNextEntry(entry);
                    tar.Write(data, 0, data.Length);
                    tar.CloseEntry();
                }
            }
            return output.ToArray();
        }

        /// <summary>The .lzma (LZMA alone) form: the coder properties, the size, the compressed data.</summary>
        private static Stream Lzma(byte[] data)
        {
            var compressed = new MemoryStream();
            using (var encoder = new LzmaStream(new LzmaEncoderProperties(), false, compressed))
            {
                // The coder properties come first, then the uncompressed length as 8 bytes in the
                // machine's byte order; disposing the encoder flushes the compressed data after
                // them.
                compressed.Write(encoder.Properties, 0, encoder.Properties.Length);
                compressed.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
                encoder.Write(data, 0, data.Length);
            }
            // The new stream starts at position 0, ready for the unpacker to read.
            return new MemoryStream(compressed.ToArray());
        }
    }
}
