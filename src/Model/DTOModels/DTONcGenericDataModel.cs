/*
 * Carries the control's general data: identity, versions, language, unit, process count and dates.
 */
using System;

namespace Step.Model.DTOModels
{
    public class DTONcGenericDataModel
    {
        // The machine model from the settings.
        public string Model { get; set; }
        public DateTime DateTime { get; set; }
        public string Language { get; set; }
        public string SerialNumber { get; set; }
        public string NcSoftwareVersion { get; set; }
        public string NcModel { get; set; }
        public string CmsMachineIdNumber { get; set; }
        public ushort ProcessNumber { get; set; }
        public DateTime InstallationDate { get; set; }
        public string PlcVersion { get; set; }
        public string UnitOfMeasurement { get; set; }
        public string ServerVersion { get; set; }

        /// <summary>
        /// Only Model is set here, and every other member keeps its default, so DateTime and
        /// InstallationDate stay DateTime.MinValue until they are assigned.
        /// </summary>
        public DTONcGenericDataModel(string model)
        {
            Model = model;
        }
    }
}
