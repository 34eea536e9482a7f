/*
 * Turns a program number reply into a state and, for the Complete state, a list of 16-bit program
 * numbers. An empty payload, a single byte of 1 or 2, and a payload made only of 0xFFFF values
 * each map to their own state. Any other payload gives Complete, with the 0xFFFF entries dropped.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Configuration.Generator.Extensions;
using Configurator.Shared.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Numbers is set only for the Complete state; every other state built in this file leaves it
    /// null.
    /// </summary>
    public class ProgramNumberResponse
    {
        public readonly ProgramNumberState State;
        public readonly List<ushort> Numbers;

        public ProgramNumberResponse(ProgramNumberState state, List<ushort> numbers = null)
        {
            State = state;
            Numbers = numbers;
        }
    }

    public static class ProgramNumberResponseParser
    {
        public static Result<ProgramNumberResponse> GetValue(AdvancedResponse response)
        {
            if (!response.IsValid)
                return Result.Fail<ProgramNumberResponse>("Invalid response");

            if (response.PayloadLength == 0)
                return Result.Ok(new ProgramNumberResponse(ProgramNumberState.CanBusNotConnected));
            
            // A single byte other than 1 or 2 is not treated as a state code and goes on to the
            // number parsing below.
            if (response.PayloadLength == 1)
            {
                if (response.Payload[0] == 1)
                    return Result.Ok(new ProgramNumberResponse(ProgramNumberState.AutoScanStarted));
                if (response.Payload[0] == 2)
                    return Result.Ok(new ProgramNumberResponse(ProgramNumberState.AutoScanInProgress));
            }
            try
            {
                var responsePayloadBytesList = response.Payload.Split(2);
                List<UInt16> programNumbers = responsePayloadBytesList.Select(
                    separateId => SerialPortWrapper.EndianBitConverter.ToUInt16(separateId, 0)
                ).ToList();

                // If every value is 0xFFFF the state is Timeout. Otherwise those values are
                // removed, so values 5 and 0xFFFF give Complete with the list [5].
                bool fail = programNumbers.All(x => x.Equals(0xFFFF));
                if (fail)
                {
                    return Result.Ok(new ProgramNumberResponse(ProgramNumberState.Timeout));
                }
                else
                {
                    programNumbers.RemoveAll(x => x == 0xFFFF);
                    
                    return Result.Ok(new ProgramNumberResponse(ProgramNumberState.Complete, programNumbers));
                }
                
            }
            catch (Exception e)
            {
                // Exceptions from splitting or converting become a failed Result that carries the
                // exception message.
                return Result.Fail<ProgramNumberResponse>(e.Message);
            }
        }
    }
}
