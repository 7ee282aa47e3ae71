using System;

namespace MobileFax_WCF.Models
{
    /// <summary>
    /// The checked number, and a Message telling why when it is not correct.
    /// </summary>
    public class CheckNumberResult
    {
        public String CorrectedFaxNumber { get; set; }
        public Boolean IsCorrect { get; set; }
        public String Message { get; set; }
    }
}
