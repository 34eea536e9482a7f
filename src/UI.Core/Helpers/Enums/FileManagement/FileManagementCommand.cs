namespace UI.Core.Helpers.Enums.FileManagement
{
    /// <summary>
    /// What a file management request asks; the device echoes it as the 'answer type' of its answer.
    /// </summary>
    public enum FileManagementCommand : byte
    {
        UploadFile = 1,
        DownloadFile = 2,
        RemoveFile = 3,
        FileInfo = 4,
    }
}
