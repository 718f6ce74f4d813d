/*
 * Runs a background loop that pushes locally stored invoices to a tax web API and then polls that
 * API for their final result. StartSyncing starts a task that, every three seconds, sends one
 * pending invoice and then inquires about one invoice awaiting its result; StopSyncing cancels
 * that loop and waits for it. Each step reads an invoice through AgentService, calls the API with
 * values from appSettings, writes the new status back through AgentService and raises
 * InvoiceStatusChanged with the updated invoice. Progress text goes out through ProcessChanged1
 * and ProcessChanged2, and errors inside a step are logged without ending the loop.
 */
using System;
using System.Collections.Generic;
using Modian.Tax.DAL;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Modian.Tax.Eunms;
using Modian.Tax.Log;
using Modian.Tax.UI.ViewModels;
using Newtonsoft.Json;
using System.Configuration;
using System.Linq;

namespace Modian.Tax.UI.Services
{
    public class SyncingInvoices
    {
        #region Events      
        /// <summary>
        /// Raised with a null sender on the syncing task's thread, not on the thread that called
        /// StartSyncing.
        /// </summary>
        public event EventHandler<InvoiceStatusEventArgs> InvoiceStatusChanged;
        /// <summary>
        /// Carries a message when an invoice has been picked up for sending or inquiry.
        /// </summary>
        public event EventHandler<string> ProcessChanged1;
        /// <summary>
        /// Carries the idle messages for when nothing is queued, plus the text of any exception
        /// caught in a step.
        /// </summary>
        public event EventHandler<string> ProcessChanged2;

        #endregion
        /// <summary>
        /// _task and _cancel are replaced on each StartSyncing call, so StopSyncing acts only on
        /// the most recent loop.
        /// </summary>
        private Task _task;
        private CancellationTokenSource _cancel;
        public void StartSyncing()
        {
            _cancel = new CancellationTokenSource();
            // The loop checks _cancel's token itself, so a stop request takes effect only between
            // iterations.
            _task = new Task(() =>
                    {
                        Syncing();
                    },
                    _cancel.Token);

            _task.Start();
        }

        /// <summary>
        /// Blocks the caller until the current iteration ends, which can take the three-second
        /// sleep plus both HTTP calls.
        /// </summary>
        public void StopSyncing()
        {         
            _cancel?.Cancel();
            _task?.Wait();
        }

        private void Syncing()
        {
            while (!_cancel.IsCancellationRequested)
            {
                // The pause comes before the work, so the first send happens about three seconds
                // after StartSyncing.
                Thread.Sleep(3000);
                SyncNotSendInvoice();
                InquerySentInvoice();
            }
        }

        /// <summary>
        /// Sends at most one invoice per call. Any exception, such as a missing setting, a network
        /// failure or an unreadable body, is caught at the end, reported through ProcessChanged2
        /// and logged, and the loop carries on.
        /// </summary>
        private void SyncNotSendInvoice()
        {
            try
            {
                var invoice = AgentService.GetNotSendInvoice();
                if (invoice == null)
                {
                    OnProcessChanged2("درحال حاضر فاکتوری برای ارسال وجود ندارد");
                    return;
                }
                var result = ConvertModel.ConvertModelToViewModel(invoice);
                // The exact request body is written to the JSON log before the call is made.
                LogToFile.LogJson(JsonConvert.SerializeObject(result));
                OnProcessChanged1($"فاکتور به شماره {invoice.inno} و به شماره فاکتور آرتان {invoice.SepandId} جهت ارسال دریافت شد");

                using (var client = new HttpClient())
                {

                    // The base address, bearer key and X-OrgId header all come from appSettings; a
                    // missing TaxURL makes the Uri constructor throw into the catch below.
                    client.BaseAddress = new Uri(ConfigurationManager.AppSettings["TaxURL"]);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",ConfigurationManager.AppSettings["APIKey"]);
                    client.DefaultRequestHeaders.Add("X-OrgId", ConfigurationManager.AppSettings["SellerEconomicNumber"]);

                    
                    var responseTask = client.PostAsJsonAsync("/api/invoices/sync", result);
                    // Wait and Result block this worker thread until the reply has been read, and
                    // failures arrive at the catch wrapped in an AggregateException.
                    responseTask.Wait();

                    var responseMessage = responseTask.Result;

                    var response = responseMessage.Content.ReadAsAsync<ResponseViewModel>().Result;

                    // A body that deserializes to null is turned into an exception carrying the
                    // reason phrase and status code, so it reaches the catch as an error message.
                    if (response == null)
                    {
                        throw new Exception($"{responseMessage?.ReasonPhrase} - {responseMessage?.StatusCode}");
                    }

                    // An HTTP success with hasError false is the only path to FirstSend; an HTTP
                    // success that reports errors and any non-success status both record Failed
                    // with the joined detail text.
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        if (response.hasError == false)
                        {
                            AgentService.SetInvoiceStatus(invoice.Id, response.taxId, response.referenceNumber,
                                       InvoiceSendStatus.FirstSend, "");
                            // The in-memory invoice is updated to match what was stored, so event
                            // handlers see the new status without reloading it.
                            invoice.taxId = response.taxId;
                            invoice.referenceNumber = response.referenceNumber;
                            invoice.Status = (byte)InvoiceSendStatus.FirstSend;
                        }
                        else
                        {
                            // A reply with no details joins to an empty message.
                            var message = string.Join(" - ", response.details?.Select(d => d.message + d.invoicePart) ?? new string[0]);
                            AgentService.SetInvoiceStatus(invoice.Id, response.taxId, response.referenceNumber,
                                InvoiceSendStatus.Failed, message);
                            invoice.taxId = response.taxId;
                            invoice.referenceNumber = response.referenceNumber;
                            invoice.Status = (byte)InvoiceSendStatus.Failed;
                            invoice.ErrorMessage = message;
                        }
                    }
                    else
                    {
                        // Details with message "A" and invoicePart "B", then message "C" and
                        // invoicePart "D", join to "AB - CD".
                        var message = string.Join(" - ", response.details?.Select(d => d.message + d.invoicePart) ?? new string[0]);
                        AgentService.SetInvoiceStatus(invoice.Id, response.taxId, response.referenceNumber,
                            InvoiceSendStatus.Failed, message);
                        invoice.taxId = response.taxId;
                        invoice.referenceNumber = response.referenceNumber;
                        invoice.Status = (byte)InvoiceSendStatus.Failed;
                        invoice.ErrorMessage = message;
                    }



                    // Raised for every reply that was read, whether the invoice succeeded or
                    // failed.
                    OnInvoiceStatusChanged(new InvoiceStatusEventArgs()
                    {
                        Invoice = invoice
                    });

                }
            }
            catch (Exception e)
            {
                OnProcessChanged2("ارسال این فاکتور با خطای غیر منتظره مواجه شد " + e.Message);
                LogToFile.Log(e.ToString());
            }
        }

