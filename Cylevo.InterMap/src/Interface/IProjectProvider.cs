namespace Cylevo.InterMap
{
    /// <summary>
    /// Хранилище проекта (файл, веб-сервис): читает и записывает блок данных проекта.
    /// </summary>
    public interface IProjectProvider
    {
        /// <summary>
        /// Строка инициализации: путь к файлу, адрес сервиса.
        /// </summary>
        string InitString { get; set; }

        byte[] LoadDataBlock();

        void SaveDataBlock(byte[] dataBlock);
    }

    /// <summary>
    /// Менеджер, находящий поставщиков проектов.
    /// </summary>
    public interface IProjectProviderManager
    {
        ProjectProviderDescription[] GetProjectProviders();

        /// <summary>
        /// Проверяет, можно ли искать поставщиков; возвращает ошибку или null.
        /// </summary>
        System.Exception Check();
    }
}
