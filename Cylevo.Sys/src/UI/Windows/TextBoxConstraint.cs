/*
 * Checks that a text box holds a non-blank entry. GetValue reads the trimmed text, GetErrorMessage
 * turns an empty result into the enter-a-value prompt unless AllowNull is set, and HasError
 * reports whether that message is non-empty.
 */
using System;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
    public class StringBoxConstraint:UIControlConstraint
    {
        #region " Constructors "

        /// <summary>
        /// Construct with TextBox parameter.
        /// </summary>
        /// <param name="textBox">TextBox with current constraint.</param>
        public StringBoxConstraint(TextBox textBox)
            : base(textBox)
        {
        }

        #endregion

        #region " Protected "

        protected override object GetValue()
        {
            // Control can be swapped for any Control through the settable base property, so the
            // type is checked on each read.
            if (!(Control is TextBox))
            {
                throw new Exception(Resources.Exceptions.Str_UIControlConstraints_GetValueException);
            }
            // Trimming makes whitespace-only input count as empty, e.g. "   " becomes "".
            return (Control as TextBox).Text.Trim();
        }

        #endregion

        #region " Public "

        public override bool HasError()
        {
            return (this.GetErrorMessage() != string.Empty);
        }

        public override string GetErrorMessage()
        {
            string value = this.GetValue() as string;
            // With AllowNull at its default of true, empty text passes and no message is returned.
            if (!AllowNull && value == string.Empty)
            {
                return Resources.Exceptions.Str_UIControlConstraints_EnterValueMessage;
            }

            return string.Empty;
        }

        #endregion
    }
}
