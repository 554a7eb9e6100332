namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Severity breakdown of the injured. Each count is nullable, unlike All.
    /// </summary>
    public interface IDetailedCasualtiesBrief : ICasualtiesBrief
    {
        /// <summary>
        /// Количество легкопораженных
        /// </summary>
        int? SlightlyInjured { get; }

        /// <summary>
        /// Количество среднепораженных
        /// </summary>
        int? ModerateInjured { get; }

        /// <summary>
        /// Количество тяжелопораженных
        /// </summary>
        int? SeriouslyInjured { get; }
    }

    /// <summary>
    /// Данные по пострадавшим (в общем).
    /// </summary>
    public interface ICasualtiesBrief
    {
        /// <summary>
        /// Общее количество пострадавших.
        /// </summary>
        int All { get; }

        /// <summary>
        /// Количество погибших.
        /// </summary>
        int? Killed { get; }

        /// <summary>
        /// Количество раненых.
        /// </summary>
        int? Injured { get; }
    }
}
