using CMS_CORE_Library;
using CMS_CORE_Library.Models;

namespace Step.Utils
{
    public static class Constants
    {
        public enum MAINTENANCE_TYPE { TIME, DATE, FREQ }

        // The unit of a maintenance interval.
        public enum MAINTENANCE_UNIT { MINUTES, HOURS, DAYS, WEEKS, MONTHS }

        public enum QUEUE_ITEM_STATUS { READY, RUNNING, STOPPED, PAUSED }

        public enum SOFTKEY_TYPE { KEY, GROUP }

        public enum SCADA_OBJECT_VALUE { Object, Button, Image, ImageNeg }

        public static class SCADA_ACTION
        {
            public const string READ = "read";
        }

        public static readonly string[] DATE_FORMATS = { "yyyy-MM-dd", "dd/MM/yyyy", "yyyy-MM-ddTHH:mm:ss" };

        // Suffixes of a program's preview image (program file name + suffix), in search order.
        public static readonly string[] VALID_IMAGE_EXTENSIONS = { ".png", ".jpg", ".jpeg", ".bmp" };

        public static readonly string[] JOB_EXTENSIONS = { ".job" };

        // The name under which the next queued part program is loaded on the control.
        public const string QUEUE_FILE_NAME = "QUEUE.cnc";

        public static CmsError NO_ERROR => DataStructures.NO_ERROR;

        public static CmsError FILE_NOT_FOUND_ERROR => new CmsError(6, "File not found");

        public static CmsError INCORRECT_PARAMETERS_ERROR => DataStructures.INCORRECT_PARAMETERS_ERROR;
    }
}
