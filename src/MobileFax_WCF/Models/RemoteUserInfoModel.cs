using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// The signed-in user as the server returns it: the token and user data, or Error with a Message.
    /// </summary>
    public class RemoteUserInfoModel
    {
        public String Country { get; set; }
        public String Email { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Token { get; set; }
        public Boolean Error { get; set; }
        public String Message { get; set; }
    }
}
