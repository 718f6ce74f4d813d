/*
 * Runs invoice syncing end to end against a local HTTP tax endpoint and checks what ends up in the
 * database. A class fixture starts a stub process at the configured TaxURL and waits for its first
 * output line. Each test resets the database, imports invoice lines and then calls Sync, which
 * starts syncing, gathers InvoiceStatusChanged events until a given count is reached and then
 * stops. The last class answers on the same URL with an in-process HttpListener, so it does not
 * take the fixture.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Modian.Tax.DAL;
using Modian.Tax.Eunms;
using Modian.Tax.Model;
using Modian.Tax.UI.Services;
using Xunit;

namespace Modian.Tax.Tests
{
    /// <summary>
    /// Runs the tax service stand-in of stubs/ at TaxURL, with no pending delay.
    /// </summary>
    public class StubFixture : IDisposable
    {
        /// <summary>
        /// Standard output is redirected, which needs UseShellExecute off, so that the constructor
        /// can block on the stub's first line.
        /// </summary>
        private readonly Process _stub = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxServiceStub.exe")}\" {ConfigurationManager.AppSettings["TaxURL"]} 0")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });

        public StubFixture()
        {
            // Blocks until the stub prints a line, so no test runs before then; the text itself is
            // discarded.
            _stub.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Waiting after Kill means the process has exited before Dispose returns.
            _stub.Kill();
            _stub.WaitForExit();
        }
    }

    public class SyncingInvoicesTests : IClassFixture<StubFixture>
    {
        public SyncingInvoicesTests()
        {
            // xUnit builds a new instance for each test, so the database is reset before every
            // test.
            Db.Reset();
        }

        /// <summary>
        /// Starts syncing as the window does and stops once the given number of invoices changed.
        /// </summary>
        internal static List<AgentInvoice> Sync(int changes)
        {
            var changed = new List<AgentInvoice>();
            var done = new ManualResetEventSlim();
            var syncing = new SyncingInvoices();
            syncing.InvoiceStatusChanged += (s, e) =>
            {
                changed.Add(e.Invoice);
                // Equality sets the event once, exactly when the count is reached; later events
                // are still added but nothing waits on them.
                if (changed.Count == changes)
                    done.Set();
            };
            syncing.StartSyncing();
            // Wait returns false after 30 seconds; StopSyncing runs before the assert, so a
            // timeout does not leave syncing running.
            var finished = done.Wait(TimeSpan.FromSeconds(30));
            syncing.StopSyncing();
            Assert.True(finished);
            return changed;
        }

        [Fact]
        public void A_new_invoice_is_sent_and_stored_as_FirstSend()
        {
            // One imported line yields invoice 3000000001501, which is loaded below.
            Db.Import(Db.Line(80, null, "2710000138624", 2, 150000, 1000));

            var changed = Sync(1)[0];

            var stored = Db.Load(3000000001501);
            Assert.Equal((byte)InvoiceSendStatus.FirstSend, stored.Status);
            // The expected taxId ends in the invoice number after a hyphen.
            Assert.Equal("10101234567-3000000001501", stored.taxId);
            Assert.False(string.IsNullOrEmpty(stored.referenceNumber));
            // The event's invoice must carry the same status, taxId and reference as the stored
            // row.
            Assert.Equal(new object[] { stored.Status, stored.taxId, stored.referenceNumber }, new object[] { changed.Status, changed.taxId, changed.referenceNumber });
        }

        [Fact]
        public void An_invoice_the_service_rejects_becomes_Failed_with_its_message_and_a_new_Id2()
        {
            Db.Import(Db.Line(80, null, "2710000138624", 2, 150000, 1000));
            // Raising tbill by 1 makes the invoice total disagree with its lines, which draws the
            // rejection message asserted below.
            Db.Execute("UPDATE \"AgentInvoices\" SET \"tbill\" = \"tbill\" + 1");
            var before = Db.Load(3000000001501);

            Assert.Equal((byte)InvoiceSendStatus.Failed, Sync(1)[0].Status);

            var stored = Db.Load(3000000001501);
            Assert.Equal((byte)InvoiceSendStatus.Failed, stored.Status);
            Assert.Equal("tbill is not the sum of tsstamheader.tbill", stored.ErrorMessage);
            // Id2 is read before syncing to show that a rejection assigns a new one.
            Assert.NotEqual(before.Id2, stored.Id2);
        }

        [Fact]
        public void A_sent_invoice_is_inquired_after_15_minutes_and_gets_its_final_status()
        {
            // The second line has a five-digit sstid; the first sync sends both invoices, and the
            // inquiry later fails that one.
            Db.Import(Db.Line(80, null, "2710000138624", 2, 150000, 1000), Db.Line(81, null, "12345", 1, 1000, 0));
            Sync(2);
            // Backdating the send time past 15 minutes makes the next sync inquire instead of
            // waiting.
            Db.SentMinutesAgo(16);

            Sync(2);

            Assert.Equal((byte)InvoiceSendStatus.SuccessSend, Db.Load(3000000001501).Status);
            var failed = Db.Load(3000000001502);
            Assert.Equal((byte)InvoiceSendStatus.Unsuccessfully, failed.Status);
            Assert.Equal("sstid 12345 is not 13 digits", failed.ErrorMessage);
        }
    }

    /// <summary>
    /// Answers in place of the stand-in with error replies that carry no details.
    /// </summary>
    public class ErrorRepliesWithNoDetailsTests
    {
        [Fact]
        public void Error_replies_with_no_details_still_store_Failed_and_Unsuccessfully()
        {
            Db.Reset();
            Db.Import(Db.Line(80, null, "2710000138624", 2, 150000, 1000), Db.Line(81, null, "2710000138624", 1, 1000, 0));
            // The second invoice is marked Sent with reference r1, so it is inquired while the
            // first is sent fresh.
            AgentService.SetInvoiceStatus(Db.Load(3000000001502).Id, "", "r1", InvoiceSendStatus.Sent, "");
            Db.SentMinutesAgo(16);
            var listener = new HttpListener();
            listener.Prefixes.Add(ConfigurationManager.AppSettings["TaxURL"]);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    // The sync path gets hasError with no details, and every other path gets a
                    // failed status with no message.
                    var reply = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/api/invoices/sync" ? "{\"hasError\":true}" : "[{\"status\":\"failed\"}]");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
            try
            {
                SyncingInvoicesTests.Sync(2);
            }
            finally
            {
                // Closing in finally releases the URL even when Sync's assert fails.
                listener.Close();
            }

            Assert.Equal((byte)InvoiceSendStatus.Failed, Db.Load(3000000001501).Status);
            Assert.Equal((byte)InvoiceSendStatus.Unsuccessfully, Db.Load(3000000001502).Status);
        }
    }
}
