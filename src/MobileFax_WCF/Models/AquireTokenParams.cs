using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// Login request. CRC is the encrypted email + password.
    /// </summary>
    public class AquireTokenParams
    {
        public String Email { get; set; }
        public String Password { get; set; }
        public String OS { get; set; }
        public String Version { get; set; }
        public String CRC { get; set; }
    }
}
