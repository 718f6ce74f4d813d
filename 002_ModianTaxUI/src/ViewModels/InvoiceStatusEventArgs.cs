/*
 * Carries the invoice whose status a sync step has just updated to InvoiceStatusChanged handlers.
 */
using System;
using Modian.Tax.Model;

namespace Modian.Tax.UI.ViewModels
{
    public class InvoiceStatusEventArgs : EventArgs
    {
        public AgentInvoice Invoice { get; set; }
    }
}
