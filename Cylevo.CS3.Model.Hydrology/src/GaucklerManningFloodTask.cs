namespace Cylevo.CS3.Model.Hydrology
{
    using System;

    /// <summary>
    /// Задание для вычисления гидродинамической модели Гаучклера-Маннинга.
    /// </summary>
    [Serializable]
    public class GaucklerManningFloodTask
    {
        #region Properties

        /// <summary>
        /// Входные данные.
        /// </summary>
        public GaucklerManningFloodInputData InputData
        {
            get;
            set;
        }

        /// <summary>
        /// Заполняется по факту выполнения задания.
        /// </summary>
        public GaucklerManningFloodResult Result
        {
            // Stays null until the task is run; check IsResult before reading it.
            get;
            set;
        }

        /// <summary>
        /// Признак выполненного задания.
        /// </summary>
        public bool IsResult
        {
            // Set separately from Result, so the two can disagree if a caller updates only one of
            // them.
            get;
            set;
        }

        #endregion
    }
}
