/*
 * The body of a ModifyUser request: the token identifies the user, and the other fields carry the
 * new data with the client's OS and version.
 */
using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// Changes the user identified by the token.
    /// </summary>
    public class ModifyUserParamas
    {
        public String Token { get; set; }
        public String Email { get; set; }
        public String Password { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Country { get; set; }
        public String OS { get; set; }
        public String Version { get; set; }
    }
}
