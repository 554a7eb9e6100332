using System.Configuration;

namespace Cylevo.CS3.Configurations.DamControl
{
    /// <summary>
    /// Класс водосброса 
    /// </summary>
    public class DamValveElement : ConfigurationElement
    {
        /// <summary>
        /// Идентификатора, на который ссылаются прочие элементы
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true)]
        public int Id
        {
            // A required integer, whereas HydroObjectElement.Id is an optional string.
            get => (int)this["id"];
            set => this["id"] = value;
        }

        /// <summary>
        /// Тип водосброса
        /// </summary>
        [ConfigurationProperty("spillwayType", IsRequired = true)]
        public DamSpillwayType SpillwayType
        {
            // Parsed by enum name, so values must match the member names exactly.
            get => (DamSpillwayType)this["spillwayType"];
            set => this["spillwayType"] = value;
        }


        /// <summary>
        /// Имя файла таблицы расходов затвора гидроузла
        /// </summary>
        [ConfigurationProperty("valveTableFileName", IsRequired = true)]
        public string ValveTableFileName
        {
            get => (string)this["valveTableFileName"];
            set => this["valveTableFileName"] = value;
        }

        /// <summary>
        /// Использовать ли дискретное определение расходы затвора
        /// </summary>
        [ConfigurationProperty("isDiscrete", IsRequired = false)]
        public bool IsDiscrete
        {
            // Optional without an explicit default, so an omitted attribute reads as false.
            get => (bool)this["isDiscrete"];
            set => this["isDiscrete"] = value;
        }
    }

    /// <summary>
    /// The members are numbered 0 to 2 by their order, so reordering them changes any stored
    /// numeric values.
    /// </summary>
    public enum DamSpillwayType
    {
        /// <summary>
        /// Паводковый водосброс
        /// </summary>
        FreshetSpillway,

        /// <summary>
        /// Донный водосброс
        /// </summary>
        BottomSpillway,

        /// <summary>
        /// Автоматический водосброс
        /// </summary>
        AutoSpillway,

        /// <summary>
        /// Турбины ГЭС
        /// </summary>
        Turbine,

        /// <summary>
        /// Рыбоход
        /// </summary>
        Fish,

        Spillway = FreshetSpillway
    }
}
