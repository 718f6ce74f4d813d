using System;
using System.Configuration;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Modian.Tax.DAL;
using Modian.Tax.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Modian.Tax.Tests
{
    /// <summary>
    /// The tests share the agent database of the README (PostgreSQL on 127.0.0.1:55432).
    /// </summary>
    internal static class Db
    {
        public const int SepandDatabaseId = 3;

        public static void Reset()
        {
            Execute("TRUNCATE \"AgentInvoices\", \"AgentInvoiceDetail\", \"SepandSettings\" RESTART IDENTITY");
        }

        public static void Execute(string sql, params object[] parameters)
        {
            using (var context = new agentEntities())
            {
                context.Database.ExecuteSqlRaw(sql, parameters);
            }
        }

        public static void AddSetting(int id, string path, string deliveryId)
        {
            Execute("INSERT INTO \"SepandSettings\" VALUES ({0}, {1}, {2})", id, path, deliveryId);
        }

        public static Facture Line(int id, string economicalNumber, string wareTaxId, decimal quantity, decimal price, decimal discount)
        {
            return new Facture { Id = id, CreatedOn = DateTime.Now, EconomicalNumber = economicalNumber, WareTaxId = wareTaxId, WareName = "کالا", WareQuantity = quantity, WareBasePrice = price, DiscountPrice = discount, TaxPercent = 10 };
        }

        public static void Import(params Facture[] rows)
        {
            AgentService.SetSepandFakeId(rows, AgentService.LastSepandFakeId(SepandDatabaseId));
            AgentService.InsertFactureAgents(rows, SepandDatabaseId, ConfigurationManager.AppSettings["SellerEconomicNumber"]);
        }

        public static AgentInvoice Load(long inno)
        {
            using (var context = new agentEntities())
            {
                return context.AgentInvoices.Include("AgentInvoiceDetails").Single(i => i.inno == inno);
            }
        }

        public static void SentMinutesAgo(int minutes)
        {
            Execute("UPDATE \"AgentInvoices\" SET \"LastSendDate\" = {0}", DateTime.Now.AddMinutes(-minutes));
        }
    }
}
