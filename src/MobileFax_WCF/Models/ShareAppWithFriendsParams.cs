using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// Invites a friend by email.
    /// </summary>
    public class ShareAppWithFriendsParams
    {
        public String Token { get; set; }
        public String Email { get; set; }
    }
}
