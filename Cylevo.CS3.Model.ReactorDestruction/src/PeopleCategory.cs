namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Категория населения
    /// </summary>
    public enum PeopleCategory
    {
        /// <summary>
        /// Взрослые
        /// </summary>
        Adult,
        /// <summary>
        /// Дети
        /// </summary>
        Children,
        /// <summary>
        /// Все
        /// </summary>
        All,
        /// <summary>
        /// Персонал
        /// </summary>
        Personnel,
        /// <summary>
        /// Не задана
        /// </summary>
        Undefined,
        Adults = Adult, Child = Children, AdultAndChildren = All
    }
}
