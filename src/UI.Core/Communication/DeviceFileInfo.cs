/*
 * Holds two integers a device reports about file storage: the available space and the largest
 * allowed file size.
 */
namespace UI.Core.Communication
{
    public sealed class DeviceFileInfo
    {
        public DeviceFileInfo(int availableSpace, int fileMaxSize)
        {
            AvailableSpace = availableSpace;
            FileMaxSize = fileMaxSize;
        }

        public int AvailableSpace { get; }

        public int FileMaxSize { get; }
    }
}
