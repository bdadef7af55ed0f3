// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models.DataStructures
{
    public enum PROGRAM_TYPE_ENUM
    {
        PART_PROGRAM, JOB
    }
}
