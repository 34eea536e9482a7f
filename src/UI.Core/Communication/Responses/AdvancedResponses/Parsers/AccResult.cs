/*
 * Plain result types: a start time with a list of three-axis samples; nothing here checks the list
 * or the sample spacing.
 */
using System;
using System.Collections.Generic;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Accelerometer samples captured from one moment on, 40 ms apart.
    /// </summary>
    public sealed class AccResult
    {
        public AccResult(DateTime dateTime, List<AccCoordinate> accCoordinates)
        {
            DateTime = dateTime;
            AccCoordinates = accCoordinates;
        }

        public DateTime DateTime { get; }

        public List<AccCoordinate> AccCoordinates { get; }
    }

    /// <summary>
    /// One sample; each axis is a signed 16-bit reading, from -32768 to 32767.
    /// </summary>
    public sealed class AccCoordinate
    {
        public AccCoordinate(short x, short y, short z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public short X { get; }

        public short Y { get; }

        public short Z { get; }
    }
}
