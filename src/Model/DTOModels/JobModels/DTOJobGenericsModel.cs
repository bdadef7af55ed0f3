/*
 * Holds a job's images in a list that starts empty.
 */
using System.Collections.Generic;

namespace Step.Model.DTOModels.JobModels
{
    public class DTOJobGenericsModel
    {
        public List<DTOJobImageModel> Images { get; set; } = new List<DTOJobImageModel>();
    }
}
