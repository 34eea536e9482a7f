/*
 * Drives the file-transfer commands of a connected CommandExecutor against the device on the
 * shared fixture. The flows covered are certificate upload, listing, download and delete; plain
 * file upload, info and download; dump capture; and a resend requested mid-upload. Tests that
 * leave files on the device remove them, so later tests see the same content. The last two tests
 * need no device: one assembles a DownloadItem from numbered chunks and checks it against an MD5
 * head, and the other feeds hand-built TLV answers through the response parsers to check how
 * return codes become values and errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using UI.Core.Communication;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers.Enums.FileManagement;
using Xunit;

namespace UI.Core.Tests
{
    [Collection("Device")]
    public sealed class FileTests : IDisposable
    {
        private readonly DeviceFixture _fixture;
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own folder, which Dispose
        /// deletes.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("files").FullName;

        public FileTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public async Task CertificatesUploadedAreListedDownloadedBackAndDeleted()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            var root = Local("root.pem", 1300);
            var device = Local("device.crt", 2500);

            Assert.True((await executor.UploadCertificateFilesToDevice(new[] { root, device }, CancellationToken.None)).IsSuccess);
            var listed = await executor.ListExistingCertificateFiles(CancellationToken.None);
            var back = Path.Combine(_folder, "back");
            // Downloads into a folder that does not exist yet; the files are then read back from
            // it by name.
            var downloaded = await executor.DownloadCertificateFilesFromDevice(new List<string> { "/cert/root.pem", "/cert/device.crt" }, back, CancellationToken.None);
            var deleted = await executor.DeleteFilesFromDevice(new[] { "/cert/root.pem", "/cert/device.crt" }, CancellationToken.None);
            var afterDelete = await executor.ListExistingCertificateFiles(CancellationToken.None);
            var deletedAgain = await executor.DeleteFilesFromDevice(new[] { "/cert/root.pem" }, CancellationToken.None);

            // The listing reports each size as a string equal to the number of bytes uploaded.
            Assert.Equal(new[] { (FileManagementRequestParameterDownloadValue.RootCertificate, "1300"), (FileManagementRequestParameterDownloadValue.DeviceCertificate, "2500") },
                listed.Value.Select(c => (c.Type, c.FileSize)));
            Assert.True(downloaded.IsSuccess, downloaded.IsFailure ? downloaded.Error : null);
            Assert.Equal(File.ReadAllBytes(root), File.ReadAllBytes(Path.Combine(back, "root.pem")));
            Assert.Equal(File.ReadAllBytes(device), File.ReadAllBytes(Path.Combine(back, "device.crt")));
            Assert.True(deleted.IsSuccess);
            Assert.Empty(afterDelete.Value);
            // Deleting a file that is already gone fails, and the error names the path.
            Assert.StartsWith("Failed to delete file '/cert/root.pem'.", deletedAgain.Error);
        }

        [Fact]
        public async Task FileUploadedIsDownloadedBackAndInfoCountsItsSpace()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            var local = Local("track.log", 1100);
            // Taken before the upload, so the expected free space below is the device's total
            // minus what was stored before, minus the 1100 new bytes.
            var used = _fixture.Device.Files.Values.Sum(f => f.Length);

            var uploaded = await executor.UploadFileToDevice(local, "/sd/track.log", CancellationToken.None);
            // Asks about a different path, because asking about an existing one is refused with
            // "File already exists".
            var info = await executor.RequestFileInfo("/sd/other.log", CancellationToken.None);
            var back = Path.Combine(_folder, "back.log");
            var downloaded = await executor.DownloadFileFromDevice(back, "/sd/track.log", CancellationToken.None);
            // Removed from the device directly so the shared device keeps only its earlier files.
            _fixture.Device.Files.Remove("/sd/track.log");

            Assert.True(uploaded.IsSuccess, uploaded.IsFailure ? uploaded.Error : null);
            Assert.Equal(_fixture.Device.FreeSpace - used - 1100, info.Value.AvailableSpace);
            Assert.Equal(_fixture.Device.FreeSpace, info.Value.FileMaxSize);
            Assert.True(downloaded.IsSuccess, downloaded.IsFailure ? downloaded.Error : null);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(back));
        }

        [Fact]
        public async Task CaptureDumpSavesEveryDumpFileInsideTheFolderAndSkipsAnEscapingName()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            // Two folder levels that do not exist yet; the capture is expected to create them.
            var dump = Path.Combine(_folder, "a", "dump");

            var result = await executor.CaptureDump(dump, CancellationToken.None);

            Assert.True(result.IsSuccess, result.IsFailure ? result.Error : null);
            Assert.Equal(new[] { "crash_001.bin", "events_002.txt" }, Directory.GetFiles(dump).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(_fixture.Device.Files["/sd/dump/crash_001.bin"], File.ReadAllBytes(Path.Combine(dump, "crash_001.bin")));
            Assert.Equal(_fixture.Device.Files["/sd/dump/events_002.txt"], File.ReadAllBytes(Path.Combine(dump, "events_002.txt")));
            // Per the test's name, one dump entry has a name that would leave the target folder;
            // no file of that name may appear anywhere under the test folder.
            Assert.Empty(Directory.GetFiles(_folder, "escape.txt", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task UploadResendsThePacketTheDeviceAsksFor()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            var local = Local("resend.bin", 2300);
            // Makes the device ask for packet 2 again; the upload must still end with exactly the
            // local bytes.
            _fixture.Device.DropPacket = 2;

            var uploaded = await executor.UploadFileToDevice(local, "/sd/resend.bin", CancellationToken.None);
            // Remove with out both restores the device's file list and returns the bytes it
            // received.
            _fixture.Device.Files.Remove("/sd/resend.bin", out var held);

            Assert.True(uploaded.IsSuccess, uploaded.IsFailure ? uploaded.Error : null);
            Assert.Equal(File.ReadAllBytes(local), held);
        }

        [Fact]
        public async Task DeviceRefusesAnExistingPathAndAMissingFile()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            var local = Local("crash_001.bin", 10);

            var upload = await executor.UploadFileToDevice(local, "/sd/dump/crash_001.bin", CancellationToken.None);
            var info = await executor.RequestFileInfo("/sd/dump/crash_001.bin", CancellationToken.None);
            var download = await executor.DownloadFileFromDevice(Path.Combine(_folder, "missing"), "/sd/missing.bin", CancellationToken.None);

            Assert.Contains("File already exists", upload.Error);
            Assert.Contains("File already exists", info.Error);
            Assert.Contains("File was not found", download.Error);
            // A failed download leaves no local file behind.
            Assert.False(File.Exists(Path.Combine(_folder, "missing")));
        }

        [Fact]
        public void DownloadItemIsValidOnlyWithEveryChunkAndTheMd5Head()
        {
            // 600 bytes split into 256-byte chunks give three chunks: bytes 0–255, 256–511 and
            // 512–599.
            var file = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
            // Only the first two MD5 bytes are passed in, so that is all the item can check the
            // assembled file against.
            var head = MD5.HashData(file).Take(2).ToArray();
            DownloadItem Item(byte[] md5, params int[] chunks)
            {
                // Chunk i travels as number 5 + i; the 5 given to the item matches that start, so
                // each number maps back to its offset.
                var item = new DownloadItem(600, 256, 5, md5);
                foreach (var chunk in chunks)
                {
                    item.AddChunk(new DownloadChunk((uint)(5 + chunk), file.Skip(chunk * 256).Take(256).ToArray()));
                }

                return item;
            }

            // Chunks added out of order (2, 0, 1) still assemble into the original bytes.
            Assert.True(Item(head, 2, 0, 1).IsValid);
            Assert.Equal(file, Item(head, 2, 0, 1).FileBytes);
            // Chunk 1 is missing, so the item is not valid.
            Assert.False(Item(head, 0, 2).IsValid);
            // Changing the first MD5 byte makes the item invalid even with every chunk present;
            // the byte cast wraps 255 to 0, which still differs.
            Assert.False(Item(new byte[] { (byte)(head[0] + 1), head[1] }, 0, 1, 2).IsValid);
        }

        [Fact]
        public void ParsersReportTheDevicesReturnCodes()
        {
            // Each row builds an answer type and a return code, plus parameter TLVs where needed,
            // and checks the message or value the parser derives.
            Assert.Equal("One or more incorrect parameters were passed", new FileDownloadAckParser(Frame(Answer(2, 5))).GetValue().Error);
            Assert.Contains("not enough space", new FileInfoParser(Frame(Answer(4, 6))).GetValue().Error);
            Assert.Contains("Incorrect answer type value", new FileInfoParser(Frame(Answer(2, 0))).GetValue().Error);
            // The size TLV's four value bytes 0, 0, 5, 20 read big-endian give 5 × 256 + 20 =
            // 1300.
            Assert.Equal("1300", new CertificateExistanceInDeviceParser(Frame(Answer(2, 0, Tlv(4, 5, 0, 0, 5, 20)))).GetValue().Value);
            // Return code 3 yields an empty size rather than an error.
            Assert.Equal(string.Empty, new CertificateExistanceInDeviceParser(Frame(Answer(2, 3))).GetValue().Value);
            Assert.Contains("General error", new CertificateExistanceInDeviceParser(Frame(Answer(2, 1))).GetValue().Error);
            // Here the value bytes 0, 0, 0, 7 give packet 7; without that TLV the parser reports
            // the missing number.
            Assert.Equal(7, new FileDataAckNackPacketParser(Frame(Answer(1, 2, Tlv(10, 5, 0, 0, 0, 7)))).GetValue().Value.PacketNumberToResend);
            Assert.Contains("Packet number to resend was not received", new FileDataAckNackPacketParser(Frame(Answer(1, 2))).GetValue().Error);
            Assert.Contains("Wrong path was specified", new CaptureDumpParser(new List<AdvancedResponse> { Frame(Answer(2, 4)) }).GetValue().Error);
            // A frame built with badCrc gives "Invalid response" instead of the return code's
            // message.
            Assert.Equal("Invalid response", new FileDownloadAckParser(Frame(Answer(2, 0), true)).GetValue().Error);
        }

        private string Local(string name, int size)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(size));
            return path;
        }

        /// <summary>
        /// Each TLV here is a zero byte, the id, the type byte and then the raw value bytes.
        /// </summary>
        private static byte[] Tlv(byte id, byte type, params byte[] value) => new byte[] { 0, id, type }.Concat(value).ToArray();

        /// <summary>
        /// Every answer starts with TLV 1 carrying the answer type and TLV 2 carrying the return
        /// code, each as one byte of type 0.
        /// </summary>
        private static byte[] Answer(byte answerType, byte returnCode, params byte[] parameters) =>
            Tlv(1, 0, answerType).Concat(Tlv(2, 0, returnCode)).Concat(parameters).ToArray();

        /// <summary>
        /// The payload is handed as a hex string to the framing helper of AdvancedParserTests.
        /// </summary>
        private static AdvancedResponse Frame(byte[] payload, bool badCrc = false) =>
            AdvancedParserTests.Frame(Convert.ToHexString(payload), badCrc: badCrc);
    }
}
