using System;
using System.Collections.Generic;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// The account of the user: its balance and the faxes sent in the last week.
    /// </summary>
    public class UserAccountModel
    {
        public AccountModel Account { get; set; }
        public List<FaxLogModel> LastWeekFaxes { get; set; }
    }

    public class AccountModel
    {
        public String AvailablePages { get; set; }
        public String PagesSent { get; set; }
        public DateTime ExpirationDate { get; set; }
    }

    /// <summary>
    /// One sent fax: the number, when it was sent and how many pages it had.
    /// </summary>
    public class FaxLogModel
    {
        public String FaxNumber { get; set; }
        public DateTime SentDate { get; set; }
        public Int32 Pages { get; set; }
    }
}
