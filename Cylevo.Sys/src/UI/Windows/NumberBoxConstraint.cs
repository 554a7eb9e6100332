using System.Globalization;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
    /// <summary>
    /// Constraint on a TextBox that must hold a number of the given type within [Min, Max].
    /// </summary>
    public class NumberBoxConstraint : StringBoxConstraint
    {
        /// <summary>
        /// Тип числа в поле.
        /// </summary>
        public enum ValueType
        {
            Int,
            Float,
            Double
        }

        #region " Constructors "

        /// <summary>
        /// Construct with TextBox parameter.
        /// </summary>
        /// <param name="textBox">TextBox with current constraint.</param>
        public NumberBoxConstraint(TextBox textBox)
            : base(textBox)
        {
        }

        #endregion

        #region " Properties "

        private ValueType type = ValueType.Double;

        /// <summary>
        /// Type of number.
        /// </summary>
        public ValueType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        private double min = double.MinValue;

        /// <summary>
        /// Minimum allowed value.
        /// </summary>
        public double Min
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
            }
        }

        private double max = double.MaxValue;

        /// <summary>
        /// Maximum allowed value.
        /// </summary>
        public double Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }

        #endregion

        #region " Public "

        /// <summary>
        /// An empty box is an error only when AllowNull is false; otherwise the text must parse as
        /// the chosen type in the current culture and lie within [Min, Max].
        /// </summary>
        public override string GetErrorMessage()
        {
            string text = this.GetValue() as string;
            if (text == string.Empty)
            {
                return base.GetErrorMessage();
            }

            double value;
            bool parsed;
            switch (type)
            {
                case ValueType.Int:
                    int intValue;
                    parsed = int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out intValue);
                    value = intValue;
                    break;
                case ValueType.Float:
                    float floatValue;
                    parsed = float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out floatValue);
                    value = floatValue;
                    break;
                default:
                    parsed = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
                    break;
            }
            if (!parsed)
            {
                return Resources.Exceptions.Str_UIControlConstraints_InvalidNumberMessage;
            }
            if (value < min || value > max)
            {
                return string.Format(Resources.Exceptions.Str_UIControlConstraints_OutOfRangeMessage, min, max);
            }
            return string.Empty;
        }

        #endregion
    }
}
