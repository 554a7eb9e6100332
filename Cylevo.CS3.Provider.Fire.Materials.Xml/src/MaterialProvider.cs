/*
 * Builds a fixed in-memory catalogue of materials by adding one MaterialCharacteristics object per
 * material to the inherited List, giving each only a Name and an IntensityThermalRadiationFire
 * value. Fill is an override of the base provider and only appends to List; it does not clear it.
 * Entries are added in source order, which is the order List holds them. Values span from 4
 * (carpet covering) to 35.0 (coal), and several materials share a value, such as 12.0 and 17.4, so
 * a value alone does not identify a material.
 */
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Fire;

namespace Cylevo.CS3.Provider.Fire.Materials.Xml
{
    /// <summary>
    /// Фабрика объектов характристик материалов
    /// </summary>
    public class MaterialProvider : XmlProvider<MaterialCharacteristics>
    {
        /// <summary>
        /// Заполняет список объектов характеристик
        /// </summary>
        protected override void Fill()
        {
            //Древесина (сосна, ель) влажностью 12 %
            List.Add(new MaterialCharacteristics
            {
                Name = "Древесина (сосна влажностью 12%)",
                IntensityThermalRadiationFire = 13.9,
            });

            //Древесно-стружечные плиты
            List.Add(new MaterialCharacteristics
            {
                Name = "Древесно-стружечные плиты (плотностью 417 кг/м3)",
                IntensityThermalRadiationFire = 8.3,
            });

            //Торф брикетный
            List.Add(new MaterialCharacteristics
            {
                Name = "Торф брикетный",
                IntensityThermalRadiationFire = 13.2,
            });

            //Торф кусковой
            List.Add(new MaterialCharacteristics
            {
                Name = "Торф кусковой",
                IntensityThermalRadiationFire = 9.8,
            });

            //Хлопок-волокно
            List.Add(new MaterialCharacteristics
            {
                Name = "Хлопок-волокно",
                IntensityThermalRadiationFire = 7.5,
            });

            //Слоистый пластик
            List.Add(new MaterialCharacteristics
            {
                Name = "Слоистый пластик",
                IntensityThermalRadiationFire = 15.4,
            });

            //Пергамин
            List.Add(new MaterialCharacteristics
            {
                Name = "Пергамин",
                IntensityThermalRadiationFire = 17.4,
            });

            //Резина
            List.Add(new MaterialCharacteristics
            {
                Name = "Резина",
                IntensityThermalRadiationFire = 14.8,
            });

            //Уголь
            List.Add(new MaterialCharacteristics
            {
                Name = "Уголь",
                IntensityThermalRadiationFire = 35.0,
            });

            //Стеклопластик
            List.Add(new MaterialCharacteristics
            {
                Name = "Стеклопластик",
                IntensityThermalRadiationFire = 15.3,
            });

            //Рулонная кровля
            List.Add(new MaterialCharacteristics
            {
                Name = "Рулонная кровля",
                IntensityThermalRadiationFire = 17.4,
            });

            //Картон серый
            List.Add(new MaterialCharacteristics
            {
                Name = "Картон серый",
                IntensityThermalRadiationFire = 10.8,
            });

            //Декоративный бумажно-слоистый пластик
            List.Add(new MaterialCharacteristics
            {
                Name = "Декоративный бумажно-слоистый пластик",
                IntensityThermalRadiationFire = 19.0,
            });

            //Металлопласт
            List.Add(new MaterialCharacteristics
            {
                Name = "Металлопласт",
                IntensityThermalRadiationFire = 24.0,
            });

            //Плита древесно-волокнистая
            List.Add(new MaterialCharacteristics
            {
                Name = "Плита древесно-волокнистая",
                IntensityThermalRadiationFire = 13.0,
            });

            //Плита древесно-стружечная
            List.Add(new MaterialCharacteristics
            {
                Name = "Плита древесно-стружечная",
                IntensityThermalRadiationFire = 12.0,
            });

            //Плита древесно-стружечная с отделкой "Полиплен"
            List.Add(new MaterialCharacteristics
            {
                Name = "Плита древесно-стружечная с отделкой \"Полиплен\"",
                IntensityThermalRadiationFire = 12.0,
            });

            //Плита древесно-волокнистая с лакокрасочным покрытием под ценные породы дерева
            List.Add(new MaterialCharacteristics
            {
                Name = "Плита древесно-волокнистая с лакокрасочным покрытием под ценные породы дерева",
                IntensityThermalRadiationFire = 12.0,
            });

            //Кожа искусственная
            List.Add(new MaterialCharacteristics
            {
                Name = "Кожа искусственная",
                IntensityThermalRadiationFire = 17.9,
            });

            //Стеклопластик на полиэфирной основе
            List.Add(new MaterialCharacteristics
            {
                Name = "Стеклопластик на полиэфирной основе",
                IntensityThermalRadiationFire = 14.0,
            });

            //Лакокрасочные покрытия
            List.Add(new MaterialCharacteristics
            {
                Name = "Лакокрасочные покрытия",
                IntensityThermalRadiationFire = 25.0,
            });

            //Обои моющиеся ПВХ на бумажной основе
            List.Add(new MaterialCharacteristics
            {
                Name = "Обои моющиеся ПВХ на бумажной основе",
                IntensityThermalRadiationFire = 12.0,
            });

            //Линолеум поливинилхлоридный
            List.Add(new MaterialCharacteristics
            {
                Name = "Линолеум ПВХ",
                IntensityThermalRadiationFire = 10,
            });

            //Линолеум алкидный
            List.Add(new MaterialCharacteristics
            {
                Name = "Линолеум алкидный",
                IntensityThermalRadiationFire = 10,
            });

            //Линолеум поливинилхлоридный на тканевой основе
            List.Add(new MaterialCharacteristics
            {
                Name = "Линолеум ПВХ на тканевой основе",
                IntensityThermalRadiationFire = 6,
            });

            //Покрытие ковровое
            List.Add(new MaterialCharacteristics
            {
                Name = "Покрытие ковровое",
                IntensityThermalRadiationFire = 4,
            });

            //Сено, солома
            List.Add(new MaterialCharacteristics
            {
                Name = "Сено, солома (при минимальной влажности до 8%)",
                IntensityThermalRadiationFire = 7,
            });

            //Легковоспламеняющиеся, горючие и трудногорючие жидкости
            List.Add(new MaterialCharacteristics
            {
                Name = "Легковоспламеняющиеся, горючие и трудногорючие жидкости " +
                       "при температуре самовоспламенения, °C: 300",
                IntensityThermalRadiationFire = 12.1
            });

            // The four liquid entries share one long name prefix built by concatenating two string
            // literals, so each full Name differs only in the temperature text after "°C: ". Code
            // that finds a liquid by name must therefore compare the whole string, not the prefix.
            // The intensity rises with the stated self-ignition temperature: 12.1 at 300, 15.5 at
            // 350, 19.9 at 400 and 28 at 500 and above.
            List.Add(new MaterialCharacteristics
            {
                Name = "Легковоспламеняющиеся, горючие и трудногорючие жидкости " +
                       "при температуре самовоспламенения, °C: 350",
                IntensityThermalRadiationFire = 15.5
            });

            // The temperatures form separate steps, not a continuous scale. For example, a liquid
            // with a self-ignition temperature of 375 °C has no entry of its own; only 350 with
            // 15.5 and 400 with 19.9 exist. This method does no interpolation between steps. A new
            // step needs its own List.Add with the same name prefix so that it sits alongside the
            // others.
            List.Add(new MaterialCharacteristics
            {
                Name = "Легковоспламеняющиеся, горючие и трудногорючие жидкости " +
                       "при температуре самовоспламенения, °C: 400",
                IntensityThermalRadiationFire = 19.9
            });

            // This top step is open-ended: its name reads "500 and above", so it is the only
            // liquid entry that covers temperatures beyond a single value. Its intensity is
            // written as the integer literal 28. Other entries, such as 13.9, assign a decimal
            // literal to the same property, so the property is a double and the integer converts
            // implicitly to 28.0. The same holds for the integer values given to the linoleum,
            // carpet and hay entries above.
            List.Add(new MaterialCharacteristics
            {
                Name = "Легковоспламеняющиеся, горючие и трудногорючие жидкости " +
                       "при температуре самовоспламенения, °C: 500 и выше",
                IntensityThermalRadiationFire = 28
            });
        }
    }
}
