namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Перечень типов адресных объектов
    /// </summary>
    public enum AddressObjectType
    {
        /// <summary>
        /// Регион
        /// </summary>
        Region = 0,

        /// <summary>
        /// Район
        /// Пришлось ввести отдельно, т.к. для Москвы есть 
        /// отдельное деление на АО в db etalon
        /// </summary>
        Area = 1,

        /// <summary>
        /// Муниципальный район
        /// </summary>
        Municipality = 2,

        /// <summary>
        /// Населенный пункт
        /// </summary>
        Settlement = 3,

        /// <summary>
        /// Объект в пределах района, удовлетворяет условию:
        /// если есть населенный пункт, то это территория вне населенного пункта, иначе просто объект
        /// </summary>
        Destrict = 4,

        /// <summary>
        /// Улица
        /// </summary>
        Street = 5,

        /// <summary>
        /// Дом
        /// </summary>
        Building = 6,

        /// <summary>
        /// Сводный по НП
        /// </summary>
        SettlementSummary = 7,

        OtherObject = 8,

        File = 9,

        House = Building, Dwalling = Building, Locality = Settlement, CityArea = Settlement
    }
}
