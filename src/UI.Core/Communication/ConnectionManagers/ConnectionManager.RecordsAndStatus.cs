/*
 * Runs the keyword, unlock, reset-to-default, record download and status exchanges of the
 * connection manager over the shared Link. Each method that talks to Link directly first waits on
 * _semaphore and releases it in a finally block, so only one request/response exchange is in
 * flight at a time. The text commands write one command and then read one reply under Timeout.
 * Their steps are chained with Result OnSuccess, so the first failure skips the rest. Record
 * download and the status queries use the advanced protocol through _commandFactory and
 * AdvancedReadInternal, read several responses per request and report progress through the event
 * messenger.
 */
using SerialPortWrapper;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;
using UI.Core.Helpers;
using UI.Core.Helpers.Writers;
using UI.Core.Conventions;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.EventMessenger;
using UI.Core.Communication.Interfaces;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
	public sealed partial class ConnectionManager: IConnectionManager
	{
		/// <summary>
		/// Writes the remove-keyword command, waits up to Timeout for one reply read with the Enter
		/// key code byte, and parses it with GetKeywordInfo; a failed write skips the read.
		/// </summary>
		public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				return await Link.WriteAsync(RemoveKeywordCommand.Default, cancellationToken)
					.OnSuccess(() => ResultTimeoutExtension
						.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout", cancellationToken)
						.ToResult("Failed to get keyword status"))
					.OnSuccess(response => GetKeywordInfo(response))
					.ToResult("Failed to get response")
					.ConfigureAwait(false);
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Same write, timed read and GetKeywordInfo chain as RemoveKeyword, but the command
		/// carries both the old and the new keyword.
		/// </summary>
		public async Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				var changeKeywordCommand = new ChangeKeywordCommand(oldKeyword, newKeyword);
				return await Link.WriteAsync(changeKeywordCommand, cancellationToken)
					.OnSuccess(() => ResultTimeoutExtension
						.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout", cancellationToken)
						.ToResult("Failed to change keyword"))
					.OnSuccess(response => GetKeywordInfo(response))
					.ToResult("Failed to get response")
					.ConfigureAwait(false);
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Opens Link to target itself and disables the device log before asking for the code, then
		/// re-enables the log and closes the link, so the caller gets a closed link back.
		/// </summary>
		public async Task<Result<string>> GetUnlockCode(string target, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				var logDisableResult = await Link.OpenAsync(target, cancellationToken)
					.OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
					.OnSuccess(() => ResultTimeoutExtension
						.ExecuteWithTimeout(token => Link.ReadAsync(token, null), Timeout, "Log disable timeout", cancellationToken)
						.ToResult("Not connected"))
					.ConfigureAwait(false);

				// Opening, the log-disable write or its timed read failed; the link this method
				// opened is closed before returning.
				if (logDisableResult.IsFailure)
				{
					Link.Close();
					return Result.Fail<string>("Failed to disable log");
				}
				var command = GetKeywordUnlockCommand.Default;
				var result = await Link.WriteAsync(command, cancellationToken)
					.OnSuccess(() => ResultTimeoutExtension
						.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout", cancellationToken)
						.ToResult("Failed to get unlock code"))
					.ConfigureAwait(false);
				// The log is re-enabled whether or not the code request worked, and OnBoth closes
				// the link on either outcome of that write; the code reply is inspected only
				// afterwards.
				await Link.WriteAsync(EnableLogCommand.Default, cancellationToken)
					.OnBoth(_ => Link.Close())
					.ConfigureAwait(false);
				if (result.IsFailure)
				{
					return Result.Fail<string>(result.Error);
				}
				// A reply without the tag prefix is rejected rather than returned as a code.
				if (!result.Value.Text.StartsWith("<UNLCKCODE>"))
				{
					return Result.Fail<string>("Invalid response");
				}

				// Example: the reply "<UNLCKCODE>:ABC123\r" becomes "ABC123" once the tag with its
				// colon and the trailing carriage return are removed.
				return Result.Ok(result.Value.Text.Replace("<UNLCKCODE>:", string.Empty).TrimEnd('\r'));
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Sends UnlockCommand built from code and parses the timed reply with GetKeywordInfo, like
		/// the keyword commands above.
		/// </summary>
		public async Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				var unlockCommand = new UnlockCommand(code);
				return await Link.WriteAsync(unlockCommand, cancellationToken)
					.OnSuccess(() => ResultTimeoutExtension
						.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout", cancellationToken)
						.ToResult("Failed enter keyword"))
					.OnSuccess(response => GetKeywordInfo(response))
					.ToResult("Failed to get response")
					.ConfigureAwait(false);
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Works in two phases: the reset reply must equal "&lt;DEFAULT_CFG_END&gt;\r" exactly
		/// (ordinal comparison), and only then is StoreConfigurationCommand sent. The value parsed
		/// from the store reply must be 1; any other value returns "Save command failed".
		/// </summary>
		public async Task<Result> ResetToDefault(CancellationToken token)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				var resetToDefaultCommand = ResetToDefaultCommand.Default;
				var storeConfigurationCommand = new StoreConfigurationCommand();

				return await Link.WriteAsync(resetToDefaultCommand, token)
					.OnSuccess(() => ResultTimeoutExtension
						.ExecuteWithTimeout(readToken => Link.ReadAsync(readToken, new byte[] { (byte)KeyCode.Enter }), Timeout, "Timeout", token)
						.ToResult("Failed reset to default"))
					.Ensure(response => string.Equals(response.Text, "<DEFAULT_CFG_END>\r", StringComparison.Ordinal), "Reset failed")
					.OnSuccess(response => Link.WriteAsync(storeConfigurationCommand, token))
					.OnSuccess(() => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }).ToResult("Failed get responce"))
					.OnSuccess(response => GetStoreConfigurationValue(response))
					.Ensure(value => value == 1, "Save command failed")
					.ConfigureAwait(false);
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Downloads device records batch by batch into fileInfo, prefixed with a length-tagged
		/// IMEI. When CanDeleteRecords is set, each batch is deleted on the device after it has
		/// been written.
		/// </summary>
		public async Task<Result> ReadRecords(string imei, FileInfo fileInfo, CancellationToken token, bool CanDeleteRecords)
		{
			// The factory gets a per-link timeout; for link types other than serial port and
			// Bluetooth the value stays 0.
			var timeoutOverride = 0;
			if (this.Link.LinkType == LinkType.SerialPort)
			{
				timeoutOverride = SerialPortReadRecordsTimeout;
			}
			if (this.Link.LinkType == LinkType.BlueTooth)
			{
				timeoutOverride = BlueToothReadRecordsTimeout;
			}

			Log.Debug("[Reading records] Start");
			RecordsFileWriter? writer = null;
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				// A Start event goes out before any exchange; the finally block always sends the
				// matching End.
				EventMessenger.Messenger.Instance.Send(new Jalterex.Firmware.TransmissionEventArgs(Jalterex.Firmware.TransmissionState.Start, 0));
				long totalRecordCount = 0;
				// GetInfo is written, one reply of any id is read, then the Info response is read;
				// the first 8 bytes of its payload give the total record count.
				var result = await _commandFactory.CreateCommand(AdvancedCommand.CommandId.GetInfo, timeoutOverride).ToTaskResult("Invalid command")
					.OnSuccess(command =>Link.WriteAsync(command, token)
						.OnSuccess(() => AdvancedReadInternal(command, token))
						.OnSuccess(res => AdvancedReadInternal(command, AdvancedCommand.ResponseId.Info, token))
						.OnSuccess(res => totalRecordCount = EndianBitConverter.ToInt64(res.Payload!, 0)))
					.ConfigureAwait(false);
				if (result.IsFailure)
				{
					Log.Error($"Failed to read records. Error: {result.Error}");
					return Result.Fail(result.Error);
				}

				Log.Debug($"--> Total records available {totalRecordCount}");
				// Nothing is downloaded and no file is saved, because writer is still null here.
				if (totalRecordCount == 0)
				{
					return Result.Fail("There are no records");
				}
				EventMessenger.Messenger.Instance.Send(new Jalterex.Firmware.TransmissionEventArgs(Jalterex.Firmware.TransmissionState.HeaderReceived, (int)totalRecordCount));
				// Example: a 15-character IMEI gives 15 ASCII bytes, so devId is 17 bytes: a
				// 2-byte length of 15 followed by the IMEI bytes.
				var imeiBytes = Encoding.ASCII.GetBytes(imei);
				var devId = new byte[imeiBytes.Length + 2];
				Array.Copy(EndianBitConverter.GetBytes((short)imeiBytes.Length), 0, devId, 0, 2);
				Array.Copy(imeiBytes, 0, devId, 2, imeiBytes.Length);
				writer = new RecordsFileWriter(fileInfo);
				writer.Write(devId);
				// Each pass requests one batch with a fresh GetRecords command.
				while (true)
				{
					var getRecordsCommand = _commandFactory.CreateCommand(AdvancedCommand.CommandId.GetRecords, timeoutOverride);

					result = await Link.WriteAsync(getRecordsCommand.Value, token)
						.OnSuccess(() => AdvancedReadInternal(getRecordsCommand.Value, new[] {
								getRecordsCommand.Value.ExpectedResponseId,
								AdvancedCommand.ResponseId.RecordsCount
							}, token))
						.ConfigureAwait(false);

					// The device may send RecordsCount packets ahead of the batch. Each one is
					// reported as progress and the next response is read, until a response no
					// longer parses as a records count.
					while (true)
					{
						if (result.IsFailure)
						{
							Log.Error($"Failed to read records. Error: {result.Error}");
							return Result.Fail(result.Error);
						}
						if (!RecordsCountResponse.TryParse(result.Value, out var recordsCount, out var _))
						{
							break;
						}
						EventMessenger.Messenger.Instance.Send(new Jalterex.Firmware.TransmissionEventArgs(Jalterex.Firmware.TransmissionState.RecordsCountPacketReceived, recordsCount));
						result = await AdvancedReadInternal(getRecordsCommand.Value, new[] {
								getRecordsCommand.Value.ExpectedResponseId,
								AdvancedCommand.ResponseId.RecordsCount
							}, token)
							.ConfigureAwait(false);
					}
					// The response after the counts must be an Ack with a nonzero value; anything
					// else, or zero, ends the download as a success.
					if (!AckResponse.TryParse(result.Value, out var value) || value == 0)
					{
						return Result.Ok();
					}

					// The batch itself comes as a Records response; an empty payload also ends the
					// download as a success.
					result = await AdvancedReadInternal(getRecordsCommand.Value, AdvancedCommand.ResponseId.Records, token).ConfigureAwait(false);
					if (result.IsFailure)
					{
						Log.Error($"Failed to read records. Error: {result.Error}");
						return Result.Fail(result.Error);
					}
					if (result.Value.PayloadLength == 0)
					{
						return Result.Ok();
					}
					// The count returned by the writer is forwarded as progress for this batch.
					var count = writer.Write(result.Value.Payload!);
					EventMessenger.Messenger.Instance.Send(new Jalterex.Firmware.TransmissionEventArgs(Jalterex.Firmware.TransmissionState.RecordsPacketReceived, count));

					// Deletion is requested only after the batch has been written to the writer;
					// if it fails, the outer loop is left.
					if(CanDeleteRecords)
					{
						result = await _commandFactory.CreateCommand(AdvancedCommand.CommandId.DeleteRecords, timeoutOverride).ToTaskResult("Invalid command")
						.OnSuccess(command => Link.WriteAsync(command, token)
							.OnSuccess(() => AdvancedReadInternal(command, token)))
						.ConfigureAwait(false);

						if (result.IsFailure)
						{
							break;
						}
					}
				}
				// Reached only through the break after a failed delete, so the error is the one
				// from the delete exchange.
				Log.Error($"Failed to read records. Error: {result.Error}");
				return Result.Fail(result.Error);
			}
			finally
			{
				// Order on every exit: End event, semaphore release, then Save, which writes the
				// file whenever a writer was created, including on the failure returns.
				EventMessenger.Messenger.Instance.Send(new Jalterex.Firmware.TransmissionEventArgs(Jalterex.Firmware.TransmissionState.End, 0));
				_semaphore.Release();
				writer?.Save();
				Log.Debug("[Reading records] End");
			}
		}

		/// <summary>
		/// These wrappers only choose the command id; GetDeviceStatus does the exchange.
		/// </summary>
		public Task<Result<List<ResponseValue>>> GetInternalDeviceStatus(CancellationToken cancellationToken)
		{
			return GetDeviceStatus(AdvancedCommand.CommandId.GetStatusData, cancellationToken);
		}

		public Task<Result<List<ResponseValue>>> GetExtendedDeviceStatus(ExtendedStatusDataGroups extendedStatusDataGroup, CancellationToken cancellationToken)
		{
			return GetExtendedDeviceStatusGroup(AdvancedCommand.CommandId.GetExtendedStatusData, extendedStatusDataGroup, cancellationToken);
		}

		public Task<Result<List<ResponseValue>>> GetIoDeviceStatus(CancellationToken cancellationToken)
		{
			return GetDeviceStatus(AdvancedCommand.CommandId.RequestIoInfo, cancellationToken);
		}

		public Task<Result<List<ResponseValue>>> GetObdDeviceStatus(CancellationToken cancellationToken)
		{
			return GetDeviceStatus(AdvancedCommand.CommandId.RequestObdInfo, cancellationToken);
		}

		public Task<Result<List<ResponseValue>>> GetLvcanDeviceStatus(CancellationToken cancellationToken)
		{
			return GetDeviceStatus(AdvancedCommand.CommandId.RequestLvcanInfo, cancellationToken);
		}

		/// <summary>
		/// The Ack reply to the command holds the number of status packets that follow; each packet
		/// is read and its values are appended in arrival order.
		/// </summary>
		private async Task<Result<List<ResponseValue>>> GetDeviceStatus(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				var command = _commandFactory.CreateCommand(commandId).ToResult("Invalid command");

				if (command.IsFailure)
				{
					return Result.Fail<List<ResponseValue>>(command.Error);
				}

				var additionalResponsesCount = await Link.WriteAsync(command.Value, cancellationToken)
					.OnSuccess(() => AdvancedReadInternal(command.Value, AdvancedCommand.ResponseId.Ack, cancellationToken))
					.OnSuccess(response => response.ToAdditionalResponsesCount(AdvancedCommand.ResponseId.Ack))
					.ConfigureAwait(false);

				if (additionalResponsesCount.IsFailure)
				{
					return Result.Fail<List<ResponseValue>>(additionalResponsesCount.Error);
				}

				Log.Debug($"Expected packets: {additionalResponsesCount.Value}");

				var responseValues = new List<ResponseValue>();
				var responseFailed = false;

				// Example: an Ack announcing 3 packets leads to three more reads; a count of 0
				// returns an empty list.
				for (var i = 0; i < additionalResponsesCount.Value; i++)
				{
					await AdvancedReadInternal(command.Value, cancellationToken)
						.OnFailure(() => responseFailed = true)
						.OnSuccess(response => Result.Ok(StatusDataResponse.GetValues(response, false)))
						.OnSuccess(values => responseValues.AddRange(values))
						.ConfigureAwait(false);
					// Any failed packet read aborts with "Crc failed." whatever the underlying
					// error was, and the values gathered so far are dropped.
					if (responseFailed)
					{
						return Result.Fail<List<ResponseValue>>("Crc failed.");
					}
				}
				return Result.Ok(responseValues);
			}
			finally
			{
				_semaphore.Release();
			}
		}
	}
}
