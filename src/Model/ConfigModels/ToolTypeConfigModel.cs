/*
 * Holds a tool type id and whether that tool type is disabled.
 */
namespace Step.Model.ConfigModels
{
    public class ToolTypeConfigModel
    {
        public int Id { get; set; }
        public bool Disabled { get; set; }
    }
}
