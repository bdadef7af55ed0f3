/*
 * Reports a user soft key's id, category and value, and whether it is active and visible.
 */
namespace Step.Model.DTOModels
{
    public class DTOUserSoftKeyModel
    {
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Category { get; set; }
        public int Value { get; set; }
        public bool Visible { get; set; }
    }
}
