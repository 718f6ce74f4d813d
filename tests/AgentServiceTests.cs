using System;
using System.Collections.Generic;
using System.Linq;
using Modian.Tax.DAL;
using Modian.Tax.Eunms;
using Modian.Tax.Model;
using Xunit;

namespace Modian.Tax.Tests
{
    public class AgentServiceTests
    {
        public AgentServiceTests()
        {
            Db.Reset();
        }

        [Fact]
        public void Import_stores_numbered_invoices_with_lines_totals_and_type()
        {
            Db.AddSetting(3, @"C:\SepandPOS", "2710000138600");
            Assert.Equal(3, AgentService.GetSettings().Single().Id);
            Assert.Equal(1500, AgentService.LastSepandFakeId(3));
            var rows = new List<Facture>
            {
                Db.Line(70, "14003456789", "2710000138624", 2, 150000, 10000),
                Db.Line(70, "14003456789", "2710000138631", 1, 320000, 0),
                Db.Line(71, "1234", "2710000138624", 3, 150000, 0),
            };

            AgentService.SetSepandFakeId(rows, AgentService.LastSepandFakeId(3));
            AgentService.InsertFactureAgents(rows, 3, "10101234567");

            Assert.Equal(1502, AgentService.LastSepandFakeId(3));
            var first = Db.Load(3000000001501);
            Assert.Equal(new[] { 300000m, 320000m }, first.AgentInvoiceDetails.OrderBy(d => d.Id).Select(d => d.prdis.Value));
            Assert.Equal(new[] { 29000m, 32000m }, first.AgentInvoiceDetails.OrderBy(d => d.Id).Select(d => d.vam.Value));
            Assert.Equal(new[] { 319000m, 352000m }, first.AgentInvoiceDetails.OrderBy(d => d.Id).Select(d => d.tsstam.Value));
            Assert.Equal(new decimal?[] { 620000, 10000, 610000, 61000, 671000 }, new[] { first.tprdis, first.tdis, first.tadis, first.tvam, first.tbill });
            Assert.Equal((byte)InvoiceSendStatus.PreDraft, first.Status);
            Assert.Equal(70, first.SepandId);
            Assert.Equal(1, first.inty);
            Assert.Equal(2, first.tob);
            Assert.Equal("14003456789", first.tinb);
            var second = Db.Load(3000000001502);
            Assert.Equal(495000, second.tbill);
            Assert.Equal(2, second.inty);
            Assert.Null(second.tob);
            Assert.Null(second.tinb);
        }

        [Fact]
        public void GetSettings_refuses_no_rows_and_incomplete_rows()
        {
            Assert.Throws<Exception>(() => AgentService.GetSettings());
            foreach (var row in new[] { new object[] { 0, "C:", "1" }, new object[] { 10, "C:", "1" }, new object[] { 1, null, "1" }, new object[] { 1, "C:", null } })
            {
                Db.Reset();
                Db.AddSetting(9, "C:", "1");
                Db.AddSetting((int)row[0], (string)row[1], (string)row[2]);
                Assert.Throws<Exception>(() => AgentService.GetSettings());
            }
        }

        [Fact]
        public void GetNotSendInvoice_skips_invoices_sent_lately_or_created_long_ago()
        {
            Db.Import(Db.Line(70, null, "2710000138624", 1, 1000, 0), Db.Line(70, null, "2710000138631", 1, 2000, 0));
            var invoice = AgentService.GetNotSendInvoice();
            Assert.Equal(2, invoice.AgentInvoiceDetails.Count);

            AgentService.SetInvoiceStatus(invoice.Id, "", "", InvoiceSendStatus.Failed, "rejected");
            Assert.Null(AgentService.GetNotSendInvoice());
            Db.SentMinutesAgo(4);
            Assert.Equal(invoice.Id, AgentService.GetNotSendInvoice().Id);

            Db.Execute("UPDATE \"AgentInvoices\" SET \"CreatedOn\" = {0}", DateTime.Now.AddDays(-11));
            Assert.Null(AgentService.GetNotSendInvoice());
        }

        [Fact]
        public void SetInvoiceStatus_changes_only_the_columns_it_is_given()
        {
            Db.Import(Db.Line(70, null, "2710000138624", 1, 1000, 0));
            var stored = Db.Load(3000000001501);

            AgentService.SetInvoiceStatus(stored.Id, "TAX1", "REF1", InvoiceSendStatus.FirstSend, "");
            var sent = Db.Load(stored.inno);
            Assert.Equal(new object[] { (byte)InvoiceSendStatus.FirstSend, "TAX1", "REF1", null, stored.Id2, stored.tbill }, new object[] { sent.Status, sent.taxId, sent.referenceNumber, sent.ErrorMessage, sent.Id2, sent.tbill });

            AgentService.SetInvoiceStatus(stored.Id, "", "", InvoiceSendStatus.Failed, "rejected");
            var failed = Db.Load(stored.inno);
            Assert.Equal(new object[] { (byte)InvoiceSendStatus.Failed, "TAX1", "REF1", "rejected" }, new object[] { failed.Status, failed.taxId, failed.referenceNumber, failed.ErrorMessage });
            Assert.NotEqual(stored.Id2, failed.Id2);

            AgentService.SetInvoiceStatus(stored.Id, "", "", null, "");
            var touched = Db.Load(stored.inno);
            Assert.Equal((byte)InvoiceSendStatus.Failed, touched.Status);
            Assert.True(touched.LastSendDate > failed.LastSendDate);
        }

        [Fact]
        public void GetWaitForFinalResultInvoice_returns_a_sent_invoice_after_15_minutes()
        {
            Db.Import(Db.Line(70, null, "2710000138624", 1, 1000, 0));
            var stored = Db.Load(3000000001501);
            AgentService.SetInvoiceStatus(stored.Id, "TAX1", "REF1", InvoiceSendStatus.FirstSend, "");
            Assert.Null(AgentService.GetWaitForFinalResultInvoice());

            Db.SentMinutesAgo(16);
            var waiting = AgentService.GetWaitForFinalResultInvoice();
            Assert.Equal(new object[] { stored.Id, stored.inno, "TAX1", "REF1" }, new object[] { waiting.Id, waiting.inno, waiting.taxId, waiting.referenceNumber });
        }
    }
}
