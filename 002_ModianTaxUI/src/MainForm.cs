using System;
using System.Windows.Forms;
using Modian.Tax.Eunms;
using Modian.Tax.UI.Extensions;
using Modian.Tax.UI.Services;

namespace Modian.Tax.UI
{
    /// <summary>
    /// Starts and stops the sending loop and shows what it reports. The loop raises its events on
    /// its own thread, so they are posted with BeginInvoke: StopSyncing waits for the loop on this
    /// thread, and Invoke would deadlock.
    /// </summary>
    public class MainForm : Form
    {
        private readonly SyncingInvoices _syncing = new SyncingInvoices();
        private readonly Button _start = new Button { Text = "شروع ارسال", AutoSize = true };
        private readonly Button _stop = new Button { Text = "توقف ارسال", AutoSize = true, Enabled = false };
        private readonly Label _process1 = new Label { Dock = DockStyle.Top, AutoSize = true };
        private readonly Label _process2 = new Label { Dock = DockStyle.Top, AutoSize = true };
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };

        public MainForm()
        {
            Text = "ارسال فاکتور به سامانه مودیان";
            Width = 900;
            Height = 500;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            foreach (var column in new[] { "inno", "taxId", "referenceNumber", "Status", "Date", "ErrorMessage" })
            {
                _grid.Columns.Add(column, column);
            }
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { _start, _stop });
            Controls.AddRange(new Control[] { _grid, _process2, _process1, buttons });

            _start.Click += (s, e) =>
            {
                _syncing.StartSyncing();
                _start.Enabled = false;
                _stop.Enabled = true;
            };
            _stop.Click += (s, e) =>
            {
                _syncing.StopSyncing();
                _start.Enabled = true;
                _stop.Enabled = false;
            };
            _syncing.ProcessChanged1 += (s, message) => BeginInvoke((Action)(() => _process1.Text = message));
            _syncing.ProcessChanged2 += (s, message) => BeginInvoke((Action)(() => _process2.Text = message));
            _syncing.InvoiceStatusChanged += (s, e) => BeginInvoke((Action)(() =>
            {
                var invoice = e.Invoice;
                _grid.Rows.Add(invoice.inno, invoice.taxId, invoice.referenceNumber, ((InvoiceSendStatus)invoice.Status).ToPersianInvoiceSendStatus(),
                    ((DateTime?)DateTime.Now).ToPersianDateTime(), invoice.ErrorMessage);
            }));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _syncing.StopSyncing();
            base.OnFormClosing(e);
        }
    }
}
