/*
 * Builds a snapshot of a device's state from numbered key/value pairs: versions, IMEI, SIM status
 * and flags, and feature and hardware details. The constructor first filters the input to entries
 * with integer keys and printable values. It then makes two passes over that filtered set. The
 * first pass reads the entries whose values parse as integers into counters and flags. The second
 * pass reads the raw strings into versions, identifiers, SIM statuses and the feature and hardware
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Generator;
using SerialPortWrapper;

namespace UI.Core.Communication
{
    public class DeviceInfo
    {
        public string HwVersion { get; }
        public string Imei { get; }
        public Version ConfigurationVersion { get; }
        public Version FirmwareVersion { get; }

        public string FirmwareRevision { get; }

        public int ActiveSim { get; }
        public string Sim1Status { get; }
        public string Sim2Status { get; }
        public int ActiveSimRetryLeft { get; }
        public bool InfoAvailable { get; }
        public bool KeywordSupported { get; }
        public bool Authorized { get; }
        public bool ActiveSimLockEnabled { get; }
        public bool ReadRecordsEnabled { get; }

        public int SpecId { get; }

        public FwHwFeatures FwHwFeatures { get; }
        public HardwareInformation HardwareInformation { get; }
        public bool SupportXimMinification { get; }

        /// <summary>
        /// True only when both SIM status strings (keys 5 and 6) arrived non-empty; InfoResponse
        /// returns nothing when this is false.
        /// </summary>
        public bool Valid => !string.IsNullOrEmpty(Sim1Status) && !string.IsNullOrEmpty(Sim2Status);

        public string BlueFirmwareVersion { get; set; }

        public DeviceInfo(IEnumerable<ResponseValue> responseValues)
        {
            // With null input every property keeps its language default: InfoAvailable false,
            // SpecId 0, the feature and hardware objects null, and Valid false.
            if (responseValues == null)
                return;
            FwHwFeatures = new FwHwFeatures();
            HardwareInformation = new HardwareInformation();
            InfoAvailable = true;
            // Stays 1 unless key 11 carries an integer.
            SpecId = 1;
            BlueFirmwareVersion = "-";
            // Each key maps to one entry, so a duplicate key (or "1" and "01", which both parse to
            // 1) makes ToDictionary throw ArgumentException.
            var validResponseValues = GetValidValues(responseValues);
            var intValues = GetIntValues(validResponseValues);

            foreach (var intValue in intValues)
            {
                switch (intValue.Key)
                {
                    case 4:
                        ActiveSim = intValue.Value;
                        break;
                    case 7:
                        ActiveSimRetryLeft = intValue.Value;
                        break;
                    case 8:
                        // The mere presence of an integer key 8 marks keywords as supported; only
                        // the value 1 also marks the device authorized.
                        KeywordSupported = true;
                        Authorized = intValue.Value.Equals(1);
                        break;
                    case 9:
                        ActiveSimLockEnabled = intValue.Value.Equals(1);
                        break;
                    case 10:
                        ReadRecordsEnabled = intValue.Value.Equals(1);
                        break;
                    case 11:
                        SpecId = intValue.Value;
                        break;
                    case 16:
                        SupportXimMinification = intValue.Value.Equals(1);
                        break;
                    default:
                        break;
                }
            }

            foreach (var value in validResponseValues)
            {
                switch (value.Key)
                {
                    case 0:
                        // Both key 0 and key 1 need at least "major.minor"; a value like "7"
                        // throws and aborts construction.
                        FirmwareVersion = new Version(value.Value);
                        break;
                    case 1:
                        ConfigurationVersion = Version.Parse(value.Value);
                        break;
                    case 2:
                        HwVersion = value.Value;
                        break;
                    case 3:
                        Imei = value.Value;
                        break;
                    case 5:
                        Sim1Status = value.Value;
                        break;
                    case 6:
                        Sim2Status = value.Value;
                        break;
                    case 12:
                        // A value that is not a valid unsigned 64-bit number leaves the features
                        // unset.
                        if (ulong.TryParse(value.Value, out var features))
                            FwHwFeatures.Set(features);
                        break;
                    case 13:
                        FirmwareRevision = value.Value;
                        break;
                    case 14:
                        // Empty pieces are dropped, so "A::B:C" yields ["A","B","C"].
                        var param = value.Value.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                        HardwareInformation.Set(param);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps entries whose value is non-null, made only of characters the ASCII helper accepts
        /// as printable, and whose key text parses as an int; keys become ints and values become
        /// strings.
        /// </summary>
        private Dictionary<int, string> GetValidValues(IEnumerable<ResponseValue> responseValues)
        {
            return responseValues.Where(r => r.Value != null)
                                 .Where(r => r.Value.ToString().All(Helpers.AsciiHelper.IsPrintableCharacter))
                                 .Where(r => int.TryParse(r.Key.ToString(), out _))
                                 .ToDictionary(k => int.Parse(k.Key.ToString()), v => v.Value.ToString());
        }

        /// <summary>
        /// Takes the subset whose values parse as int, e.g. {4:"2", 5:"READY"} gives {4:2}.
        /// </summary>
        private Dictionary<int, int> GetIntValues(Dictionary<int, string> responseValues)
        {
            return responseValues.Where(v => int.TryParse(v.Value, out _))
                                 .ToDictionary(k => k.Key, v => int.Parse(v.Value));
        }
    }
}
