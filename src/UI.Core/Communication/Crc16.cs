namespace UI.Core.Communication
{
    /// <summary>
    /// CRC-16/IBM (polynomial 0xA001, reflected, initial value 0) of an advanced-protocol frame.
    /// </summary>
    public static class Crc16
    {
        public static ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }
    }
}
