using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// The version of each client application, sent to the server and shown on the help tab.
    /// </summary>
    public class ApplicationsVersionModel
    {
        public const String Android = "1.0";
    }
}
