// A stand-in for the tax service, which can't be reached here; not the real service. It checks each
// invoice sent to /api/invoices/sync, answers it with a taxId and a referenceNumber, keeps what it
// accepted in memory and answers /api/inquiry/byReferenceId from that.
// Usage: mono TaxServiceStub.exe <listener prefix, e.g. http://127.0.0.1:58080/> <seconds an invoice stays pending>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Modian.Tax.Stub
{
    internal static class Program
    {
        private static readonly Dictionary<string, Tuple<DateTime, JArray>> Accepted = new Dictionary<string, Tuple<DateTime, JArray>>();
        private static readonly HashSet<string> RequestIds = new HashSet<string>();
        private static TimeSpan _pending;

        private static void Main(string[] args)
        {
            _pending = TimeSpan.FromSeconds(double.Parse(args[1], CultureInfo.InvariantCulture));
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Tax service stand-in listening on " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                JToken reply = null;
                context.Response.StatusCode = 200;
                try
                {
                    if (request.Headers["Authorization"] != "Bearer " + ConfigurationManager.AppSettings["APIKey"])
                        context.Response.StatusCode = 401;
                    else if (request.Url.AbsolutePath == "/api/invoices/sync")
                        reply = Sync((JObject)Read(request), request.Headers["X-OrgId"]);
                    else if (request.Url.AbsolutePath == "/api/inquiry/byReferenceId")
                        reply = Inquiry((JArray)Read(request));
                    else
                        context.Response.StatusCode = 404;
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 400;
                    reply = new JObject { ["hasError"] = true, ["details"] = new JArray(Detail(e.Message, "")) };
                }
                if (reply != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        private static JToken Read(HttpListenerRequest request)
        {
            using (var reader = new JsonTextReader(new StreamReader(request.InputStream)) { FloatParseHandling = FloatParseHandling.Decimal })
                return JToken.ReadFrom(reader);
        }

        private static JObject Detail(string message, string invoicePart)
        {
            return new JObject { ["message"] = message, ["invoicePart"] = invoicePart };
        }

        private static bool Has(JToken token)
        {
            return token != null && token.Type != JTokenType.Null;
        }

        private static decimal Amount(JToken token, string name)
        {
            return (decimal?)token[name] ?? 0;
        }

        private static JObject Sync(JObject invoice, string orgId)
        {
            var header = (JObject)invoice["header"];
            var lines = invoice["body"] as JArray ?? new JArray();
            var details = new JArray();
            Action<bool, string, string> check = (ok, message, part) => { if (!ok) details.Add(Detail(message, part)); };
            check((string)header["tins"] == orgId, "tins is not X-OrgId", "header.tins");
            check(Has(header["inno"]), "inno is missing", "header.inno");
            check(Has(header["indatim"]), "indatim is missing", "header.indatim");
            check(lines.Count > 0, "the invoice has no line", "body");
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                check(Amount(line, "prdis") == Amount(line, "am") * Amount(line, "fee"), "prdis is not am * fee", $"body[{i}].prdis");
                check(Amount(line, "adis") == Amount(line, "prdis") - Amount(line, "dis"), "adis is not prdis - dis", $"body[{i}].adis");
                check(Amount(line, "tsstam") == Amount(line, "adis") + Amount(line, "vam"), "tsstam is not adis + vam", $"body[{i}].tsstam");
            }
            foreach (var total in new[] { "tprdis prdis", "tdis dis", "tadis adis", "tvam vam", "tbill tsstam" }.Select(t => t.Split(' ')))
            {
                check(Amount(header, total[0]) == lines.Sum(l => Amount(l, total[1])), $"{total[0]} is not the sum of {total[1]}", "header." + total[0]);
            }
            check((int?)header["inty"] != 1 || Has(header["tinb"]), "inty 1 needs tinb", "header.tinb");
            check(!RequestIds.Contains((string)invoice["id"]), "this id was accepted before", "id");
            if (details.Count > 0)
                return new JObject { ["hasError"] = true, ["details"] = details };

            RequestIds.Add((string)invoice["id"]);
            var referenceNumber = Guid.NewGuid().ToString();
            Accepted[referenceNumber] = Tuple.Create(DateTime.Now, lines);
            return new JObject { ["hasError"] = false, ["taxId"] = $"{header["tins"]}-{header["inno"]}", ["referenceNumber"] = referenceNumber, ["details"] = details };
        }

        private static JArray Inquiry(JArray referenceNumbers)
        {
            var reply = new JArray();
            foreach (string referenceNumber in referenceNumbers)
            {
                Tuple<DateTime, JArray> sent;
                var errors = new JArray();
                var status = "failed";
                if (!Accepted.TryGetValue(referenceNumber, out sent))
                    errors.Add(new JObject { ["message"] = "unknown referenceNumber" });
                else if (DateTime.Now - sent.Item1 < _pending)
                    status = "pending";
                else
                {
                    foreach (var line in sent.Item2.Where(l => !Regex.IsMatch((string)l["sstid"] ?? "", @"^\d{13}$")))
                        errors.Add(new JObject { ["message"] = $"sstid {line["sstid"]} is not 13 digits" });
                    if (errors.Count == 0)
                        status = "success";
                }
                reply.Add(new JObject { ["referenceNumber"] = referenceNumber, ["status"] = status, ["data"] = new JObject { ["error"] = errors } });
            }
            return reply;
        }
    }
}
