using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// A request that only needs the user's token.
    /// </summary>
    public class TokenParams
    {
        public String Token { get; set; }
    }
}
