/*
 * Carries the active program's path, its ISO lines and an integer time left.
 */
using System.Collections.Generic;

namespace Step.Model.DTOModels
{
    public class DTOActiveProgramDataModel
    {
        public List<string> IsoLines { get; set; }
        public string Path { get; set; }
        public int TimeLeft { get; set; }
    }
}
