namespace UI.Core.Helpers.Enums.FileManagement
{
    /// <summary>
    /// What a <see cref="FileManagementRequestParameter.Download"/> request asks for.
    /// </summary>
    public enum FileManagementRequestParameterDownloadValue : byte
    {
        Dump = 1,
        RootCertificate = 2,
        DeviceCertificate = 3,
        DevicePrivateKey = 4,
    }
}
