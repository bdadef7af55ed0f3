/*
 * Wraps a job's generic data, which is created up front so Generics is not null.
 */
namespace Step.Model.DTOModels.JobModels
{
    public class DTOJobMetadataModel
    {
        public DTOJobGenericsModel Generics { get; set; } = new DTOJobGenericsModel();
    }
}
