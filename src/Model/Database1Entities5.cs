/*
 * Entity Framework context that reads the connection string named Database1Entities5 and exposes
 * patients, test rows, tests and users as queryable sets.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Web;

namespace Web_Project.Model
{
    public class Database1Entities5 : DbContext
    {
        public Database1Entities5()
            : base("name=Database1Entities5")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops the context from building its model by code-first convention;
            // the connection string's mapping must supply it.
            throw new UnintentionalCodeFirstException();
        }

        public DbSet<patient> patients { get; set; }
        public DbSet<Table> Tables { get; set; }
        public DbSet<test_table> test_table { get; set; }
        public DbSet<user> users { get; set; }
    }
}
