/*
 * Parses a Bluetooth command result line, tagged "<BTCMDRES>", into one of several result types
 * chosen by the first two comma fields, metaid and option. The line needs at least three fields;
 * otherwise, or if metaid or option is not an integer, nothing (null) is returned.
 */
using System;
using System.Linq;
using Configurator.Shared.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    public static class BluetoothControlResponse
    {
        public static Maybe<BluetoothControlInfo> GetResponseValues(Response responseBase)
        {
            if(!responseBase.Text.StartsWith("<BTCMDRES>")) return null;

            // Every occurrence of the tag and of carriage returns is stripped, so
            // "<BTCMDRES>0,2,1\r" gives ["0","2","1"].
            var array = responseBase.Text.Replace("<BTCMDRES>","")
                                    .Replace("\r", "")
                                    .Split(new[]{","}, StringSplitOptions.None);

            if(array.Length < 3) return null;
            
            if (!int.TryParse(array[0], out int metaid)) return null;

            if (!int.TryParse(array[1], out int option)) return null;

            // Scan state: the third field "1" means active.
            if (metaid == 0 && option == 2)
                return new BluetoothControlInfoScanState(metaid,option, string.Equals(array[2],"1", StringComparison.Ordinal));

            if (metaid == 2 && option == 0)
            {
                // Pairing state needs a numeric third field; otherwise the whole reply is
                // rejected.
                if (!int.TryParse(array[2], out int resultCode)) return null;

                return new BluetoothControlInfoPairingState(metaid, option, resultCode);
            }

            if (metaid == 1)
            {
                if (option == 0 || option == 1)
                {  
                    // A device list needs more than three fields; with exactly three it falls
                    // through to the default result.
                    if(array.Length > 3)
                    {
                        if (array.Length < 23) return null;

                        var result = new BluetoothControlInfoDevList(metaid,option);

                        // Fields 3..22 hold ten MAC/name pairs, MAC at odd index and name after
                        // it; i=2 reads fields 3 and 4, i=11 reads 21 and 22, hence the minimum
                        // length of 23.
                        for (int i = 2; i < 12; i++)
                        {
                            var macAddress = array[i * 2 - 1];
                            // skip empty MACs
                            if (macAddress.All(x => x == '0')) continue;

                            // A blank name falls back to the MAC itself.
                            string name = string.IsNullOrEmpty(array[i * 2]) ? macAddress : array[i * 2];
                            
                            result.List.Add(macAddress, name);
                        }

                        return result;
                    }
                }
            }

            // Every other metaid/option combination becomes a generic result whose flag is the
            // third field equal to "1".
            return new BluetoothControlInfoDefault(metaid, option, string.Equals(array[2], "1", StringComparison.Ordinal));
        }
    }
}
