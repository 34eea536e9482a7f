/*
 * Pairs a certificate type with its file size kept as text, the same form in which the certificate
 * existence parser reports a size.
 */
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    public sealed class CertificateInDeviceInfo
    {
        public CertificateInDeviceInfo(string fileSize, FileManagementRequestParameterDownloadValue type)
        {
            FileSize = fileSize;
            Type = type;
        }

        public string FileSize { get; }

        public FileManagementRequestParameterDownloadValue Type { get; }
    }
}
