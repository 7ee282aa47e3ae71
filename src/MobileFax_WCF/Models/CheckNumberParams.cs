using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// Asks the server to check and correct a fax number.
    /// </summary>
    public class CheckNumberParams
    {
        public String Token { get; set; }
        public String FaxNumber { get; set; }
    }
}
