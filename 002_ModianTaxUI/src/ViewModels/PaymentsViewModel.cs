using System;

namespace Modian.Tax.UI.ViewModels
{
    public class PaymentsViewModel
    {
        public string acn { get; set; }
        public string iinn { get; set; }
        public string pcn { get; set; }
        public DateTime? pdt { get; set; }
        public string pid { get; set; }
        public int? pmt { get; set; }
        public decimal? pv { get; set; }
        public string trmn { get; set; }
        public string trn { get; set; }
    }
}
