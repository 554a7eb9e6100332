/*
 * An Entity Framework context whose only set is Hotspots. The empty OnModelCreating leaves the
 * model to the annotations on Hotspot and the framework's conventions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Cylevo.CS3.Model.ForestFire
{
    public class HotspotEntities : DbContext
    {
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
        }

        public DbSet<Hotspot> Hotspots { get; set; }
    }
}
