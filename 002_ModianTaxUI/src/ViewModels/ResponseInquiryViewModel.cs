using System.Collections.Generic;

namespace Modian.Tax.UI.ViewModels
{
    /// <summary>
    /// One entry of the tax service's reply to an inquiry by reference number.
    /// </summary>
    public class ResponseInquiryViewModel
    {
        public string status { get; set; }
        public InquiryDataViewModel data { get; set; }
    }

    public class InquiryDataViewModel
    {
        public List<ErrorViewModel> error { get; set; }
    }
}
