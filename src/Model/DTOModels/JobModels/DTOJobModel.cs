namespace Step.Model.DTOModels.JobModels
{
    // The metadata file of a job archive.
    public class DTOJobModel
    {
        public DTOJobMetadataModel Metadata { get; set; } = new DTOJobMetadataModel();
    }
}
