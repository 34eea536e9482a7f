/*
 * Opens a location through the shell and disposes the returned process handle at once.
 */
using System.Diagnostics;

namespace UI.Core.Services
{
    public sealed class ProcessService : IProcessService
    {
        public void OpenLocation(string location)
        {
            Process.Start(new ProcessStartInfo(location) { UseShellExecute = true })?.Dispose();
        }
    }
}
