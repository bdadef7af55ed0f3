/*
 * Connects an NcAdapter, fills its demo device with one process and its axis lists and identity
 * data, then reads positions and generic data back through the adapter and prints them. Exit code
 * 1 means the connection failed, 0 that the reads ran; the using block disposes the adapter after
 * the explicit Disconnect.
 */
using CMS_CORE_Library.Models;
using CMS_CORE_Library.Models.DataStructures;
using Step.Model.DTOModels;
using Step.NC;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Step.Example
{
    // Loads the settings (config.json: the DEMO control), connects to the control, gives the demo device one
    // process with its axes, and prints what the adapter reads back from it.
    public static class Program
    {
        public static int Main()
        {
            using (var adapter = new NcAdapter())
            {
                CmsError error = adapter.Connect();
                // A null error counts as success; only an error that reports IsError stops the
                // run.
                if (error != null && error.IsError())
                {
                    Console.WriteLine("Connect failed: " + error.errorCode);
                    return 1;
                }

                // The demo device starts empty: this is the memory a real control would hold.
                var nc = adapter.numericalControl;
                nc.Processes.Add(new ProcessDataModel { Id = 1, PartProgramName = "bracket.cnc", Status = PROC_STATUS.Ready, Visible = true });
                // Key 1 matches the process Id added above; each list holds one value per axis,
                // three here.
                nc.InterpPositions[1] = new List<double> { 120.5, -40.25, 15 };
                nc.MachinePositions[1] = new List<double> { 320.5, 160.75, 215 };
                nc.ProgrPositions[1] = new List<double> { 120.5, -40.25, 10 };
                // Distance to go is programmed minus interpolated, per axis: 120.5 − 120.5 = 0,
                // and 10 − 15 = −5 on the third axis.
                nc.DistancesToGo[1] = new List<double> { 0, 0, -5 };
                nc.SerialNumber = "SN-0042";
                nc.SoftwareVersion = "4.2.1";
                nc.ModelName = "Demo control";
                nc.MachineNumber = "1234";
                nc.UnitOfMeasure = "mm";
                nc.Language = new CultureInfo("it-IT");
                nc.CurrentDateTime = DateTime.Now;

                List<DTOAxesModel> axes;
                error = adapter.GetAxesPositions(out axes);
                Console.WriteLine("GetAxesPositions: error " + error.errorCode);
                // The printed process number is the list index plus one, so the first entry is
                // labelled process 1.
                for (int i = 0; i < axes.Count; i++)
                {
                    Console.WriteLine("  process " + (i + 1) + ": interpolated [" + string.Join(", ", axes[i].interpolated) + "], machine ["
                        + string.Join(", ", axes[i].machine) + "], to go [" + string.Join(", ", axes[i].toGo) + "]");
                }

                DTONcGenericDataModel data;
                error = adapter.GetNcGenericData(out data);
                Console.WriteLine("GetNcGenericData: error " + error.errorCode);
                Console.WriteLine("  model " + data.NcModel + ", serial " + data.SerialNumber + ", version " + data.NcSoftwareVersion
                    + ", language " + data.Language + ", machine " + data.CmsMachineIdNumber + ", processes " + data.ProcessNumber
                    + ", installed " + data.InstallationDate.ToString("yyyy-MM-dd") + ", unit " + data.UnitOfMeasurement
                    + ", server " + data.ServerVersion);
                adapter.Disconnect();
            }
            return 0;
        }
    }
}
