using System;
using System.Collections.Generic;

namespace MobileFax_Android.Wrappers.MobileFax_WP7.Model
{
    /// <summary>
    /// What PermanentStorgeWrapper keeps: the stored login and the fax numbers sent to.
    /// </summary>
    public class PermanentStorageModel
    {
        public UserModel User = new UserModel();
        public List<HistoryNumbersModel> HistoryNumbers = new List<HistoryNumbersModel>();
    }

    public class UserModel
    {
        public String Email;
        public String Password;
    }
}
