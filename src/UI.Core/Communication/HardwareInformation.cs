using System.Collections.Generic;

namespace UI.Core.Communication
{
    /// <summary>
    /// Hardware options the device reports in its info (key 14).
    /// </summary>
    public sealed class HardwareInformation
    {
        public List<string> HardwareOptionValues { get; } = new List<string>();

        public void Set(string[] values)
        {
            HardwareOptionValues.Clear();
            HardwareOptionValues.AddRange(values);
        }
    }
}
