/*
 * Describes a siren for report tables. Its location is fixed at construction as formatted latitude
 * and longitude text, and its optional id, address and district are set afterwards.
 */
using System;
using System.Drawing;
using System.Text;

namespace Cylevo.CS3.Report.Common
{
    /// <summary>
    /// Информация по сирене
    /// </summary>
    [Serializable]
    public class SirenInfo
    {
        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        public SirenInfo(PointF point)
        {
            // PointF carries X as longitude and Y as latitude, matching the other constructor once
            // swapped.
            Location = $"{ReportHelper.FormatLatitude(point.Y)}; {ReportHelper.FormatLongitude(point.X)}";
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public SirenInfo(double latitude, double longitude)
        {
            Location = $"{ReportHelper.FormatLatitude(latitude)}; {ReportHelper.FormatLongitude(longitude)}";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        public string? Id { get; set; }
        /// <summary>
        /// Адрес сирены
        /// </summary>
        public string? Address { get; set; }
        /// <summary>
        /// Район
        /// </summary>
        public string? Destrict { get; set; }
        /// <summary>
        /// Местоположение
        /// </summary>
        public string Location { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Получить строковое представление
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Address))
            {
                sb.Append(Address);
            }

            if (!string.IsNullOrEmpty(Destrict))
            {
                sb.AppendFormat("; Destrict: {0}", Destrict);
            }
            // Trimming removes the leading separator when there is no address. An empty address
            // with district North gives "Destrict: North", and neither value gives an empty
            // string.
            return sb.ToString().TrimStart(';', ' ');
        }

        #endregion
    }
}
