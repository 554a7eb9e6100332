/*
 * Sets a resource amount to the number of units needed to finish an operation of a given volume
 * within a given duration. The result uses the resource type's productivity and its volume/time
 * units.
 */
using System;
using System.Text.RegularExpressions;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Engine.ForestFire
{
	public static class ResourceAmountExtensions
	{
		public static void CalcAmounfByProductivity(this ResourceAmount resourceAmount, double amountOperation, TimeSpan durationOperation)
		{
			double timeAmount = 0;
			// Type must be a ProductiveResourceType, or the cast throws.
			var productiveResourceType = (ProductiveResourceType)resourceAmount.Type;

			// Выделяем единицы измерения объёма (volumeUnit) и времени (timeUnit)
			var rx = new Regex(@"(?<VolumeUnit>\w*)[/](?<TimeUnit>\w*)", RegexOptions.IgnoreCase);
			var mc = rx.Match(productiveResourceType.ProductivityUnits);

			var timeUnit = mc.Groups["TimeUnit"].Value;
			// An unlisted time unit leaves timeAmount at 0.
			switch (timeUnit)
			{
				case "c":
					timeAmount = durationOperation.TotalSeconds;
					break;
				case "мин":
					timeAmount = durationOperation.TotalMinutes;
					break;
				case "ч":
					timeAmount = durationOperation.TotalHours;
					break;
			}

			// Amount changes only when productivity is positive. Otherwise it keeps its previous
			// value.
			var volumeUnit = mc.Groups["VolumeUnit"].Value;

			// Cчитаем необходимое кол-во ресурса с учётом его производительности

			if (productiveResourceType.Productivity != null && productiveResourceType.Productivity > 0)
			{
				var volume = productiveResourceType.Productivity.Value;
				
				// Kilometres are scaled to metres and hectares to square metres, and other units
				// keep the raw productivity. Example: 2 км/ч with amount 5000 over 2 h gives
				// ceil(5000 / (2000 × 2)) = 2.
				switch (volumeUnit)
				{
					case "км":
						volume *= 1000;
						break;
					case "га":
						volume *= 10000;
						break;
				}

				resourceAmount.Amount = Math.Ceiling(amountOperation / (volume * timeAmount));
			}
		}
	}
}
