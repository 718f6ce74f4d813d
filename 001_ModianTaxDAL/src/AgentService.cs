/*
 * Turns invoice rows read from Sepand databases into agent tax invoices and tracks how far each
 * one has got in being sent. SetSepandFakeId numbers the rows onward from a given last id, such as
 * the one LastSepandFakeId returns. InsertFactureAgents then builds one AgentInvoice with detail
 * lines per distinct facture Id and uses that FakeId to build inno. A sender fetches work with
 * GetNotSendInvoice or GetWaitForFinalResultInvoice and records each outcome with
 * SetInvoiceStatus. Each method opens and disposes its own agentEntities context, so no tracked
 * entities are shared between calls.
 */
namespace Modian.Tax.DAL
{
    using Modian.Tax.Eunms;
    using Modian.Tax.Model;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    public static class AgentService
    {
        public static int LastSepandFakeId(int sepandDatabaseId)
        {
            using (agentEntities context = new agentEntities())
            {
                // Max over the nullable SepandFakeId yields null when this database has no
                // invoices yet, so numbering then starts from 1500.
                return context.AgentInvoices.Where(f => f.SepandDatabaseId == sepandDatabaseId).Max(f=> f.SepandFakeId) ?? 1500;
            }
        }
        public static List<SepandSetting> GetSettings()
        {
            List<SepandSetting> ss = new List<SepandSetting>();
            using (agentEntities context = new agentEntities())
            {
                // ToList never returns null, so only the empty-list check can fire, and the checks
                // below throw in the order written.
                ss = context.SepandSettings.ToList();

                if (ss == null || ss.Count == 0)
                {
                    throw new Exception("هیج تنظیمی برای مسیر دیتابیس های سپند تعریف نشده است");
                }
                // The Id is prefixed as the leading digit of inno in ConvertIdToAgentId, so
                // keeping it between 1 and 9 keeps that prefix a single digit.
                if (ss.Any(s => s.Id < 1 || s.Id > 9))
                {
                    throw new Exception("شناسه دیتابیس سپند باید عددی بین 1 تا 9 باشد");
                }
                if (ss.Any(s=> string.IsNullOrEmpty(s.SepandPOSInstallationPath)))
                {
                    throw new Exception("مسیر نصب برنامه تعریف نشده است");
                }
                if (ss.Any(s => string.IsNullOrEmpty(s.DeliveryId)))
                {
                    throw new Exception("شناسه هزینه حمل را وارد نمایید");
                }
                
            }
            return ss;
        }
        public static void SetSepandFakeId(IEnumerable<Facture> factures, int lastFakeId)
        {
            int factureId = 0;
            // Rows must arrive grouped by Id, since a new fake id is taken whenever the Id differs
            // from the previous row. For example, lastFakeId 1500 and Ids 7, 7, 9 give FakeIds
            // 1501, 1501, 1502. If the same Id reappeared later in the list, it would get a second
            // number.
            foreach (var f in factures)
            {
                if (factureId != f.Id)
                {
                    lastFakeId ++;
                    factureId = f.Id;
                }
                f.FakeId = lastFakeId;
            }
        }
        public static void InsertFactureAgents(IEnumerable<Facture> sepandfacturesInfo, int sepandDatabaseId, string sellerEconomicNumber)
        {
            List<AgentInvoice> factureAgents = new List<AgentInvoice>();
            var sepandfactureIds = sepandfacturesInfo.Select(f => f.Id).Distinct();
            // On empty input, Max throws before anything is converted or saved.
            var sepandfactureIdMax = sepandfactureIds.Max();
            foreach (var fId in sepandfactureIds)
            {
                // Each group holds every row of one facture and is never empty, which the First()
                // calls in the converter need.
                AgentInvoice factureAgent = ConvertSepandFactureToFactureAgent(sepandfacturesInfo.Where(f => f.Id == fId), sepandDatabaseId, sellerEconomicNumber);
                factureAgents.Add(factureAgent);
            }

            using (agentEntities context = new agentEntities())
            {
                context.AgentInvoices.AddRange(factureAgents);
                // All invoices go in one SaveChanges, so the batch is stored together or not at
                // all.
                context.SaveChanges();
            }
        }
        private static AgentInvoice ConvertSepandFactureToFactureAgent(IEnumerable<Facture> sepandfactures, int sepandDatabaseId, string sellerEconomicNumber)
        {
            // Header fields come from the group's first row, and all rows of one facture are
            // expected to share them.
            AgentInvoice factureAgent = new AgentInvoice
            {
                Id2 = Guid.NewGuid(),
                indatim = sepandfactures.First().CreatedOn,
                pdt = sepandfactures.First().PayOffDate,
                inp = 1,
                ins = 1,
                setm = 1,
                todam = null,
                tins = sellerEconomicNumber,
                Status = (int)InvoiceSendStatus.NotSend,
                CreatedOn = DateTime.Now,
                inno = ConvertIdToAgentId(sepandfactures.First().FakeId, sepandDatabaseId),
                SepandFakeId = sepandfactures.First().FakeId,
                SepandId = sepandfactures.First().Id,
                SepandDatabaseId = sepandDatabaseId,
            };

            foreach (var sepandFacture in sepandfactures)
            {
                // Each detail line works out its own amounts. For quantity 2, base price 1000,
                // discount 100 and tax 9: prdis 2000, adis 1900, vam Floor(1900 * 9 / 100) = 171.
                // A null net amount is taken as 0 for vam only.
                var faktureA = new AgentInvoiceDetail
                {
                    sstid = sepandFacture.WareTaxId,
                    sstt = sepandFacture.WareName,
                    am = sepandFacture.WareQuantity,
                    fee = sepandFacture.WareBasePrice,
                    prdis = sepandFacture.WareQuantity * sepandFacture.WareBasePrice,
                    dis = sepandFacture.DiscountPrice,
                    adis = (sepandFacture.WareQuantity * sepandFacture.WareBasePrice) - sepandFacture.DiscountPrice,
                    vra = sepandFacture.TaxPercent,
                    vam = Math.Floor(((sepandFacture.WareQuantity * sepandFacture.WareBasePrice - sepandFacture.DiscountPrice) ?? 0) * sepandFacture.TaxPercent / 100)
                };
                // For the sample line above, tsstam is 1900 + 171 = 2071.
                faktureA.tsstam = faktureA.adis + faktureA.vam;
                factureAgent.AgentInvoiceDetails.Add(faktureA);
            }

            // tdis is summed from the source rows, while the other totals are summed from the
            // detail lines built above, and pv repeats tbill.
            factureAgent.tdis = sepandfactures.Sum(f => f.DiscountPrice);
            factureAgent.tprdis = factureAgent.AgentInvoiceDetails.Sum(d => d.prdis);
            factureAgent.tadis = factureAgent.AgentInvoiceDetails.Sum(d => d.adis);
            factureAgent.tvam = factureAgent.AgentInvoiceDetails.Sum(d => d.vam);
            factureAgent.tbill = factureAgent.AgentInvoiceDetails.Sum(d => d.tsstam);
            factureAgent.pv = factureAgent.tbill;
            // A buyer economic number longer than 10 characters sets inty 1 and tob 2 and copies
            // the number. A shorter or null one sets inty 2 and clears both buyer fields.
            if (sepandfactures.First().EconomicalNumber?.Length > 10)
            {
                factureAgent.inty = 1;
                factureAgent.tob = 2;
                factureAgent.tinb = sepandfactures.First().EconomicalNumber;
            }
            else
            {
                factureAgent.inty = 2;
                factureAgent.tob = null;
                factureAgent.tinb = null;
            }
            return factureAgent;
        }
        public static long ConvertIdToAgentId(int id, int sepandDatabaseId)
        {
            var fakeIdLen = id.ToString().Length;

            long numberStartWith = sepandDatabaseId;
            // Pads the database id with zeros so that the fake id fills the last 12 digits. For id
            // 1501 and database 3, the loop runs 8 times, giving 300000000, and appending "1501"
            // gives 3000000001501.
            for (int i = 0; i < 12 - fakeIdLen; i++)
            {
                numberStartWith = numberStartWith * 10;
            }

            numberStartWith = long.Parse(numberStartWith.ToString() + id.ToString());

            return numberStartWith;
        }
        public static AgentInvoice GetNotSendInvoice()
        {
            using (agentEntities context = new agentEntities())
            {
                // An invoice is picked if its status is NotSend, ErrorReceived or SendError, it
                // was never sent or last sent at least 3 minutes ago, and it was created within
                // the last 10 days. Its detail lines are loaded with it.
                var lastSend = DateTime.Now.AddMinutes(-3) ;
                var lastCreatedOn = DateTime.Now.AddDays(-10);
                return context.AgentInvoices.Include("AgentInvoiceDetails")
                    .FirstOrDefault(i => (i.Status == (int)InvoiceSendStatus.NotSend || i.Status == (int)InvoiceSendStatus.ErrorReceived || i.Status == (int)InvoiceSendStatus.SendError)
                    && (i.LastSendDate == null || i.LastSendDate <= lastSend)
                    && i.CreatedOn >= lastCreatedOn);
            }
        }
        public static AgentInvoice GetWaitForFinalResultInvoice()
        {
            using (agentEntities context = new agentEntities())
            {
                var date = DateTime.Now.AddMinutes(-15);
                // Selects only Sent invoices whose last send is at least 15 minutes old. Only four
                // columns are read, so the returned AgentInvoice is a detached partial copy with
                // every other field at its default.
                var q = from i in context.AgentInvoices
                        where i.Status == (int)InvoiceSendStatus.Sent
                        && i.LastSendDate <= date
                        select new
                        {
                            i.Id,
                            i.referenceNumber,
                            i.inno,
                            i.taxId,
                        };
                var r = q.FirstOrDefault();
                if (r == null)
                    return null;
                else
                    return new AgentInvoice { Id = r.Id, referenceNumber = r.referenceNumber, inno = r.inno, taxId = r.taxId };
            }
        }
        public static void SetInvoiceStatus(long id, string taxId, string referenceNumber, InvoiceSendStatus? invoiceSendStatus, string errorMessage)
        {
            // Builds a stub with the key set instead of loading the row. Attaching it and flagging
            // single properties makes the UPDATE write only those columns.
            AgentInvoice invoice = new AgentInvoice();
            invoice.Id = id;
            invoice.LastSendDate = DateTime.Now;
            if (invoiceSendStatus != null)
            {
                invoice.Status = (byte)invoiceSendStatus.Value;
                // A Failed status also gives the invoice a fresh Id2.
                if (invoiceSendStatus == InvoiceSendStatus.Failed)
                {
                    invoice.Id2 =  Guid.NewGuid();
                }
            }
            // Empty or null strings leave the stored values as they are, so this method cannot
            // clear taxId, referenceNumber or ErrorMessage.
            if (!string.IsNullOrEmpty(taxId))
            {
                invoice.taxId = taxId;
            }
            if (!string.IsNullOrEmpty(referenceNumber))
            {
                invoice.referenceNumber = referenceNumber;
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                invoice.ErrorMessage = errorMessage;
            }

            using (var context = new agentEntities())
            {
                context.AgentInvoices.Attach(invoice);

                context.Entry(invoice).Property(p => p.LastSendDate).IsModified = true;
                if (invoiceSendStatus != null)
                {
                    context.Entry(invoice).Property(p => p.Status).IsModified = true;
                    if (invoiceSendStatus == InvoiceSendStatus.Failed)
                    {
                        context.Entry(invoice).Property(p => p.Id2).IsModified = true;
                    }
                }
                
                if (!string.IsNullOrEmpty(referenceNumber))
                {
                    context.Entry(invoice).Property(p => p.referenceNumber).IsModified = true;
                }
                if (!string.IsNullOrEmpty(taxId))
                {
                    context.Entry(invoice).Property(p => p.taxId).IsModified = true;
                }
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    context.Entry(invoice).Property(p => p.ErrorMessage).IsModified = true;
                }
                // LastSendDate is always written. If no row has this id, the update affects
                // nothing, and EF Core raises a concurrency exception.
                context.SaveChanges();
            }
        }

    }
}
