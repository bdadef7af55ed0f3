/*
 * Describes one axis by its id, name and type, and says whether it can be selected.
 */
namespace Step.Model.DTOModels
{
    public class DTOAxisNameModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsSelectable { get; set; }
        public string Type { get; set; }
    }
}
