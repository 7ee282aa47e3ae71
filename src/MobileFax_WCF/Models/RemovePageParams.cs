using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// Removes the page at position Page.
    /// </summary>
    public class RemovePageParams
    {
        public String Token { get; set; }
        public Int32 Page { get; set; }
    }
}
