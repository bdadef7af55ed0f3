/*
 * Holds a magazine id and whether that magazine has assisted tooling.
 */
namespace Step.Model.ConfigModels
{
    public class MagazineNamesModel
    {
        public int MagazineId { get; set; }
        public bool AssistedTooling { get; set; }
    }
}
