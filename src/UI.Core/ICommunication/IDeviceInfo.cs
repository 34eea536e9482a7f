/*
 * Adds device info retrieval and SIM unlocking by lock code to the security, status, Bluetooth,
 * capture and toggle contracts it extends.
 */
using Configurator.Shared.Functional;
using System.Threading;
using System.Threading.Tasks;
using UI.Core.Communication;
using UI.Core.Conventions;

namespace UI.Core
{
    public interface IDeviceInfo : 
        ISecurity, 
        IInternalStatus, 
        IBluetoothDiscoverable,
        ICapture, IToggle
    {
        Task<Result<DeviceInfo>> OnGetDeviceInfo(CancellationToken cancellationToken);

        Task<Result> UnlockSimCardCommand(string lockCode, CancellationToken cancellation);
    }
}
