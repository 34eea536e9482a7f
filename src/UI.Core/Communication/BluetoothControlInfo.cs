/*
 * Holds the decoded reply to a Bluetooth control command. The abstract base keeps the command
 * group (meta id) and option that every reply carries, and each sealed subclass adds one result: a
 * success flag, a scanning flag, a pairing result code, or a name-to-name string dictionary. All
 * values are fixed at construction except that dictionary, which starts empty and is filled
 * afterwards by whoever builds the reply.
 */
using System.Collections.Generic;

namespace UI.Core.Communication
{
    /// <summary>
    /// Answer to a Bluetooth control command: which command group (meta id) and option it answers.
    /// </summary>
    public abstract class BluetoothControlInfo
    {
        protected BluetoothControlInfo(int metaId, int option)
        {
            MetaId = metaId;
            Option = option;
        }

        public int MetaId { get; }

        public int Option { get; }
    }

    public sealed class BluetoothControlInfoDefault : BluetoothControlInfo
    {
        public BluetoothControlInfoDefault(int metaId, int option, bool success) : base(metaId, option)
        {
            Success = success;
        }

        public bool Success { get; }
    }

    public sealed class BluetoothControlInfoScanState : BluetoothControlInfo
    {
        public BluetoothControlInfoScanState(int metaId, int option, bool scanning) : base(metaId, option)
        {
            Scanning = scanning;
        }

        public bool Scanning { get; }
    }

    public sealed class BluetoothControlInfoPairingState : BluetoothControlInfo
    {
        public BluetoothControlInfoPairingState(int metaId, int option, int resultCode) : base(metaId, option)
        {
            ResultCode = resultCode;
        }

        public int ResultCode { get; }
    }

    public sealed class BluetoothControlInfoDevList : BluetoothControlInfo
    {
        public BluetoothControlInfoDevList(int metaId, int option) : base(metaId, option)
        {
        }

        /// <summary>
        /// The dictionary is created empty and the property has no setter, so callers add entries
        /// to this one instance and never replace it.
        /// </summary>
        public Dictionary<string, string> List { get; } = new Dictionary<string, string>();
    }
}
