// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System;

namespace CMS_CORE_Library.Models
{
    // Thrown by the control where it cannot answer with a CmsError.
    public class NcExceptions : Exception
    {
        public CmsError CmsError { get; }

        public NcExceptions(CmsError error) : base(error.message)
        {
            CmsError = error;
        }
    }
}
