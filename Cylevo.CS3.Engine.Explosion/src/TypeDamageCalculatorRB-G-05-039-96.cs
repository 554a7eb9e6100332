/*
 * Maps a blast overpressure to a text description of the damage it causes, using a fixed table of
 * fifteen ascending thresholds. The table is static and shared by every calculator instance. The
 * lookup returns the row with the highest threshold that does not exceed the given value.
 * WaveValue and SoliedExplosiveTypeDamage only hold properties, and the latter forms the table
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.Explosion
{
    /// <summary>
    /// Holds a distance with its overpressure and impulse values, plus a comment, an empty flag and
    /// an extra value; it has no behaviour of its own.
    /// </summary>
    public class WaveValue
    {
        public double Distance { get; set; }
        public double Overpressure { get; set; }
        public double WaveImpulse { get; set; }
        public string Comments { get; set; }
        public bool IsEmpty { get; set; }
        public double ExtendedValue { get; set; }
    }

    /// <summary>
    /// Тип разрушения от давления при взрыве твердых взрывчатых материалов
    /// в соответствии с рекомендациями в Л-3 (Руководящий документ РБ-G-05-39-96)
    /// </summary>
    public class TypeDamageCalculatorRB_G_05_039_96
    {
        /// <summary>
        /// Тип разрушения относительно величины давления
        /// </summary>    
        static readonly IList<SoliedExplosiveTypeDamage> _typeDamages = new List<SoliedExplosiveTypeDamage>()
        {
            new SoliedExplosiveTypeDamage{Overpressure = 0.01, TypeDamage = "Типичная величина разрушения стекол"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.02, TypeDamage = "Разрушение стекол >=10% предел мелких разрушений"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.025, TypeDamage = "Разрушение 50% стекол"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.03, TypeDamage = "Очень легкие повреждение конструкций, повреждение элементов фронтона"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.04, TypeDamage = "Разрушения 75% стекол и разрушение оконных рам"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.07, TypeDamage = "Полное разрушение стекол, частичное поврещение домов"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.1, TypeDamage = "Повреждение и разрушение стекол, частичное повреждение жилых домов"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.14, TypeDamage = "Частичное разрушение стен и черепичной кровли. Нижний придел серьезного повреждения конструкций"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.16, TypeDamage = "Разрушение 50% жилых домов. Разрушение машин в производственных зданиях"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.2, TypeDamage = "Разрушение легких построек с металическим каркасом. Разрыв резервуаров хранилищ. Разрыв легких стальных рам."},
            new SoliedExplosiveTypeDamage{Overpressure = 0.3, TypeDamage = "Разрушение опор"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.4, TypeDamage = "Полное разрушение жилых зданий"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.5, TypeDamage = "Переворачивание железнодорожных вагонов"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.6, TypeDamage = "Серьезное повреждение машин в производственных зданиях"},
            new SoliedExplosiveTypeDamage{Overpressure = 0.7, TypeDamage = "Разрушение стен из армированного бетона"}
        };

        /// <summary>
        /// Returns the same list the lookup reads, so adding, removing or reordering entries
        /// through it changes what CalculateTypeDamageConstruction returns for every caller.
        /// </summary>
        public static IList<SoliedExplosiveTypeDamage> TypeDamages
        {
            get
            {
                return _typeDamages;
            }           
        }
              
        /// <summary>
        /// Определение типа разрушения относительно величины давления
        /// </summary>
        /// <returns>Описание разрушения; null, если давление ниже первого порога таблицы.</returns>
        public string CalculateTypeDamageConstruction(double overpressure)
        {
            // The rows must stay sorted ascending, because each pass tests the half-open interval
            // from row i up to row i+1; stopping at Count - 1 keeps i + 1 in range. For 0.15 the
            // match is 0.14 <= 0.15 < 0.16, so the 0.14 row is returned, and exactly 0.02 returns
            // the 0.02 row.
            for (int i = 0; i < _typeDamages.Count - 1; i++)
            {
                if (overpressure < _typeDamages[i + 1].Overpressure
                    && overpressure >= _typeDamages[i].Overpressure)
                {
                    return _typeDamages[i].TypeDamage;
                }
            }

            // Every value at or above the last threshold, 0.7, gets the last description, because
            // the loop has no upper interval for it.
            if (overpressure >= _typeDamages.Last().Overpressure)
            {
                return _typeDamages.Last().TypeDamage;
            }
            else if (overpressure >= 0)
            {
                // Below the first threshold of 0.01, including zero, the table names no damage.
                return null;
            }
            else
            {
                // Reached for negative values and NaN.
                throw new Exception("Не возможное состояние или давление отрицательно что не соотвествует физике");
            }

        }
    }

    /// <summary>
    /// Метаданные о типе разрушения
    /// </summary>
    public class SoliedExplosiveTypeDamage
    {
        /// <summary>
        /// Lowest overpressure at which TypeDamage applies; it holds up to, but not including, the
        /// next row's value.
        /// </summary>
        public double Overpressure { get; set; }
        public string TypeDamage { get; set; }        
    }
}
