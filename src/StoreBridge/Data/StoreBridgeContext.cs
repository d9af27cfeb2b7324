/*
 * Entity Framework context for item records, connecting through the configured connection string
 * named StoreBridgeContext.
 */
using StoreBridge.Models;
using System.Data.Entity;
using System.Web;


namespace StoreBridge.Data
{
    public class StoreBridgeContext: DbContext
    {
        public StoreBridgeContext() : base("name=StoreBridgeContext")
        {
        }
        public DbSet<ItemModel> ItemModels { get; set; }
    }
   

}
