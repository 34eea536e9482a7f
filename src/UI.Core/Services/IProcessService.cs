/*
 * Single-member service that opens a location given as a string.
 */
namespace UI.Core.Services
{
    public interface IProcessService
    {
        void OpenLocation(string location);
    }
}
