using System.Collections.Generic;

namespace Modian.Tax.UI.ViewModels
{
    public class AgentInvoiceViewModel
    {
        public string id { get; set; }
        public bool retry { get; set; }
        public bool autofill { get; set; }
        public bool encrypted { get; set; }
        public HeaderViewModel header { get; set; }
        public List<BodyViewModel> body { get; set; }
        public List<PaymentsViewModel> payments { get; set; }
    }
}
