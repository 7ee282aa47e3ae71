using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// Sign-up request. CRC is the encrypted email + password + first name + last name.
    /// </summary>
    public class CreateUserParams
    {
        public String Email { get; set; }
        public String Password { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Country { get; set; }
        public String DeviceId { get; set; }
        public String OS { get; set; }
        public String Version { get; set; }
        public String CRC { get; set; }
    }
}
