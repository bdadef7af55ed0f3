/*
 * Gathers the state of every process and of the selected one. This covers the process list, queue
 * state, active origin and offset, overrides and unit of measure.
 */
using System.Collections.Generic;
using CMS_CORE_Library.Models.DataStructures;

namespace Step.Model.DTOModels
{
    public class DTOProcessesDataModel
    {
        /// <summary>
        /// Starts empty instead of null, and each entry describes one process.
        /// </summary>
        public List<ProcessModel> processes { get; set; } = new List<ProcessModel>();
        // 0 while no process is selected.
        public ushort SelectedProcess { get; set; }
        public bool CanLoadProgram { get; set; }
        public bool IsRunning { get; set; }
        // Field: the control fills it by ref.
        public byte SelectedAxis;
        public QUEUE_STATUS QueueStatus { get; set; }
        public bool StartStopQueueEnabled { get; set; }
        public string ActiveOrigin { get; set; }
        public int ActiveOffsetId { get; set; }
        public string ProcessMessage { get; set; }
        public int RapidOverride { get; set; }
        public int WorkOverride { get; set; }
        /// <summary>
        /// Unlike processes, this list has no initializer and stays null until it is assigned.
        /// </summary>
        public List<double> offsetData { get; set; }
        public string UnitMeasure { get; set; }
        public int FeedOverride { get; set; }
    }
}
