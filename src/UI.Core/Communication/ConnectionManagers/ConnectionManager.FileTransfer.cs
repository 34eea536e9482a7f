/*
 * Carries out lock commands, file uploads, file downloads, deletes and reboots with the connected
 * device. Most public methods first take `_semaphore` and release it in `finally`, so only one of
 * them talks to the device at a time. Each exchange builds a command with `_commandFactory`,
 * writes it through `Link`, reads the reply with `AdvancedReadInternal` and turns it into a typed
 * value with a parser. The `Result` chain's `OnSuccess` steps stop at the first failure and pass
 * its error on. Uploads send numbered chunks and wait for ACK/NACK replies at set points;
 * downloads read a reply that gives the chunk count, then read that many chunks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using NLog;
using SerialPortWrapper;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Events.CertificateUpload;
using UI.Core.Communication.Events.FileDownload;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Conventions;
using UI.Core.EventMessenger;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;
using FileManagement = UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Builds a payload that depends on `commandId`, sends it and parses the lock reply with
        /// `TstLockCommandsResponseParser`. Any id other than the four handled here leaves `data`
        /// null, and the command is still created from it.
        /// </summary>
        public async Task<Result> ExecuteLockCommand(TstLock tstLock, AdvancedCommand.CommandId commandId, CancellationToken cancellationToken)
        {
            // Waits with no cancellation token, so a caller cannot give up while another exchange
            // holds the semaphore.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                byte[] data = null;

                if (commandId == AdvancedCommand.CommandId.ConnectToLock)
                {
                    // The connect payload is one lock-number byte, one lock-type byte, then the
                    // MAC address as ASCII text. Casting to byte keeps only the low 8 bits, so a
                    // lock number of 300 would be sent as 44.
                    byte[] lockData = {(byte)tstLock.Number};
                    byte[] typeData = {(byte)tstLock.SelectedType.GetValue()};
                    byte[] macAddress = Encoding.ASCII.GetBytes(tstLock.MacAddress.GetValue().ToString());
                    data = lockData.Concat(typeData).Concat(macAddress).ToArray();
                }

                if (commandId == AdvancedCommand.CommandId.UpdateLockStatus || commandId == AdvancedCommand.CommandId.UnlockLock)
                {
                    data = new byte[] { (byte)tstLock.Number };
                }

                if (commandId == AdvancedCommand.CommandId.LockPasswordChange)
                {
                    byte[] lockData = { (byte)tstLock.Number };
                    // The two passwords are joined with no length or separator, so the device must
                    // split them by some other rule.
                    byte[] currentPassword = Encoding.ASCII.GetBytes(tstLock.PasswordModel.CurrentPassword);
                    byte[] newPassword = Encoding.ASCII.GetBytes(tstLock.PasswordModel.NewPassword);
                    data = lockData.Concat(currentPassword).Concat(newPassword).ToArray();
                }

                // Create, write, read and parse run in order. If creation fails, the error is
                // "Invalid command" and nothing is written.
                var result = await _commandFactory
                    .CreateCommand(commandId, data).ToTaskResult("Invalid command")
                    .OnSuccess(command => Link.WriteAsync(command, cancellationToken).OnSuccess(() => AdvancedReadInternal(command, cancellationToken))
                        .OnSuccess(response => TstLockCommandsResponseParser.GetValue(response)))
                    .ConfigureAwait(false);

                // Failures are logged here and also returned, so callers still see the error.
                if (result.IsFailure)
                {
                    Log.Error(result.Error);
                }

                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends `fileBytes` as `ExpectedDataPackets` numbered packets of `PayloadChunkSize` bytes.
        /// Most packets are sent without reading a reply. Every `packetsBeforeAck`-th packet, and
        /// the last one, goes through `HandleUploadingAck`, which waits for the device's ACK/NACK.
        /// This method does not take `_semaphore` itself.
        /// </summary>
        public async Task<Result> HandleFileDataSending(byte[] fileBytes, FileUploadInfo uploadInfo, CancellationToken cancellationToken)
        {
            int offset = 0;
            // Zero means no set interval: the interval becomes the packet count, so only the final
            // packet waits for an ACK.
            uint packetsBeforeAck = uploadInfo.NumberOfPacketsBeforeAck != 0 ? uploadInfo.NumberOfPacketsBeforeAck : uploadInfo.ExpectedDataPackets;
            
            // Packet numbers start at 1, and `ResendRequestedPacket` relies on this to work out
            // offsets.
            for (int packetNumber = 1; packetNumber <= uploadInfo.ExpectedDataPackets; packetNumber++)
            {
                // Cancellation is checked only between packets. A packet already being written
                // runs to the end.
                if (cancellationToken.IsCancellationRequested)
                {
                    return Result.Fail("File uploading was cancelled");
                }
                
                // The swap to network order combined with `BitConverter.GetBytes` in
                // `SendPacketToDevice` puts the packet number on the wire big-endian, whatever the
                // host byte order.
                int currentPacket = IPAddress.HostToNetworkOrder(packetNumber);

                // The progress event goes out before the packet is sent, so it reports the packet
                // being attempted.
                Messenger.Instance.Send(new CertificateUploadingChunkEventArgs(packetNumber, (int)uploadInfo.ExpectedDataPackets));

                // Example: 10 packets with an ACK every 4. Packets 4 and 8 match the modulo test,
                // and packet 10 is the last, so those three wait for an ACK and the other seven
                // are sent blind.
                if (packetNumber != uploadInfo.ExpectedDataPackets && packetNumber % packetsBeforeAck != 0)
                {
                    int bytesToTake = DetermineBytesToTake(fileBytes.Length, offset, uploadInfo.PayloadChunkSize);
                    Result<FileDataAckNackInfo> sendResult = await SendPacketToDevice(currentPacket, fileBytes.Skip(offset).Take(bytesToTake).ToArray(), cancellationToken).ConfigureAwait(false);
                    if (sendResult.IsFailure)
                    {
                        return sendResult;
                    }
                }
                else
                {
                    var handlingAckResult = await HandleUploadingAck(fileBytes, uploadInfo, currentPacket, offset, cancellationToken).ConfigureAwait(false);
                    
                    if (handlingAckResult.IsFailure)
                    {
                        return handlingAckResult;
                    }
                }

                // The offset grows by a full chunk each time, even when the last chunk is shorter.
                // This matches the `chunkSize * (packetId - 1)` rule used for resends.
                offset += uploadInfo.PayloadChunkSize;
            }

            return Result.Ok();
        }

        /// <summary>
        /// Returns the smaller of the chunk size and the bytes left. Example: length 1000, offset
        /// 768, chunk 256 leaves 232, so 232 is returned.
        /// </summary>
        private static int DetermineBytesToTake(int dataLength, int currentOffset, int chunkSize)
        {
            int dataRemaining = dataLength - currentOffset;
            return dataRemaining > chunkSize ? chunkSize : dataRemaining;
        }

        /// <summary>
        /// Sends one packet and waits for the ACK/NACK reply, then acts on its code. `packetNumber`
        /// is already in network order here; `offset` points at this packet's data.
        /// </summary>
        private async Task<Result> HandleUploadingAck(byte[] fileBytes, FileUploadInfo uploadInfo, int packetNumber, int offset, CancellationToken cancellationToken)
        {
            Log.Info("Handling uploading ACK from device");
            int bytesToTake = DetermineBytesToTake(fileBytes.Length, offset, uploadInfo.PayloadChunkSize);
            var currentDataTransferPacketChunk = new byte[bytesToTake];
            Array.Copy(fileBytes, offset, currentDataTransferPacketChunk, 0, bytesToTake);

            // Passing `true` makes `SendPacketToDevice` read and parse the device's ACK/NACK
            // reply.
            Result<FileDataAckNackInfo> sendResult = await SendPacketToDevice(packetNumber, currentDataTransferPacketChunk, cancellationToken, true).ConfigureAwait(false);

            if (sendResult.IsFailure)
            {
                return Result.Fail(sendResult.Error);
            }

            var ackNackInfo = sendResult.Value;
            switch (ackNackInfo.ReturnCode)
            {
                // Return codes 0 and 1 both let the upload go on.
                case 0:
                    return Result.Ok();
                case 1:
                    return Result.Ok();
                // Code 2 asks for one earlier packet again, and `PacketNumberToResend` picks which
                // one. The resend itself is sent without waiting for an ACK, and the upload then
                // carries on with the next packet.
                case 2:
                {
                    Result<FileDataAckNackInfo> resendSendResult = await ResendRequestedPacket(fileBytes, uploadInfo.PayloadChunkSize, ackNackInfo.PacketNumberToResend, cancellationToken).ConfigureAwait(false);
                    return resendSendResult.IsSuccess ? Result.Ok() : Result.Fail(resendSendResult.Error);
                }
                // Code 3 ends the upload with a failure. Any code not listed here is also a
                // failure, and its number goes into the message.
                case 3:
                    return Result.Fail("Device returned DATA_ERROR as file data ACK/NACK. Uploading is finished, however, unsuccessfully");
                default:
                    return Result.Fail($"Device returned unexpected code as file data ACK/NACK. Code number: {ackNackInfo.ReturnCode}");
            }
        }
        
        /// <summary>
        /// Puts the 4-byte packet number in front of the data as one `FileDataPacket` command. With
        /// `expectingAck` false, no reply is read and a `FileDataAckNackInfo(0, 0)` placeholder is
        /// returned, so both paths give callers the same result type.
        /// </summary>
        private async Task<Result<FileDataAckNackInfo>> SendPacketToDevice(int currentPacket, byte[] data, CancellationToken cancellationToken, bool expectingAck = false)
        {
            // Host byte order is used here; the caller has already swapped the value to network
            // order.
            byte[] packetNumberBytes = BitConverter.GetBytes(currentPacket);

            byte[] combinedData = new byte[packetNumberBytes.Length + data.Length];
            Buffer.BlockCopy(packetNumberBytes, 0, combinedData, 0, packetNumberBytes.Length);
            Buffer.BlockCopy(data, 0, combinedData, packetNumberBytes.Length, data.Length);

            if (expectingAck)
            {
                return await ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId.FileDataPacket, combinedData, cancellationToken)
                    .OnSuccess(advancedResponse => new FileDataAckNackPacketParser(advancedResponse).GetValue())
                    .ConfigureAwait(false);
            }
            else
            {
                var resultWithoutAck = await ExecuteAdvancedCommandWithoutReading(AdvancedCommand.CommandId.FileDataPacket, combinedData, cancellationToken).ConfigureAwait(false);

                return resultWithoutAck.IsSuccess
                    ? Result.Ok(new FileDataAckNackInfo(0, 0))
                    : Result.Fail<FileDataAckNackInfo>(resultWithoutAck.Error);
            }
        }

        /// <summary>
        /// Rebuilds the chunk for a packet the device asked for by its 1-based number, and sends it
        /// again. Example: packet 3 with 256-byte chunks starts at offset 512.
        /// </summary>
        private Task<Result<FileDataAckNackInfo>> ResendRequestedPacket(byte[] fileBytes, int chunkSize, int packetId, CancellationToken cancellationToken)
        {
            Log.Info($"Resending packet number {packetId}");

            int requestedDataOffSet = chunkSize * (packetId - 1);
            int bytesToTake = DetermineBytesToTake(fileBytes.Length, requestedDataOffSet, chunkSize);

            var bytes = new byte[bytesToTake];

            Array.Copy(fileBytes, requestedDataOffSet, bytes, 0, bytesToTake);
            // `packetId` comes in as a plain number and is swapped to network order here, as in
            // the main send loop.
            return SendPacketToDevice(IPAddress.HostToNetworkOrder(packetId), bytes, cancellationToken);
        }
        
        /// <summary>
        /// Asks the device for the file at `filePath`. It then reads the chunk count from the
        /// acknowledgement and reads each chunk into the returned `DownloadItem`, in the order
        /// received.
        /// </summary>
        public async Task<Result<DownloadItem>> DownloadFileFromPath(string filePath, CancellationToken cancellationToken, bool shouldReceiveAdditionalResponses = false)
        {
            // The semaphore is taken before the `try` block; it is released in the `finally`
            // below.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            var fileManagementRequest = new Models.FileManagement.FileManagement(
                FileManagement.FileManagementCommand.DownloadFile,
                new FileManagementParameter(
                    FileManagement.FileManagementRequestParameter.RequestingPath,
                    FileManagementParameterValue<string>.Create(filePath)));

            try
            {
                // The third argument (240000) goes to the command factory for this download
                // command only.
                var downloadCommandResult = _commandFactory
                    .CreateCommand(AdvancedCommand.CommandId.FirmwareFileManagement,
                        fileManagementRequest.ToBytes(),
                        240000)
                    .ToResult("Invalid command");

                if (downloadCommandResult.IsFailure)
                {
                    return Result.Fail<DownloadItem>(downloadCommandResult.Error);
                }

                var downloadCommand = downloadCommandResult.Value;

                // With `shouldReceiveAdditionalResponses`, the acknowledgement is taken from a
                // group of extra responses instead of being read directly.
                var downloadItemResult = await GetDownloadItem(downloadCommand, cancellationToken, shouldReceiveAdditionalResponses).ConfigureAwait(false);

                if (downloadItemResult.IsFailure)
                {
                    return Result.Fail<DownloadItem>(downloadItemResult.Error);
                }

                var downloadItem = downloadItemResult.Value;

                Log.Info($"Waiting for {downloadItem.ExpectedChunkCount} chunks");
                // Zero expected chunks skips the loop and returns the item with no chunks.
                for (int i = 0; i < downloadItem.ExpectedChunkCount; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return Result.Fail<DownloadItem>("Capture dump canceled");
                    }

                    // Progress is 1-based (`i + 1`), while the debug log just below uses the
                    // 0-based index.
                    Messenger.Instance.Send(new CaptureChunkEventArgs(i + 1, (int)downloadItem.ExpectedChunkCount));

                    Log.Debug($"Reading chunk: {i}");
                    // Only a `FileManagementDownloadChunkResponse` is accepted here. A read or
                    // parse failure ends the whole download and drops the chunks already
                    // collected.
                    var chunkResult = await AdvancedReadInternal(downloadCommand, AdvancedCommand.ResponseId.FileManagementDownloadChunkResponse, cancellationToken)
                        .OnSuccess(response => new FileDownloadChunkParser(response).GetValue()).ConfigureAwait(false);
                    if (chunkResult.IsFailure)
                    {
                        return Result.Fail<DownloadItem>(chunkResult.Error);
                    }

                    downloadItem.AddChunk(chunkResult.Value);
                }

                return Result.Ok(downloadItem);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Writes the download command and returns the parsed download acknowledgement. It can read
        /// that acknowledgement directly, or as the only entry among the extra responses announced
        /// by a `FileManagementRequestResponse`.
        /// </summary>
        private async Task<Result<DownloadItem>> GetDownloadItem(
            Commands.AdvancedCommands.AdvancedCommand downloadCommand, 
            CancellationToken cancellationToken,
            bool shouldReceiveAdditionalResponses)
        {
            if (!shouldReceiveAdditionalResponses)
            {
                return await Link.WriteAsync(downloadCommand, cancellationToken)
                .OnSuccess(() => AdvancedReadInternal(downloadCommand, AdvancedCommand.ResponseId.FileManagementDownloadAckResponse, cancellationToken))
                .OnSuccess(response => new FileDownloadAckParser(response).GetValue())
                .ConfigureAwait(false);
            }

            var additionalResponsesResult = await GetAdditionalResponses(downloadCommand, AdvancedCommand.ResponseId.FileManagementRequestResponse, cancellationToken).ConfigureAwait(false);

            if (additionalResponsesResult.IsFailure)
            {
                return Result.Fail<DownloadItem>(additionalResponsesResult.Error);
            }

            var additionalResponses = additionalResponsesResult.Value;

            // Exactly one extra response is required; zero or more than one counts as a failure.
            if (additionalResponses == null || additionalResponses.Count != 1)
            {
                return Result.Fail<DownloadItem>("Additional responses to download command are either null or there are more of those than exepcted");
            }

            return new FileDownloadAckParser(additionalResponses[0]).GetValue();
        }

        /// <summary>
        /// Tells the device how the download went: payload byte 0 on success, 3 on failure. It only
        /// writes the command and does not read any reply.
        /// </summary>
        public async Task<Result> SendDownloadCompletedAck(bool isSuccess, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await _commandFactory.CreateCommand(
                        AdvancedCommand.CommandId.RecordsReady,
                        new[] { isSuccess ? (byte)0 : (byte)3 })
                    .ToTaskResult("Invalid command")
                    .OnSuccess(command =>Link.WriteAsync(command, cancellationToken)).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends a `RemoveFile` request for `path` and checks the device's acknowledgement.
        /// </summary>
        public async Task<Result> DeleteFilesFromDevice(string path, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var deleteRequest = new Models.FileManagement.FileManagement(FileManagement.FileManagementCommand.RemoveFile, 
                    new FileManagementParameter(
                        FileManagement.FileManagementRequestParameter.RequestingPath, 
                        FileManagementParameterValue<string>.Create(path)));

                var deleteCommand = _commandFactory
                    .CreateCommand(
                        AdvancedCommand.CommandId.FirmwareFileManagement,
                        deleteRequest.ToBytes())
                    .ToResult("InvalidCommand");

                if (deleteCommand.IsFailure)
                {
                    return deleteCommand;
                }

                Log.Info("Parsing ACK to delete request");

                // The reply is read with the download ACK response id but parsed by
                // `FileDeleteAckParser`.
                var deleteResult = await Link.WriteAsync(deleteCommand.Value, cancellationToken)
                    .OnSuccess(() =>
                        AdvancedReadInternal(deleteCommand.Value, AdvancedCommand.ResponseId.FileManagementDownloadAckResponse, cancellationToken))
                    .OnSuccess(response => new FileDeleteAckParser(response).GetValue()).ConfigureAwait(false);

                if (deleteResult.IsFailure)
                {
                    return deleteResult;
                }

                return Result.Ok();
            }
            finally
            {
                _semaphore.Release();
            }

        }

        /// <summary>
        /// Asks for one chunk again by its index and returns it parsed. This is how a caller
        /// recovers a chunk missing from a download.
        /// </summary>
        public async Task<Result<DownloadChunk>> CaptureDump(int missingChunk, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                Log.Debug($"Repeating chunk: {missingChunk}");

                // The request is 5 bytes: a leading byte of 2, then the 4-byte chunk index written
                // by `EndianBitConverter` at offsets 1 to 4.
                var request = new byte[5];
                request[0] = 2;
                var missingChunkBytes = EndianBitConverter.GetBytes(missingChunk);
                Buffer.BlockCopy(missingChunkBytes, 0, request, 1, 4);

                // Uses `SerialPortReadRecordsTimeout` for this command, not the factory's usual
                // timeout.
                return await _commandFactory
                    .CreateCommand(AdvancedCommand.CommandId.RecordsReady, request, SerialPortReadRecordsTimeout)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(command =>
                        Link.WriteAsync(command, cancellationToken).OnSuccess(() =>
                            AdvancedReadInternal(command, AdvancedCommand.ResponseId.FileManagementDownloadChunkResponse, cancellationToken))
                            .OnSuccess(response => new FileDownloadChunkParser(response).GetValue())
                        ).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Writes `command` and reads a first reply of type `expectedResponseId`, which says how
        /// many more responses follow. It then reads that many further responses of any type. A
        /// count of zero gives an empty list, and the first failed read ends the method.
        /// </summary>
        private async Task<Result<List<AdvancedResponse>>> GetAdditionalResponses(
            Commands.AdvancedCommands.AdvancedCommand command,
            AdvancedCommand.ResponseId expectedResponseId,
            CancellationToken cancellationToken)
        {
            var response = await Link.WriteAsync(command, cancellationToken).OnSuccess(() => AdvancedReadInternal(command, expectedResponseId, cancellationToken))
                .OnSuccess(x => x.ToAdditionalResponsesCount(expectedResponseId)).ConfigureAwait(false);

            if (response.IsFailure)
            {
                return Result.Fail<List<AdvancedResponse>>(response.Error);
            }

            var count = response.Value;
            var responses = new List<AdvancedResponse>(count);
            Log.Debug($"Expected packets: {count}");
            for (var i = 0; i < count; i++)
            {
                // These reads use the overload without an expected response id, so their types are
                // not checked here.
                var result = await AdvancedReadInternal(command, cancellationToken).ConfigureAwait(false);

                if (result.IsFailure)
                {
                    return Result.Fail<List<AdvancedResponse>>(result.Error);
                }

                responses.Add(result.Value);
            }
            
            return Result.Ok(responses);
        }

        /// <summary>
        /// Only forwards to the command factory, so commands built after this call use the new
        /// protocol version. The semaphore is not taken.
        /// </summary>
        public void UpdateProtocolVersion(Version protocolVersion)
        {
            _commandFactory.UpdateProtocolVersion(protocolVersion);
        }

        public void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures)
        {
            _commandFactory.UpdateStatusProtocolFeatures(statusProtocolFeatures);
        }

        /// <summary>
        /// Turns a response into a `Result` and parses Bluetooth control values from it, returned
        /// as a `Maybe`.
        /// </summary>
        private static Maybe<BluetoothControlInfo> GetBluetoothControlInfo(Response response)
        {
            return response.ToResult().OnSuccess(responseDefault => BluetoothControlResponse.GetResponseValues(responseDefault));
        }

        private static Maybe<KeywordInfo> GetKeywordInfo(Response response)
        {
            return response.ToResult().OnSuccess(responseDefault => KeywordResponse.GetResponseValues(responseDefault));
        }

        /// <summary>
        /// Parses the first value of a store-configuration response as an invariant-culture
        /// integer. Failed conversion, an empty list, a null value and non-numeric text all fail.
        /// For example, text "12" gives 12 and "abc" fails with "No response".
        /// </summary>
        private static Result<int> GetStoreConfigurationValue(Response response)
        {
            var listResponseValues = StoreConfigurationResponse.GetResponseValues(response);
            if (listResponseValues.HasNoValue)
            {
                return Result.Fail<int>("Conversion failed");
            }

            var responseValues = listResponseValues.Value;
            if (responseValues == null || responseValues.Count == 0)
            {
                return Result.Fail<int>("No response");
            }

            var strResponse = responseValues[0].Value?.ToString();
            if (strResponse == null || !int.TryParse(strResponse, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var value))
            {
                return Result.Fail<int>("No response");
            }

            return Result.Ok(value);
        }

        /// <summary>
        /// Writes the default reboot command while holding the semaphore, and does not wait for any
        /// reply.
        /// </summary>
        public async Task<Result> Reboot(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await Link.WriteAsync(RebootCommand.Default, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
