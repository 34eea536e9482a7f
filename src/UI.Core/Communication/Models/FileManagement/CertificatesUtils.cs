/*
 * Builds file management requests for certificates: a download request that names the certificate
 * type, and upload notification parameters that name the destination by file name only. Both
 * methods return tasks that are already complete.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    public static class CertificatesUtils
    {
        public static Task<FileManagement> GenerateDownloadRequestParameters(FileManagementRequestParameterDownloadValue certificateType)
        {
            // The certificate type's enum value travels as a single byte parameter.
            return Task.FromResult(new FileManagement(FileManagementCommand.DownloadFile,
                new FileManagementParameter(FileManagementRequestParameter.Download, FileManagementParameterValue<byte>.Create((byte)certificateType))));
        }

        public static Task<Result<UploadNotificationParameters>> GenerateUploadNotificationParameters(string filePath, CancellationToken cancellationToken)
        {
            // Only the file name part of the local path is sent, so local directories never reach
            // the device; the string's length byte limits the name to 255 ASCII bytes.
            var fileName = new FileManagementParameter(FileManagementRequestParameter.FileName, FileManagementParameterValue<string>.Create(Path.GetFileName(filePath)));
            return UploadFileUtils.GenerateUploadNotificationParameters(filePath, fileName, cancellationToken);
        }
    }
}
