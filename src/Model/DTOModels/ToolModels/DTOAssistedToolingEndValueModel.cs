/*
 * Copies the library's assisted tooling data, member by member, into a model the client receives.
 */
using CMS_CORE_Library;

namespace Step.Model.DTOModels.ToolModels
{
    // The PLC's assisted-tooling data (a tool loaded into or unloaded from a magazine position).
    public class DTOAssistedToolingEndValueModel
    {
        public ushort ToolId { get; set; }
        public ushort FamilyId { get; set; }
        public ushort ShankId { get; set; }
        public ushort MagazineId { get; set; }
        public ushort PositionId { get; set; }
        public string Action { get; set; }
        public bool Completed { get; set; }

        /// <summary>
        /// Leaves every id at 0, Action null and Completed false, so the model can be filled member
        /// by member.
        /// </summary>
        public DTOAssistedToolingEndValueModel()
        {
        }

        /// <summary>
        /// Action is stored as its ToString text, so the client gets a string rather than the
        /// library's type. The data argument must not be null, because its members are read
        /// directly.
        /// </summary>
        public DTOAssistedToolingEndValueModel(DataStructures.AssistedToolingModel data)
        {
            ToolId = data.ToolId;
            FamilyId = data.FamilyId;
            ShankId = data.ShankId;
            MagazineId = data.MagazineId;
            PositionId = data.PositionId;
            Action = data.Action.ToString();
            Completed = data.Completed;
        }
    }
}
