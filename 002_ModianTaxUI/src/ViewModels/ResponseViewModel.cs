using System.Collections.Generic;

namespace Modian.Tax.UI.ViewModels
{
    /// <summary>
    /// The tax service's reply to a sent invoice.
    /// </summary>
    public class ResponseViewModel
    {
        public bool hasError { get; set; }
        public string taxId { get; set; }
        public string referenceNumber { get; set; }
        public List<ErrorViewModel> details { get; set; }
    }

    public class ErrorViewModel
    {
        public string message { get; set; }
        public string invoicePart { get; set; }
    }
}
