/*
 * Holds the control's vendor, network address and port, whether machine numbers contain letters,
 * and its installation date kept as text.
 */
namespace Step.Model.ConfigModels
{
    public class NcConfigModel
    {
        public string NcVendor { get; set; }
        public string NcIpAddress { get; set; }
        public int NcPort { get; set; }
        public bool MachineNumberHasLetters { get; set; }
        // Written in one of Constants.DATE_FORMATS.
        public string InstallationDate { get; set; }
    }
}
