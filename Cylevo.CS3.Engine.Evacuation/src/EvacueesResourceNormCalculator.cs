/*
 * Computes the total supplies an evacuated group needs, using norm tables embedded in the
 * assembly. CalculateEvacueesResourceNorm splits the head count into babies, females and males and
 * picks a season from the middle of the evacuation. For each table it loads the rows, turns each
 * unit into a period and a per-person amount, and scales every norm by people and duration into
 * one shared list. Food skips babies, and clothing is filtered by season and split by sex. A final
 * pass rescales large mass units and rounds the amounts before the list is returned.
 */
namespace Cylevo.CS3.Engine.Evacuation
{
    using Cylevo.CS3.Engine.Evacuation.Utils;
    using Cylevo.CS3.Model.Evacuation;
    using Cylevo.CS3.Model.Operations;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class EvacueesResourceNormCalculator
    {
        /// <summary>
        /// Length of the period a per-month norm covers, so a 45-day evacuation counts as 1.5
        /// months.
        /// </summary>
        private const int DAYS_PER_MONTH = 30;

        /// <summary>
        /// Season names returned by _GetSeason; a clothing row is used only when its category
        /// contains one of them.
        /// </summary>
        private const string WINTER_SEASON = "зима";
        private const string SPRING_SEASON = "весна";
        private const string SUMMER_SEASON = "лето";
        private const string AUTUMN_SEASON = "осень";

        public EvacueesResourceNormResult CalculateEvacueesResourceNorm(EvacueesResourceNormInputData inputData)
        {
            int numEvacuees = inputData.NumEvacuees;
            // Math.Round rounds halves to even, so 50 evacuees with BabyRatio 0.05 gives 2.5,
            // which becomes 2. With 1000 evacuees and FemaleRatio 0.52 there are 520 females and
            // 480 males. Males are the remainder, so the two counts always add up to NumEvacuees.
            int numBabies = (int)Math.Round(numEvacuees * inputData.BabyRatio);
            int numFemales = (int)Math.Round(inputData.FemaleRatio * numEvacuees);
            int numMales = numEvacuees - numFemales;

            string season = _GetSeason(inputData.EvacuationDate, inputData.EvacuationDuration);

            List<ResourceNorm> resources = new List<ResourceNorm>();

            ResourceNorm[] essentialNorms = _LoadResourceNormTable("EssentialNorm.txt");
            _PrepareNormUnits(essentialNorms);
            _AccumulateNorms(resources, essentialNorms, numEvacuees, inputData.EvacuationDuration);

            ResourceNorm[] foodNorms = _LoadResourceNormTable("FoodNorm.txt");
            // Food norms written without a period suffix are taken as daily amounts. In the other
            // tables such norms get no period, so they count once whatever the duration.
            _PrepareNormUnits(foodNorms, TimeSpan.FromDays(1));
            // Babies are left out of the food head count only; the essential, water and
            // accommodation tables use all evacuees.
            _AccumulateNorms(resources, foodNorms, numEvacuees - numBabies, inputData.EvacuationDuration);

            ResourceNorm[] waterNorms = _LoadResourceNormTable("WaterNorm.txt");
            _PrepareNormUnits(waterNorms);
            _AccumulateNorms(resources, waterNorms, numEvacuees, inputData.EvacuationDuration);

            ResourceNorm[] accamodationNorms = _LoadResourceNormTable("AccamodationNorm.txt");
            _PrepareNormUnits(accamodationNorms);
            _AccumulateNorms(resources, accamodationNorms, numEvacuees, inputData.EvacuationDuration);

            ResourceNorm[] clothesNorms = _LoadResourceNormTable("СlothesNorm.txt");
            _PrepareNormUnits(clothesNorms);
            // A clothing row applies only when its category contains both the season name and a
            // sex marker. Rows with the marker paired with numMales are multiplied by the male
            // count, the others by the female count, and rows matching neither are dropped.
            _AccumulateNorms(resources, clothesNorms.Where(norm => norm.Type.Category.Contains(season) && norm.Type.Category.Contains("муж")), numMales, inputData.EvacuationDuration);
            _AccumulateNorms(resources, clothesNorms.Where(norm => norm.Type.Category.Contains(season) && norm.Type.Category.Contains("жен")), numFemales, inputData.EvacuationDuration);

            // Runs after every table is accumulated, so unit conversion and rounding see the final
            // scaled totals.
            _OptimizeUnits(resources);

            EvacueesResourceNormResult outputData = new EvacueesResourceNormResult()
            {
                NumEvacuees = numEvacuees,
                EvacuationDuration = inputData.EvacuationDuration,
                NumBabies = numBabies,
                Resources = resources.ToArray()
            };

            return outputData;
        }

        /// <summary>
        /// Table names are resolved under a Tables folder of the embedded resources, and the stream
        /// is disposed once parsing finishes.
        /// </summary>
        private ResourceNorm[] _LoadResourceNormTable(string tableName)
        {
            using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + tableName))
            {
                return _LoadResourceNormTable(stream);
            }
        }

        /// <summary>
        /// Parses a text table line by line. A line in square brackets sets the category for the
        /// norm lines after it, until the next bracket line. A norm line holds a name, at least two
        /// whitespace characters, the units, more whitespace and an amount, which is either one
        /// number or "min/max". Blank lines and lines starting with "#" are skipped, and any other
        /// line throws with the line text.
        /// </summary>
        private ResourceNorm[] _LoadResourceNormTable(Stream stream)
        {
            List<ResourceNorm> resources = new List<ResourceNorm>();
            Regex categoryRegex = new Regex(@"^\s*\[(?<Category>.*)\]\s*$");
            // Name needs at least two characters, while units may be one. Name is greedy, so it
            // ends at the last gap of two or more whitespace characters that still leaves room for
            // the units and the amount.
            Regex normRegex = new Regex(@"^\s*(?<Name>\S.*\S)\s+\s(?<Units>\S.*\S|\S)\s+(?<Amount>\S+)\s*$");
            Regex rangeRegex = new Regex(@"^(?<Minimum>\S+)\/(?<Maximum>\S+)$");
            string currentCategory = null;
            StreamReader streamReader = new StreamReader(stream);
            string line;
            while ((line = streamReader.ReadLine()) != null)
            {
                if (normRegex.IsMatch(line))
                {
                    Match match = normRegex.Match(line);
                    ResourceNorm resourceNorm = new ResourceNorm()
                    {
                        Type = new ResourceType()
                        {
                            Name = match.Groups["Name"].Value,
                            Units = match.Groups["Units"].Value,
                            Category = currentCategory
                        }
                    };
                    string amount = match.Groups["Amount"].Value;
                    var rangeMatch = rangeRegex.Match(amount);
                    if (rangeMatch.Success)
                    {
                        resourceNorm.Minimum = _ParseDouble(rangeMatch.Groups["Minimum"].Value);
                        resourceNorm.Maximum = _ParseDouble(rangeMatch.Groups["Maximum"].Value);
                        // A range written with the high value first is rejected.
                        if (resourceNorm.Minimum > resourceNorm.Maximum)
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        // A single amount becomes a zero-width range, so later code can treat
                        // every norm as a min/max pair.
                        resourceNorm.Minimum = _ParseDouble(amount);
                        resourceNorm.Maximum = resourceNorm.Minimum;
                    }
                    resources.Add(resourceNorm);
                }
                else if (categoryRegex.IsMatch(line))
                {
                    Match match = categoryRegex.Match(line);
                    currentCategory = match.Groups["Category"].Value;
                }
                else if (line.Trim() != "" && !line.StartsWith("#"))
                {
                    throw new Exception("Ошибка в строке таблицы норм ресурсов: " + line);
                }
            }
            return resources.ToArray();
        }

        /// <summary>
        /// Parses with the invariant culture, so tables use a dot as decimal separator whatever the
        /// machine's locale.
        /// </summary>
        private double _ParseDouble(string str)
        {
            return double.Parse(str, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Strips one period or per-person marker from each norm's units and sets Period to match.
        /// Patterns are tried in order and only the first match applies, so a unit with two
        /// suffixes keeps the inner one.
        /// </summary>
        private void _PrepareNormUnits(ResourceNorm[] norms, TimeSpan? period = null)
        {
            Regex monthRegex = new Regex(@"^(?<Units>.+)\/мес$");
            Regex daysRegex = new Regex(@"^(?<Units>.+)\/сут$");
            Regex peopleRegex = new Regex(@"^(?<Units>.+)\/чел$");
            // Inverse norms give people per unit. Taking reciprocals and swapping the ends turns
            // them into units per person: 10/20 people per unit becomes 0.05 to 0.1 units per
            // person.
            Regex peopleInverseRegex = new Regex(@"^чел\/(?<Units>.+)$");
            // A trailing asterisk marks a one-time amount. The marker is removed and no period is
            // set, so the amount is not multiplied by duration.
            Regex atOnceRegex = new Regex(@"^(?<Units>.+)\*$");
            foreach (var resourceNorm in norms)
            {
                if (monthRegex.IsMatch(resourceNorm.Units))
                {
                    var match = monthRegex.Match(resourceNorm.Units);
                    string units = match.Groups["Units"].Value;
                    resourceNorm.Units = units;
                    resourceNorm.Period = TimeSpan.FromDays(DAYS_PER_MONTH);
                }
                else if (daysRegex.IsMatch(resourceNorm.Units))
                {
                    var match = daysRegex.Match(resourceNorm.Units);
                    string units = match.Groups["Units"].Value;
                    resourceNorm.Units = units;
                    resourceNorm.Period = TimeSpan.FromDays(1);
                }
                else if (peopleRegex.IsMatch(resourceNorm.Units))
                {
                    var match = peopleRegex.Match(resourceNorm.Units);
                    string units = match.Groups["Units"].Value;
                    resourceNorm.Units = units;
                }
                else if (peopleInverseRegex.IsMatch(resourceNorm.Units))
                {
                    var match = peopleInverseRegex.Match(resourceNorm.Units);
                    string units = match.Groups["Units"].Value;
                    resourceNorm.Units = units;
                    double minimum = 1.0 / resourceNorm.Maximum;
                    double maximum = 1.0 / resourceNorm.Minimum;
                    resourceNorm.Minimum = minimum;
                    resourceNorm.Maximum = maximum;
                }
                else if (atOnceRegex.IsMatch(resourceNorm.Units))
                {
                    var match = atOnceRegex.Match(resourceNorm.Units);
                    string units = match.Groups["Units"].Value;
                    resourceNorm.Units = units;
                }
                else if (period != null)
                {
                    resourceNorm.Period = period.Value;
                }
            }
        }

        /// <summary>
        /// Appends one scaled entry per norm to resources; the source norms themselves are not
        /// modified.
        /// </summary>
        private void _AccumulateNorms(List<ResourceNorm> resources, IEnumerable<ResourceNorm> norms, int numEvacuees, TimeSpan evacuationDuration)
        {
            foreach (var norm in norms)
            {
                double evacuationFactor;
                // An evacuation no longer than the norm's period still counts one full period. The
                // amount is scaled up only when the evacuation outlasts the period.
                if (norm.Period == null)
                {
                    evacuationFactor = 1.0;
                }
                else if (evacuationDuration > norm.Period)
                {
                    // Example: 0.5 per day over 10 days for 7 evacuees gives factor 10 and 0.5 ×
                    // 10 × 7 = 35. A monthly norm of 2 over 45 days gives factor 1.5.
                    evacuationFactor = evacuationDuration.TotalDays / norm.Period.Value.TotalDays;
                }
                else
                {
                    evacuationFactor = 1.0;
                }
                // Totals are rounded up to whole units here, before _OptimizeUnits rescales them.
                // The new entry shares the norm's Type and leaves Period unset.
                resources.Add(new ResourceNorm()
                {
                    Type = norm.Type,
                    Units = norm.Units,
                    Minimum = Math.Ceiling(norm.Minimum * evacuationFactor * numEvacuees),
                    Maximum = Math.Ceiling(norm.Maximum * evacuationFactor * numEvacuees),
                });
            }
        }

        /// <summary>
        /// The season comes from the month of the evacuation's midpoint. Starting 20 November for
        /// 30 days puts the midpoint on 5 December, which is winter.
        /// </summary>
        private string _GetSeason(DateTime startDate, TimeSpan duration)
        {
            DateTime middleDate = startDate + TimeSpan.FromDays(duration.TotalDays * 0.5);
            switch (middleDate.Month)
            {
                case 1:
                case 2:
                case 12:
                    return WINTER_SEASON;
                case 3:
                case 4:
                case 5:
                    return SPRING_SEASON;
                case 6:
                case 7:
                case 8:
                    return SUMMER_SEASON;
                case 9:
                case 10:
                case 11:
                    return AUTUMN_SEASON;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// The checks run in sequence, so one pass can go from г straight to т. For example,
        /// 2,500,000 г becomes 2,500 кг and then 2.5 т, while 1,500 г stops at 1.5 кг.
        /// </summary>
        private void _OptimizeUnits(List<ResourceNorm> resources)
        {
            foreach (var resource in resources)
            {
                if (resource.Units == "г" && resource.Maximum > 1000)
                {
                    resource.Units = "кг";
                    resource.Minimum /= 1000.0;
                    resource.Maximum /= 1000.0;
                }
                if (resource.Units == "кг" && resource.Maximum > 2000)
                {
                    resource.Units = "т";
                    resource.Minimum /= 1000.0;
                    resource.Maximum /= 1000.0;
                }
                if (resource.Units == "кг у.т." && resource.Maximum > 2000)
                {
                    resource.Units = "т у.т.";
                    resource.Minimum /= 1000.0;
                    resource.Maximum /= 1000.0;
                }
                // Amounts above 5 are rounded up to whole numbers and smaller ones up to one
                // decimal, so 5.2 becomes 6 and 0.43 becomes 0.5. Minimum and Maximum are rounded
                // independently.
                if (resource.Minimum > 5)
                {
                    resource.Minimum = Math.Ceiling(resource.Minimum);
                }
                else
                {
                    resource.Minimum = Math.Ceiling(resource.Minimum * 10.0) / 10.0;
                }
                if (resource.Maximum > 5)
                {
                    resource.Maximum = Math.Ceiling(resource.Maximum);
                }
                else
                {
                    resource.Maximum = Math.Ceiling(resource.Maximum * 10.0) / 10.0;
                }
            }
        }
    }
}
