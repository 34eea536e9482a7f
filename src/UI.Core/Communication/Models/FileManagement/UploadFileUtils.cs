/*
 * Prepares the upload notification for a local file. It first checks for cancellation and that the
 * file exists, then builds an UploadFile request from the destination parameter and the file size,
 * and counts the 512-byte packets the file needs. The public overload names the destination by
 * device path. The internal overload takes any destination parameter, and CertificatesUtils uses
 * it to pass a file name instead. Cancellation and a missing file come back as failed Results.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    public static class UploadFileUtils
    {
        private const int PayloadChunkSize = 512;

        public static Task<Result<UploadNotificationParameters>> GenerateUploadNotificationParameters(string filePath, string filePathInDevice, CancellationToken cancellationToken)
        {
            var destination = new FileManagementParameter(FileManagementRequestParameter.RequestingPath, FileManagementParameterValue<string>.Create(filePathInDevice));
            return GenerateUploadNotificationParameters(filePath, destination, cancellationToken);
        }

        internal static Task<Result<UploadNotificationParameters>> GenerateUploadNotificationParameters(string filePath, FileManagementParameter destination, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                // Checked before any file access, so a cancelled call never touches the file
                // system.
                return Task.FromResult(Result.Fail<UploadNotificationParameters>("File uploading was cancelled"));
            }

            var file = new FileInfo(filePath);
            if (!file.Exists)
            {
                return Task.FromResult(Result.Fail<UploadNotificationParameters>($"File '{filePath}' was not found"));
            }

            var fileSize = (uint)file.Length;
            var commandParameters = new FileManagement(FileManagementCommand.UploadFile, destination,
                new FileManagementParameter(FileManagementRequestParameter.FileSize, FileManagementParameterValue<uint>.Create(fileSize)));
            // Ceiling division: 1000 bytes gives (1000+511)/512 = 2 packets, and an empty file
            // gives 0.
            uint expectedDataPackets = (fileSize + PayloadChunkSize - 1) / PayloadChunkSize;

            return Task.FromResult(Result.Ok(new UploadNotificationParameters(commandParameters, expectedDataPackets, PayloadChunkSize)));
        }
    }
}