        /// <summary>
        /// Asks the API for the final result of one invoice, looked up by its referenceNumber,
        /// which is sent as a one-element list.
        /// </summary>
        private void InquerySentInvoice()
        {
            try
            {
                var invoice = AgentService.GetWaitForFinalResultInvoice();
                if (invoice == null)
                {
                    OnProcessChanged2("درحال حاضر فاکتوری برای استعلام نهایی از سامانه مودیان وجود ندارد");
                    return;
                }
                OnProcessChanged1($"فاکتور به شماره {invoice.inno} و به شماره فاکتور آرتان {invoice.SepandId} جهت استعلام نهایی از سامانه مودیان دریافت شد");

                using (var client = new HttpClient())
                {

                    client.BaseAddress = new Uri(ConfigurationManager.AppSettings["TaxURL"]);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ConfigurationManager.AppSettings["APIKey"]);
                    client.DefaultRequestHeaders.Add("X-OrgId", ConfigurationManager.AppSettings["SellerEconomicNumber"]);


                    var responseTask = client.PostAsJsonAsync("/api/inquiry/byReferenceId", new List<string>() { invoice.referenceNumber });
                    responseTask.Wait();

                    var responseMessage = responseTask.Result;

                    var response =
                        responseMessage.Content.ReadAsAsync<List<ResponseInquiryViewModel>>()
                            .Result;

                    if (response == null)
                    {
                        throw new Exception(responseMessage?.ReasonPhrase + " - " + responseMessage?.StatusCode);
                    }

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        // Only the first reply entry is read, and an empty list makes First throw,
                        // which the catch reports. Status matching ignores case, so "Success" and
                        // "SUCCESS" both count.
                        if (response.First().status?.ToLower() == "success")
                        {
                            AgentService.SetInvoiceStatus(invoice.Id, "", "",
                                InvoiceSendStatus.SuccessSend, "");
                            invoice.Status = (byte)InvoiceSendStatus.SuccessSend;
                        }
                        else if (response.First().status?.ToLower() == "failed")
                        {
                            var message = string.Join(" - ", response.First().data?.error?.Select(d => d.message) ?? new string[0]);
                            AgentService.SetInvoiceStatus(invoice.Id, "", "",
                                InvoiceSendStatus.Unsuccessfully, message);
                            invoice.Status = (byte)InvoiceSendStatus.Unsuccessfully;
                            invoice.ErrorMessage = message;
                        }
                        else if (response.First().status?.ToLower() == "pending")
                        {
                            // Pending passes a null status to SetInvoiceStatus and leaves the
                            // in-memory invoice unchanged.
                            AgentService.SetInvoiceStatus(invoice.Id, "", "", null, "");
                        }

                    }
                    else
                    {
                        // On a non-success HTTP status only failed and pending are acted on; a
                        // success status in the body is ignored here.
                        if (response.First().status?.ToLower() == "failed")
                        {
                            var message = string.Join(" - ", response.First().data?.error?.Select(d => d.message) ?? new string[0]);
                            AgentService.SetInvoiceStatus(invoice.Id, "", "",
                                InvoiceSendStatus.Unsuccessfully, message);
                            invoice.Status = (byte)InvoiceSendStatus.Unsuccessfully;
                            invoice.ErrorMessage = message;
                        }
                        else if (response.First().status?.ToLower() == "pending")
                        {
                            AgentService.SetInvoiceStatus(invoice.Id, "", "", null, "");
                        }
                    }

                    // Raised even when the status matched none of the branches, in which case the
                    // invoice is passed on unchanged.
                    OnInvoiceStatusChanged(new InvoiceStatusEventArgs()
                    {
                        Invoice = invoice
                    });

                }
            }
            catch (Exception e)
            {
                OnProcessChanged2("استعلام نهایی این فاکتور با خطای غیر منتظره مواجه شد " + e.Message);
                LogToFile.Log(e.ToString());
            }
        }

        private void OnInvoiceStatusChanged(InvoiceStatusEventArgs e)
        {
            InvoiceStatusChanged?.Invoke(null, e);
        }

        private void OnProcessChanged1(string message)
        {
            ProcessChanged1?.Invoke(null, message);
        }
        private void OnProcessChanged2(string message)
        {
            ProcessChanged2?.Invoke(null, message);
        }

    }
}
