using System.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Modian.Tax.Model
{
    public class agentEntities : DbContext
    {
        public DbSet<AgentInvoice> AgentInvoices { get; set; }
        public DbSet<SepandSetting> SepandSettings { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["agentEntities"].ConnectionString);
        }
    }
}
