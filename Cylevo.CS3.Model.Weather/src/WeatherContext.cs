/*
 * Entity Framework context for meteo data and providers. Its SaveChanges rethrows validation
 * failures with every property error message joined into the exception text.
 */
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;

namespace Cylevo.CS3.Model.Weather
{
	public class WeatherContext : DbContext
	{
		public WeatherContext(string connectionString) : base(connectionString) { }

		public DbSet<MeteoData> MeteoDataTable { get; set; }

		public DbSet<Provider> Providers { get; set; }

		public override int SaveChanges()
		{
			try
			{
				return base.SaveChanges();
			}
			catch (DbEntityValidationException ex)
			{
				var errorMessages = ex.EntityValidationErrors
						.SelectMany(x => x.ValidationErrors)
						.Select(x => x.ErrorMessage);

				var fullErrorMessage = string.Join("; ", errorMessages);

				// The original entity errors are passed on, so callers can still inspect them per
				// entity.
				throw new DbEntityValidationException(ex.Message + " Ошибки валидации: " + fullErrorMessage, ex.EntityValidationErrors);
			}
		}
	}
}
