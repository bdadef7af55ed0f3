namespace Step.Model.DTOModels
{
    public class DTOActiveImageAndNameDataModel
    {
        // A data URI, or "" when there is no preview.
        public string Image { get; set; }
        public string Name { get; set; }
    }
}
