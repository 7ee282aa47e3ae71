using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// Faxes the current pages to FaxNumber.
    /// </summary>
    public class SendFaxParams
    {
        public String Token { get; set; }
        public String FaxNumber { get; set; }
    }
}
