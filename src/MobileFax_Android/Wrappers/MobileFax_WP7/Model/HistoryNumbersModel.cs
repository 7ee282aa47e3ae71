using System;

namespace MobileFax_Android.Wrappers.MobileFax_WP7.Model
{
    /// <summary>
    /// A fax number sent to, in its three parts, and when it was last used.
    /// </summary>
    public class HistoryNumbersModel
    {
        public DateTime RecordDate;
        public String CountryCode;
        public String AreaCode;
        public String LocalNumber;
    }
}
