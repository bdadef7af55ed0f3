namespace Step.Model.DTOModels
{
    // A functionality and whether the PLC currently grants access to it.
    public class DTORuntimeFunctionalityModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }
}
