/*
 * Describes moving a tool from one magazine position to another. It is copied from the library's
 * movement data or filled member by member after the empty constructor.
 */
using CMS_CORE_Library;

namespace Step.Model.DTOModels.ToolModels
{
    public class DTOMovementBetweenMagazinesModel
    {
        public int ToolId { get; set; }
        public int SourceMagazineId { get; set; }
        public int SourcePositionId { get; set; }
        public int DestinationMagazineId { get; set; }
        public int DestinationPositionId { get; set; }

        public DTOMovementBetweenMagazinesModel()
        {
        }

        /// <summary>
        /// Copies the tool and both the source and destination places one to one. The data argument
        /// must not be null.
        /// </summary>
        public DTOMovementBetweenMagazinesModel(DataStructures.MovementBetweenMagazinesModel data)
        {
            ToolId = data.ToolId;
            SourceMagazineId = data.SourceMagazineId;
            SourcePositionId = data.SourcePositionId;
            DestinationMagazineId = data.DestinationMagazineId;
            DestinationPositionId = data.DestinationPositionId;
        }
    }
}
