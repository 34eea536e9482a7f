/*
 * Sends Bluetooth control commands and BLE queries to a connected device over Link, one exchange
 * at a time, and turns the replies into Result values. Every public method waits on the shared
 * _semaphore, releases it in a finally block, and so keeps any other ConnectionManager call that
 * uses the same semaphore from writing or reading between its request and its reply. The classic
 * Bluetooth methods share one pipeline: build a BluetoothControlCommand, write it, read until an
 * Enter byte under the Timeout limit, then parse with GetBluetoothControlInfo. The BLE methods
 * instead build an AdvancedCommand through _commandFactory and gather several packets through
 * GetAdditionalResponses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;
using SerialPortWrapper;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using static UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Creates the EnableDiscoverable scan command with the fixed parameter "255" and returns
        /// the parsed control reply, or the first failure in the chain.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken)
        {
            // The cancellation token is not passed to WaitAsync, so a call queued behind another
            // keeps waiting for the semaphore even after the token is cancelled; the token only
            // affects the write and the read that follow.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The second argument becomes the command's parameter text; the other methods pass
                // null when their command takes no argument.
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtScan.EnableDiscoverable, "255");

                // Each OnSuccess runs only if the step before it succeeded, so a failed write
                // skips the read and the parse and its error is returned as is. The read stops at
                // the Enter byte, which marks the end of one reply, and is bounded by Timeout. If
                // the limit passes first, the "Timeout" message is used. ToResult then attaches
                // "Failed to control bluetooth" at the read stage and "Failed to get response" at
                // the end.
                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, on failure and on exceptions, so an error in the write, read or
                // parse never leaves the semaphore held and blocks later calls.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Same pipeline as EnableDiscoverable, but sends the StartScan command with no parameter.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> StartScan(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // A null parameter means the command carries no argument text.
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtScan.StartScan, null);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends StopScan through the same write, read-to-Enter and parse pipeline; the reply is
        /// parsed like any other control reply.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> StopScan(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtScan.StopScan, null);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Asks for the current scan state; the state comes back inside the BluetoothControlInfo
        /// that GetBluetoothControlInfo builds from the reply.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtScan.GetScanState, null);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Requests the list of discovered devices, using a BtCtrl command rather than a BtScan
        /// one.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The whole list must arrive before the Enter terminator, because only one read is
                // made per command.
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtCtrl.GetDiscovered, null);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Requests the paired-device list through the same single write and read exchange.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtCtrl.GetPaired, null);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Starts pairing with the device whose address string is given; the string goes into the
        /// command unchanged as its parameter.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> StartPairing(string address, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // No check is made on address here, so whatever BluetoothControlCommand.Create
                // accepts is what gets sent.
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtPair.StartPairingByAddress, address);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Polls pairing progress. A caller that has started pairing can call this repeatedly, and
        /// each call takes and releases the semaphore on its own.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtPair.GetPairingStatus, null);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends the pin text as the EnterPin parameter; the device's reply is parsed like any
        /// other control reply.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> EnterPin(string pin, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtPair.EnterPin, pin);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends ClearAllPaired with no parameter; unlike ClearPairedByAddress it needs no address.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ClearAllPairedList(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtCtrl.ClearAllPaired, null);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Removes one pairing. The address string is the command parameter, as in StartPairing.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ClearPairedByAddress(string address, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtCtrl.ClearPairedByAddress, address);

                return await Link.WriteAsync(command, cancellationToken)
                                 .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout",
                                                                 cancellationToken).ToResult("Failed to control bluetooth"))
                                 .OnSuccess(response => GetBluetoothControlInfo(response))
                                 .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Starts a BLE scan and flattens the advertising data from every reply packet into one
        /// list.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // SerialPortReadRecordsTimeout is passed to the factory here, while the control
                // methods above use Timeout for their read.
                Result<AdvancedCommand> command = _commandFactory
                    .CreateCommand(CommandId.BleScan, SerialPortReadRecordsTimeout)
                    .ToResult("Invalid command");

                // ResponseId.Ack is given as the expected response id, and on success the result
                // holds a collection of packets that are parsed one by one below.
                var responses = await GetAdditionalResponses(command.Value, ResponseId.Ack, cancellationToken).ConfigureAwait(false);

                // The packet error is passed on as a failure of the list type, so callers get no
                // partial list.
                if (responses.IsFailure)
                {
                    return Result.Fail<List<ResponseValue>>(responses.Error);
                }

                // If no packets come back, the loop adds nothing and the method returns Ok with an
                // empty list.
                var responseValues = new List<ResponseValue>();
                foreach (var packet in responses.Value)
                {
                    // Values are appended in packet order, so for two packets holding 3 and 2
                    // entries the list has 5 entries, the first three from the first packet.
                    responseValues.AddRange(GetBleAdvertiseInfo(packet).Value);
                }

                return Result.Ok(responseValues);
            }
            finally
            {
                // Released after the final return value is built, so the semaphore covers both the
                // exchange and the parsing.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Asks the device for the services of the BLE device at the given byte address and parses
        /// every reply packet with BleServicesParser.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The address bytes go to the factory along with the read timeout, and the factory
                // result is converted with the message "Invalid command".
                Result<AdvancedCommand> command = _commandFactory
                    .CreateCommand(CommandId.BleServices, address, SerialPortReadRecordsTimeout)
                    .ToResult("Invalid command");

                // Stops here with "Invalid command" before anything is written to Link when the
                // factory cannot build the command.
                if (command.IsFailure)
                {
                    return Result.Fail<List<ResponseValue>>(command.Error);
                }

                // Uses the same Ack-based gathering as DiscoverBleDevices, so both BLE methods
                // share how packets are collected.
                var responses = await GetAdditionalResponses(command.Value, ResponseId.Ack, cancellationToken).ConfigureAwait(false);

                if (responses.IsFailure)
                {
                    return Result.Fail<List<ResponseValue>>(responses.Error);
                }

                var responseValues = new List<ResponseValue>();
                foreach (var packet in responses.Value)
                {
                    // A new parser is built for each packet, and GetValue returns that packet's
                    // values, which are appended in arrival order.
                    responseValues.AddRange(new BleServicesParser(packet).GetValue());
                }

                // On success the result holds every parsed service value across all packets,
                // possibly none.
                return Result.Ok(responseValues);
            }
            finally
            {
                // Released in finally, as in every other method, so an early return after a failed
                // command or response still frees the semaphore.
                _semaphore.Release();
            }
        }
    }
}
