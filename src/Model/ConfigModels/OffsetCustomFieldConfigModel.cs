/*
 * Links an offset custom field id to its PLC id and type name.
 */
namespace Step.Model.ConfigModels
{
    public class OffsetCustomFieldConfigModel
    {
        public int Id { get; set; }
        public int PlcId { get; set; }
        public string Type { get; set; }
    }
}
