/*
 * Contract for a device's Bluetooth side: making it discoverable, scanning, reading the discovered
 * and paired lists, pairing with a PIN, and clearing one pairing or all of them, plus a BLE scan
 * and a per-device service query. Every member is asynchronous, takes a cancellation token and
 * returns a Result that holds either a value or an error. The classic calls give a
 * BluetoothControlInfo and address devices by string. The two BLE calls give raw response-value
 * lists instead, and GetBleServices takes its address as bytes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using UI.Core.Communication;

namespace UI.Core
{
    public interface IBluetoothDiscoverable
    {
        Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StartScan(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StopScan(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StartPairing(string address, CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> EnterPin(string pin, CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> ClearAllPairedList(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> ClearPairedByAddress(string address, CancellationToken cancellationToken);

        Task<Result<List<SerialPortWrapper.ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken);

        Task<Result<List<SerialPortWrapper.ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken);
    }
}
