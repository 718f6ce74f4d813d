using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using Modian.Tax.DAL;
using Modian.Tax.Model;

namespace Modian.Tax.Examples
{
    /// <summary>
    /// Stores the rows of a CSV file of Sepand invoice lines (the columns of Facture, one invoice's
    /// rows adjacent) as agent invoices, and prints their numbers.
    /// Usage: mono SepandImportExample.exe &lt;Sepand database id&gt; &lt;file.csv&gt;
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                var sepandDatabaseId = int.Parse(args[0]);
                if (!AgentService.GetSettings().Any(s => s.Id == sepandDatabaseId))
                {
                    Console.WriteLine($"No SepandSettings row has the id {sepandDatabaseId}");
                    return 1;
                }
                var factures = File.ReadAllLines(args[1]).Skip(1).Select(ReadFacture).ToList();
                AgentService.SetSepandFakeId(factures, AgentService.LastSepandFakeId(sepandDatabaseId));
                AgentService.InsertFactureAgents(factures, sepandDatabaseId, ConfigurationManager.AppSettings["SellerEconomicNumber"]);
                foreach (var fakeId in factures.Select(f => f.FakeId).Distinct())
                {
                    Console.WriteLine("Stored invoice " + AgentService.ConvertIdToAgentId(fakeId, sepandDatabaseId));
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }

        private static Facture ReadFacture(string line)
        {
            var c = line.Split(',');
            return new Facture
            {
                Id = int.Parse(c[0]),
                CreatedOn = DateTime.Parse(c[1], CultureInfo.InvariantCulture),
                PayOffDate = c[2] == "" ? (DateTime?)null : DateTime.Parse(c[2], CultureInfo.InvariantCulture),
                EconomicalNumber = c[3],
                WareTaxId = c[4],
                WareName = c[5],
                WareQuantity = decimal.Parse(c[6], CultureInfo.InvariantCulture),
                WareBasePrice = decimal.Parse(c[7], CultureInfo.InvariantCulture),
                DiscountPrice = c[8] == "" ? (decimal?)null : decimal.Parse(c[8], CultureInfo.InvariantCulture),
                TaxPercent = decimal.Parse(c[9], CultureInfo.InvariantCulture),
            };
        }
    }
}
