using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// Query string values of a page upload; the JPEG itself is the request body.
    /// </summary>
    public class UploadPageParams
    {
        public String Token { get; set; }
        public Int32 Optimisation { get; set; }
        public Int32 PageNo { get; set; }
        public String PageFormat { get; set; }
    }
}
