/*
 * Describes a magazine action on one position and tool and whether it is in progress, built from
 * the library's MagazineActionModel by an explicit cast.
 */
using CMS_CORE_Library.Models;

namespace Step.Model.DTOModels.ToolModels
{
    public class DTOMagazineActionModel
    {
        public int MagazineId { get; set; }
        public int PositionId { get; set; }
        public int ToolId { get; set; }
        public bool InProgress { get; set; }

        /// <summary>
        /// Copies the four members one to one. The model must not be null, because its members are
        /// read directly.
        /// </summary>
        public static explicit operator DTOMagazineActionModel(MagazineActionModel model)
        {
            return new DTOMagazineActionModel
            {
                MagazineId = model.MagazineId,
                PositionId = model.PositionId,
                ToolId = model.ToolId,
                InProgress = model.InProgress
            };
        }
    }
}
