/*
 * Holds two fixed catalogues of shielding kinds: one for buildings and structures and one for
 * vehicles. Each entry pairs a display name with an attenuation coefficient. The class is a plain
 * List of RadiationShieldType with no members of its own, so callers enumerate the static lists or
 * pick entries from them. The two lists are separate objects and share no entries.
 */
using System.Collections.Generic;
using Cylevo.CS3.Model.ReactorDestruction;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    /// <summary>
    /// Справочник коэффициентов ослабления гамма-излучения зданиями и сооружениями (Instance) и
    /// транспортными средствами (Transport)
    /// </summary>
    public class RadiationShieldsCatalogue : List<RadiationShieldType>
    {
        /// <summary>
        /// Holds thirteen building entries, kept in the order written here rather than sorted by
        /// coefficient. Coefficients range from 1 for open terrain to 1000. The value 7 occurs
        /// twice, so a coefficient alone does not identify an entry.
        /// </summary>
        public static readonly RadiationShieldsCatalogue Instance = new RadiationShieldsCatalogue
        {
            new RadiationShieldType { Name = "Открытая местность", AttenuationCoefficient = 1 },
            new RadiationShieldType { Name = "Деревянный одноэтажный дом", AttenuationCoefficient = 2 },
            new RadiationShieldType { Name = "Подвал деревянного дома", AttenuationCoefficient = 7 },
            new RadiationShieldType { Name = "Каменный одноэтажный дом", AttenuationCoefficient = 10 },
            new RadiationShieldType { Name = "Подвал каменного одноэтажного дома", AttenuationCoefficient = 40 },
            new RadiationShieldType { Name = "Каменный двухэтажный дом", AttenuationCoefficient = 15 },
            new RadiationShieldType { Name = "Каменный трёхэтажный дом", AttenuationCoefficient = 20 },
            new RadiationShieldType { Name = "Каменный пятиэтажный дом", AttenuationCoefficient = 27 },
            new RadiationShieldType { Name = "Подвал многоэтажного дома", AttenuationCoefficient = 400 },
            new RadiationShieldType { Name = "Производственное одноэтажное здание", AttenuationCoefficient = 7 },
            new RadiationShieldType { Name = "Производственное трёхэтажное здание", AttenuationCoefficient = 6 },
            new RadiationShieldType { Name = "Противорадиационное укрытие", AttenuationCoefficient = 100 },
            new RadiationShieldType { Name = "Убежище", AttenuationCoefficient = 1000 }
        };

        /// <summary>
        /// Holds six vehicle entries with coefficients from 1.5 to 10. The value 1.5 shows that the
        /// coefficient holds fractions, and 2 occurs twice.
        /// </summary>
        public static readonly RadiationShieldsCatalogue Transport = new RadiationShieldsCatalogue
        {
            new RadiationShieldType { Name = "Автомобиль, автобус", AttenuationCoefficient = 2 },
            new RadiationShieldType { Name = "Железнодорожная платформа", AttenuationCoefficient = 1.5 },
            new RadiationShieldType { Name = "Крытый вагон", AttenuationCoefficient = 2 },
            new RadiationShieldType { Name = "Пассажирский вагон", AttenuationCoefficient = 3 },
            new RadiationShieldType { Name = "Бронетранспортёр", AttenuationCoefficient = 4 },
            new RadiationShieldType { Name = "Танк", AttenuationCoefficient = 10 }
        };
    }
}
