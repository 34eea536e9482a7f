/*
 * A settable bag of firmware update settings: a file path, two flags and an IMEI string.
 */
namespace UI.Core.Communication.Models
{
    public class FirmwareConfiguration
    {
        public string FilePath { get; set; }
        public bool BlueNrg { get; set; }
        public bool SupportXimMinification { get; set; }
        public string IMEI { get; set; }
    }
}
