/*
 * Copies a stored AgentInvoice into the AgentInvoiceViewModel shape that the sync step posts to
 * the tax API. Header fields are copied one to one, each detail line becomes a body entry, a
 * single placeholder payment is added, and the wrapper gets an id and three flags. No value is
 * computed or checked, and any field left out of these initializers keeps its default in the
 * request.
 */
using System.Collections.Generic;
using Modian.Tax.Model;

namespace Modian.Tax.UI.ViewModels
{
    public static class ConvertModel
    {
        public static AgentInvoiceViewModel ConvertModelToViewModel(AgentInvoice agentInvoice)
        {
            // Every header property has the same name on both sides, and a new header field on the
            // model reaches the API only once it is added here.
            var header = new HeaderViewModel()
            {
                invoice = agentInvoice.invoice, 
                indatim = agentInvoice.indatim,
                indati2m = agentInvoice.indati2m,
                inty = agentInvoice.inty,
                inno = agentInvoice.inno, 
                irtaxid = agentInvoice.irtaxid,
                inp = agentInvoice.inp,
                ins = agentInvoice.ins,
                tins = agentInvoice.tins,
                tinb = agentInvoice.tinb,
                tob = agentInvoice.tob,
                sbc = agentInvoice.sbc,
                bid = agentInvoice.bid,
                bpc = agentInvoice.bpc,
                bbc = agentInvoice.bbc,
                bpn = agentInvoice.bpn,
                ft = agentInvoice.ft,
                scln = agentInvoice.scln,
                scc = agentInvoice.scc,
                crn = agentInvoice.crn,
                cdcn = agentInvoice.cdcn,
                cdcd = agentInvoice.cdcd,
                billid = agentInvoice.billid,
                tprdis = agentInvoice.tprdis,
                tdis = agentInvoice.tdis,
                tadis = agentInvoice.tadis,
                tvam = agentInvoice.tvam,
                todam = agentInvoice.todam,
                tbill = agentInvoice.tbill,
                tonw = agentInvoice.tonw,
                torv = agentInvoice.torv,
                tocv = agentInvoice.tocv,
                setm = agentInvoice.setm,
                cap = agentInvoice.cap,
                insp = agentInvoice.insp,
                tvop = agentInvoice.tvop,
                tax17 = agentInvoice.tax17,              
            };

            var body = new List<BodyViewModel>();

            // Produces one body entry per detail, in enumeration order. An empty detail list gives
            // an empty body, and a null one throws, which the calling sync step catches and logs.
            foreach (var item in agentInvoice.AgentInvoiceDetails)
            {
                body.Add(new BodyViewModel()
                {
                    sstid = item.sstid,
                    sstt = item.sstt,
                    am = item.am,
                    mu = item.mu,
                    nw = item.nw,
                    fee = item.fee,
                    cfee = item.cfee,
                    cut = item.cut,
                    exr = item.exr,
                    ssrv = item.ssrv,
                    sscv = item.sscv,
                    prdis = item.prdis,
                    dis = item.dis,
                    adis = item.adis,
                    vra = item.vra,
                    vam = item.vam,
                    odt = item.odt,
                    odr = item.odr,
                    odam = item.odam,
                    olt = item.olt,
                    olr = item.olr,
                    olam = item.olam,
                    consfee = item.consfee,
                    spro = item.spro,
                    bros = item.bros,
                    tcpbs = item.tcpbs,
                    cop = item.cop,
                    vop = item.vop,
                    bsrn = item.bsrn,
                    tsstam = item.tsstam
                    
                });
            }



            // Payments always holds exactly one entry with every field null, rather than being
            // left empty.
            var payments = new List<PaymentsViewModel>()
            {
                new PaymentsViewModel()
                {
                    acn = null,
                    iinn = null,
                    pcn = null,
                    pdt = null,
                    pid = null,
                    pmt = null,
                    pv = null,
                    trmn = null,
                    trn = null,
                }
            };


            var result= new AgentInvoiceViewModel()
            {
                id = agentInvoice.Id2.ToString(),
                retry = false,
                autofill = false,
                encrypted = false,
                header = header,
                body = body,
                payments = payments
            };
            return result;
        }
    }
}
