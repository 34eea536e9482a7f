namespace UI.Core.Helpers.Enums.FileManagement
{
    /// <summary>
    /// Parameter ids of a file management request.
    /// </summary>
    public enum FileManagementRequestParameter : ushort
    {
        Command = 1,
        Download = 2,
        RequestingPath = 3,
        FileSize = 4,
        FileName = 5,
    }
}
