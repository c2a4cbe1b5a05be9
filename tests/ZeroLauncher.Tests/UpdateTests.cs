/*
 * Covers the file check: MD5 comparison of files under BaseDirectory, reading crc entries, trimmed
 * text reads and size formatting. The last test downloads every file the crc list names from
 * CrcUrl, then checks it with VerifyFileHash and the optional size. It also checks that the patch
 * for data.version is served at PatchesUrl.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZeroLauncher.Tests
{
    [Collection("api")]
    public class UpdateTests
    {
        private const string RelativePath = "checked/sample.txt";
        private const string SampleMd5 = "5eb63bbbe01eeed093cb22bb8f5acdc3"; // "hello world"

        [Fact]
        public void VerifyFileHashComparesTheMd5OfTheFileUnderTheGameFolder()
        {
            string path = Path.Combine(Bootstrapper.BaseDirectory, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "hello world");
            Assert.True(Bootstrapper.VerifyFileHash(RelativePath, SampleMd5));
            // The uppercase form also matches, so the comparison ignores hex case.
            Assert.True(Bootstrapper.VerifyFileHash(RelativePath, SampleMd5.ToUpperInvariant()));

            File.WriteAllText(path, "hello world!");
            // One added character changes the hash, so the check fails.
            Assert.False(Bootstrapper.VerifyFileHash(RelativePath, SampleMd5));

            File.Delete(path);
            // A missing file gives false rather than an exception.
            Assert.False(Bootstrapper.VerifyFileHash(RelativePath, SampleMd5));
        }

        [Fact]
        public void CrcEntriesArePlainHashesOrHashWithSize()
        {
            // A crc entry is either a bare hash string or an object with "hash" and "size".
            JToken plain = JToken.Parse("\"abc\"");
            JToken withSize = JToken.Parse("{\"hash\": \"def\", \"size\": 69}");
            Assert.Equal("abc", Bootstrapper.GetFileHash(plain));
            // A bare string carries no size, so GetFileSize gives null.
            Assert.Null(Bootstrapper.GetFileSize(plain));
            Assert.Equal("def", Bootstrapper.GetFileHash(withSize));
            Assert.Equal(69L, Bootstrapper.GetFileSize(withSize));
        }

        [Fact]
        public void ReadTextFileTrimsAPresentFileAndGivesTheDefaultForAMissingOne()
        {
            string path = Path.Combine(Bootstrapper.TempWorkDirectory, "version-test.zr");
            File.WriteAllText(path, " 3\r\n");
            // Both the leading space and the trailing CRLF are trimmed.
            Assert.Equal("3", Bootstrapper.ReadTextFile(path, ""));
            File.Delete(path);
            Assert.Equal("none", Bootstrapper.ReadTextFile(path, "none"));
        }

        [Fact]
        public void FormatFileSizePicksTheUnit()
        {
            Assert.Equal("512 B", Bootstrapper.FormatFileSize(512));
            // Units step by 1024: 1536 / 1024 = 1.5 KB, 3355443 / 1048576 ≈ 3.2 MB, and 1181116006
            // / 1073741824 ≈ 1.1 GB, each shown to one decimal.
            Assert.Equal("1.5 KB", Bootstrapper.FormatFileSize(1536));
            Assert.Equal("3.2 MB", Bootstrapper.FormatFileSize(3355443));
            Assert.Equal("1.1 GB", Bootstrapper.FormatFileSize(1181116006));
        }

        /// <summary>The file check's data: each file the crc list names, fetched from CrcUrl as Home
        /// fetches it, passes VerifyFileHash, and the patch for data.version is served at PatchesUrl.</summary>
        [Fact]
        public async Task TheCrcListAndThePatchAreServedWhereHomeLooks()
        {
            using (var http = new HttpClient())
            {
                foreach (var entry in (JObject)Bootstrapper.ServerConfig["crc"])
                {
                    string path = Path.Combine(Bootstrapper.BaseDirectory, entry.Key);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    byte[] file = await http.GetByteArrayAsync(Bootstrapper.CrcUrl + entry.Key);
                    File.WriteAllBytes(path, file);
                    Assert.True(Bootstrapper.VerifyFileHash(entry.Key, Bootstrapper.GetFileHash(entry.Value)), entry.Key);
                    // When the entry gives no size, the file length is compared with itself, so
                    // only stated sizes are checked.
                    Assert.Equal(Bootstrapper.GetFileSize(entry.Value) ?? file.Length, file.Length);
                }

                int version = Bootstrapper.GetServerValue("data.version", 0);
                // The patch name is built from the server's data.version, e.g. version 2 gives
                // patch_2.zip.
                byte[] patch = await http.GetByteArrayAsync(Bootstrapper.PatchesUrl + $"patch_{version}.zip");
                Assert.NotEmpty(patch);
            }
        }
    }
}
