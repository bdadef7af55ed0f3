// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using CMS_CORE_Library.Models;

namespace CMS_CORE_Library
{
    // Error values (a new instance on each read) and the small types of the tool procedures.
    public static class DataStructures
    {
        public static CmsError NO_ERROR => new CmsError();
        public static CmsError NOT_CONNECTED_ERROR => new CmsError(1, "Not connected");
        public static CmsError INCORRECT_PARAMETERS_ERROR => new CmsError(2, "Incorrect parameters");
        public static CmsError NOT_FOUND_ERROR => new CmsError(3, "Not found");
        public static CmsError MAGAZINE_POSITION_OCCUPIED_ERROR => new CmsError(4, "Magazine position occupied");
        public static CmsError OPTION_NOT_CONSISTENT_ERROR => new CmsError(5, "Option not consistent");

        public enum NC_MAGAZINE_TYPE { STRAIGHT, CIRCULAR }

        public enum MOVEMENT_RESPONSE { DONE, ABORTED }

        public enum ASSISTED_TOOLING_ACTION { LOAD, UNLOAD }

        // The assisted tooling procedure the PLC runs (all zero when none).
        public class AssistedToolingModel
        {
            public ushort ToolId { get; set; }
            public ushort FamilyId { get; set; }
            public ushort ShankId { get; set; }
            public ushort MagazineId { get; set; }
            public ushort PositionId { get; set; }
            public ASSISTED_TOOLING_ACTION Action { get; set; }
            public bool Completed { get; set; }
        }

        // A tool movement between magazines that the PLC asks for (all zero when none).
        public class MovementBetweenMagazinesModel
        {
            public int ToolId { get; set; }
            public int SourceMagazineId { get; set; }
            public int SourcePositionId { get; set; }
            public int DestinationMagazineId { get; set; }
            public int DestinationPositionId { get; set; }
        }
    }
}
