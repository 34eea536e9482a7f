/*
 * Runs device-side operations over Link: timed log capture, accelerometer capture and upload,
 * digital output switching, dump and certificate listing, upload notifications, file info queries
 * and LV CAN program number polling. Most methods first await _semaphore and release it in a
 * finally block, so these operations do not interleave their writes and reads on the link. A
 * typical path builds a command with _commandFactory, writes it with Link.WriteAsync, reads the
 * reply through AdvancedReadInternal or GetAdditionalResponses, and turns the raw response into a
 * typed Result with a dedicated parser. Failures travel back as failed Results rather than
 * exceptions, and a failure at any step skips the remaining steps.
 */
using NLog;
using SerialPortWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using static UI.Core.Helpers.Enums.AdvancedCommand;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Turns device logging on, collects every log line that arrives until the capture window
        /// closes, then turns logging off and returns the collected text. Individual reads that
        /// fail or time out are ignored, so a quiet device still yields a successful but empty
        /// StringBuilder.
        /// </summary>
        public async Task<Result<StringBuilder>> CaptureLog(TimeSpan logCaptureTimeout, CancellationToken cancellationToken)
        {
            // WaitAsync is given no token, so waiting for the lock cannot be cancelled; it is
            // taken before the try so Release runs only after a successful acquire.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            var sb = new StringBuilder();
            try
            {
                await Link.WriteAsync(EnableLogCommand.Default, cancellationToken).ConfigureAwait(false);

                // The linked source ends the loop either when the caller cancels or when
                // logCaptureTimeout elapses, whichever comes first.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // For example, a 30 second logCaptureTimeout keeps the loop reading for at
                    // most 30 seconds, and less if the caller cancels earlier.
                    cts.CancelAfter(logCaptureTimeout);

                    while (!cts.IsCancellationRequested)
                    {
                        // Each read is passed the Enter key code byte and is bounded by the
                        // per-read Timeout, so one silent read cannot hold the loop past its
                        // window; a failure becomes a failed Result that is simply skipped.
                        var logItem = await ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, nameof(Timeout), cts.Token).ToResult("Got nothing").ConfigureAwait(false);
                        if (logItem.IsSuccess)
                        {
                            sb.Append(logItem.Value.Text);
                        }
                    }
                }

                // No token is passed here because the linked token is already cancelled when the
                // loop exits, and the caller's token may be too; the disable command is still
                // written in both cases.
                await Link.WriteAsync(DisableLogCommand.Default).ConfigureAwait(false);
                return Result.Ok(sb);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Starts accelerometer capture by sending the capture time as a one-byte argument, reading
        /// the device reply and letting StartAccResponseParser decide success from it.
        /// </summary>
        public async Task<Result> StartCaptureAcc(int accCaptureTime, CancellationToken cancellationToken)
        {

            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The byte cast keeps only the low eight bits, so values above 255 wrap: 300 is
                // sent as 44. Each OnSuccess step runs only when the previous one succeeded, so a
                // factory failure never reaches the link.
                var result = await _commandFactory.CreateCommand(AdvancedCommand.CommandId.StartAccCapture, new[] { (byte)accCaptureTime })
                    .ToTaskResult("Invalid command")
                    .OnSuccess(command => Link.WriteAsync(command, cancellationToken).OnSuccess(() => AdvancedReadInternal(command, cancellationToken)))
                    .ConfigureAwait(false);

                if (result.IsFailure)
                {
                    return result;
                }

                // The raw reply is a success only at transport level; the parser still decides
                // whether the device accepted the start.
                return new StartAccResponseParser(result.Value).GetValue();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Goes through ExecuteAdvancedCommand and does not take _semaphore in this method.
        /// </summary>
        public Task<Result> StopCaptureAcc(CancellationToken cancellationToken)
        {
            return ExecuteAdvancedCommand(AdvancedCommand.CommandId.StopAccCapture, cancellationToken);
        }

        /// <summary>
        /// Requests the captured accelerometer data and converts the complete set of responses into
        /// AccResult items.
        /// </summary>
        public async Task<Result<List<AccResult>>> UploadAccData(string imei, string logDir, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var command = _commandFactory.CreateCommand(AdvancedCommand.CommandId.UploadAcc)
                    .ToResult("Invalid command");

                // GetAdditionalResponses is given ResponseId.Ack and its whole response list is
                // passed to AccResultParser, so the parser sees every response gathered for this
                // command.
                var responses = await GetAdditionalResponses(command.Value, ResponseId.Ack, cancellationToken).ConfigureAwait(false);

                if (responses.IsFailure)
                {
                    return Result.Fail<List<AccResult>>(responses.Error);
                }

                return new AccResultParser(responses.Value).GetValue();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// The payload is the output id followed by a state byte, 0x01 for on; id 2 gives the bytes
        /// 0x02, 0x01. Ids above 255 wrap because of the byte cast.
        /// </summary>
        public Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken)
        {
            return ExecuteAdvancedCommand(AdvancedCommand.CommandId.SetDoutState, new byte[] { (byte)id, 0x01 }, cancellationToken);
        }

        /// <summary>
        /// Same payload layout as ToggleOnDout with state 0x00, so id 2 gives 0x02, 0x00.
        /// </summary>
        public Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken)
        {
            return ExecuteAdvancedCommand(AdvancedCommand.CommandId.SetDoutState, new byte[] { (byte)id, 0x00 }, cancellationToken);
        }

        /// <summary>
        /// Asks the device for the structure of its dump files using a file-management download
        /// request and parses the gathered responses into a FileDumpStructure.
        /// </summary>
        public async Task<Result<FileDumpStructure>> GetDumpFilesStructure(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The request is a DownloadFile command carrying a single Download parameter whose
                // one-byte value selects the Dump target; ToBytes serialises it into the command
                // payload.
                var commandParameters = new Models.FileManagement.FileManagement(FileManagementCommand.DownloadFile,
                    new FileManagementParameter(FileManagementRequestParameter.Download, FileManagementParameterValue<byte>.Create((byte)FileManagementRequestParameterDownloadValue.Dump)));
                var command = _commandFactory.CreateCommand(AdvancedCommand.CommandId.FileManagement, commandParameters.ToBytes())
                    .ToResult("Invalid command");

                var responses = await GetAdditionalResponses(command.Value, ResponseId.Ack, cancellationToken).ConfigureAwait(false);

                if (responses.IsFailure)
                {
                    return Result.Fail<FileDumpStructure>(responses.Error);
                }

                return new CaptureDumpParser(responses.Value).GetValue();

            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Checks, one type at a time, whether the root certificate, device certificate and device
        /// private key exist on the device, and returns only the ones that do. All three queries
        /// run under a single hold of the lock, and the first failed query fails the whole call
        /// rather than returning a partial list.
        /// </summary>
        public async Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            var certTypes = new[]
            {
                FileManagementRequestParameterDownloadValue.RootCertificate,
                FileManagementRequestParameterDownloadValue.DeviceCertificate,
                FileManagementRequestParameterDownloadValue.DevicePrivateKey,
            };

            try
            {
                var existingCertificateFilesInDevice = new List<CertificateInDeviceInfo>();
                foreach (var certificateFileType in certTypes)
                {
                    // Cancellation is checked only between queries, so a query already in progress
                    // is not interrupted by this check.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return Result.Fail<List<CertificateInDeviceInfo>>("Operation was cancelled");
                    }

                    var commandParameters = await CertificatesUtils
                        .GenerateDownloadRequestParameters(certificateFileType)
                        .ConfigureAwait(false);

                    var downloadCommand = _commandFactory.CreateCommand(AdvancedCommand.CommandId.FileManagement, commandParameters.ToBytes()).ToResult("Invalid command");

                    if (downloadCommand.IsFailure)
                    {
                        return Result.Fail<List<CertificateInDeviceInfo>>(downloadCommand.Error);
                    }
                    // The reply is read as a CertificateExistence response and parsed into a
                    // string that is used as the file size.
                    var result = await Link.WriteAsync(downloadCommand.Value, cancellationToken)
                        .OnSuccess(() => AdvancedReadInternal(downloadCommand.Value, ResponseId.CertificateExistence, cancellationToken))
                        .OnSuccess(response => new CertificateExistanceInDeviceParser(response).GetValue())
                        .ConfigureAwait(false);

                    if (result.IsFailure)
                    {
                        return Result.Fail<List<CertificateInDeviceInfo>>(result.Error);
                    }

                    var fileSize = result.Value;
                    // A null or empty string means the file is absent and it is left out; any
                    // other value is kept as its size alongside the certificate type.
                    if (!string.IsNullOrEmpty(result.Value))
                    {
                        existingCertificateFilesInDevice.Add(new CertificateInDeviceInfo(fileSize, certificateFileType));
                    }
                }

                return Result.Ok(existingCertificateFilesInDevice);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Tells the device that a certificate file is about to be uploaded and returns what the
        /// caller needs to send it: the expected number of data packets, the payload chunk size and
        /// the device's parsed acknowledgement.
        /// </summary>
        public async Task<Result<FileUploadInfo>> NotifyDeviceWithUploading(string filePath, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The helper reads the local file to build the request and its packet figures; a
                // failure here, such as an unreadable path, stops before anything is written to
                // the device.
                var commandParametersInfo = await CertificatesUtils
                .GenerateUploadNotificationParameters(filePath, cancellationToken).ConfigureAwait(false);

                if (commandParametersInfo.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(commandParametersInfo.Error);
                }

                var commandParametersInfoValue = commandParametersInfo.Value;

                var uploadNotificationCommand = _commandFactory.CreateCommand(AdvancedCommand.CommandId.FileManagement,
                    commandParametersInfoValue.CommandParameters.ToBytes()).ToResult("Invalid command");

                if (uploadNotificationCommand.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(uploadNotificationCommand.Error);
                }

                Log.Info($"Parsing device ACK to certificate file uploading");

                var parseState = await Link.WriteAsync(uploadNotificationCommand.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(uploadNotificationCommand.Value, ResponseId.CertificateExistence, cancellationToken))
                    .OnSuccess(response => new UploadParser(response).GetValue())
                    .ConfigureAwait(false);

                if (parseState.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(parseState.Error);
                }

                Log.Info($"ACK was successfully parsed");

                // The packet count and chunk size come from the locally built parameters, not from
                // the device reply; only the last argument comes from the device.
                var fileUploadInfo = new FileUploadInfo(commandParametersInfoValue!.ExpectedDataPackets, commandParametersInfoValue.PayloadChunkSize, parseState.Value);
                return Result.Ok(fileUploadInfo);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Works like NotifyDeviceWithUploading but builds the request with UploadFileUtils, which
        /// also receives the target path on the device.
        /// </summary>
        public async Task<Result<FileUploadInfo>> NotifyDeviceWithUploadingFile(string filePath, string filePathInDevice, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var commandParametersInfo = await UploadFileUtils
                    .GenerateUploadNotificationParameters(filePath, filePathInDevice, cancellationToken)
                    .ConfigureAwait(false);

                if (commandParametersInfo.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(commandParametersInfo.Error);
                }

                var commandParametersInfoValue = commandParametersInfo.Value;

                var uploadNotificationCommand = _commandFactory.CreateCommand(AdvancedCommand.CommandId.FileManagement,
                    commandParametersInfoValue.CommandParameters.ToBytes()).ToResult("Invalid command");

                if (uploadNotificationCommand.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(uploadNotificationCommand.Error);
                }

                Log.Info($"Parsing device ACK to file uploading");

                // The acknowledgement is read with the same CertificateExistence response id and
                // UploadParser as the certificate upload path.
                var parseState = await Link.WriteAsync(uploadNotificationCommand.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(uploadNotificationCommand.Value, ResponseId.CertificateExistence, cancellationToken))
                    .OnSuccess(response => new UploadParser(response).GetValue())
                    .ConfigureAwait(false);

                if (parseState.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(parseState.Error);
                }

                Log.Info($"ACK was successfully parsed");

                var fileUploadInfo = new FileUploadInfo(commandParametersInfoValue!.ExpectedDataPackets, commandParametersInfoValue.PayloadChunkSize, parseState.Value);
                return Result.Ok(fileUploadInfo);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Asks the device about one file by its path and returns the details parsed by
        /// FileInfoParser.
        /// </summary>
        public async Task<Result<DeviceFileInfo>> RequestFileInfo(string filePath, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The request is a FileInfo command whose single RequestingPath parameter carries
                // the path as a string value.
                var commandParameters = new Models.FileManagement.FileManagement(FileManagementCommand.FileInfo,
                    new FileManagementParameter(FileManagementRequestParameter.RequestingPath, FileManagementParameterValue<string>.Create(filePath)));

                var requestFileInfoCommand = _commandFactory.CreateCommand(AdvancedCommand.CommandId.FileManagement,
                    commandParameters.ToBytes()).ToResult("Invalid command");

                if (requestFileInfoCommand.IsFailure)
                {
                    return Result.Fail<DeviceFileInfo>(requestFileInfoCommand.Error);
                }

                Log.Info($"Parsing device ACK to file uploading");

                var parseState = await Link.WriteAsync(requestFileInfoCommand.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(requestFileInfoCommand.Value, ResponseId.CertificateExistence, cancellationToken))
                    .OnSuccess(response => new FileInfoParser(response).GetValue())
                    .ConfigureAwait(false);

                if (parseState.IsFailure)
                {
                    return Result.Fail<DeviceFileInfo>(parseState.Error);
                }

                return Result.Ok(parseState.Value);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Polls the device for its LV CAN program numbers, resending the request every two seconds
        /// until the device reports a final state or BlueToothReadRecordsTimeout expires.
        /// </summary>
        public async Task<Result<List<ushort>>> GetLvCanProgramNumbers(CancellationToken token)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var maybeCommand = _commandFactory.CreateCommand(AdvancedCommand.CommandId.RequestLvCanProgramNumbers);
                // A missing command is reported as a failure before the link is touched.
                if (maybeCommand.HasNoValue)
                {
                    return Result.Fail<List<ushort>>("Error creating RequestLvCanProgramNumbers command.");
                }

                var command = maybeCommand.Value;

                return await ResultTimeoutExtension.ExecuteWithTimeout(async timeoutToken =>
                {
                    // timeoutToken is checked only by this loop condition; the write, read and
                    // delay below are passed the caller's token.
                    while (!timeoutToken.IsCancellationRequested)
                    {                        
                        var written = await Link.WriteAsync(command, token);
                        if (written.IsFailure)
                        {
                            return Result.Fail<List<ushort>>(written.Error);
                        }

                        var readResult = await AdvancedReadInternal(command, ResponseId.ProgramNumber, token);

                        if (readResult.IsFailure)
                        {
                            return Result.Fail<List<ushort>>(readResult.Error);                            
                        }

                        // The parser reduces the response to a state plus, on completion, the list
                        // of numbers.
                        var state = ProgramNumberResponseParser.GetValue(readResult.Value);

                        // Invalid response, bus not connected, device-side timeout and completion
                        // end the polling; any other state falls through to the delay and another
                        // request.
                        switch (state.Value.State)
                        {
                            case ProgramNumberState.InvalidResponse:
                                return Result.Fail<List<ushort>>("Invalid response");
                            case ProgramNumberState.CanBusNotConnected:
                                return Result.Fail<List<ushort>>("CAN bus not connected");
                            case ProgramNumberState.Timeout:
                                return Result.Fail<List<ushort>>("Timeout");
                            case ProgramNumberState.Complete:
                                return Result.Ok(state.Value.Numbers);
                        }

                        // The two second pause sets the polling rate, so the number of requests is
                        // bounded by how many pauses fit in the overall timeout.
                        await Task.Delay(2000, token);
                    }

                    // Reached when the overall timeout fires between polls, giving the same
                    // message as the failure text passed to ExecuteWithTimeout.
                    return Result.Fail<List<ushort>>("Task timeout");

                }, BlueToothReadRecordsTimeout, "Task timeout", token);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
