namespace Step.Model.DTOModels.JobModels
{
    public class DTOJobImageModel
    {
        // The image as a data URI ("data:image/png;base64,..."), shown as is.
        public string Base64 { get; set; }
    }
}
