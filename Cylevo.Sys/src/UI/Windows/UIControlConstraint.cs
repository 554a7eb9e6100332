/*
 * Base for input checks on a single form control. A subclass supplies GetValue, HasError and
 * GetErrorMessage. ShowError then focuses the control and pops a warning balloon parented to it.
 * The control is the shared state, set either through the constructor or the Control property.
 */
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
    /// <summary>
    /// Basic class for constraint on form controls.
    /// </summary>
    public abstract class UIControlConstraint
    {
        #region " Constructors "

        /// <summary>
        /// Leaves the control null, so Control must be assigned before ShowError runs.
        /// </summary>
        public UIControlConstraint()
        {

        }

        public UIControlConstraint(Control control)
        {
            this.control = control;
        }

        #endregion

        #region " Protected "

        protected abstract object GetValue();

        #endregion

        #region " Public "

        public void ShowError()
        {
            // The message is recomputed here, so calling this when HasError is false shows a
            // balloon with empty text.
            this.ShowError(this.GetErrorMessage());
        }

        public void ShowError(string message)
        {
            // Focus and selection move to the offending field before the balloon opens over it.
            control.Focus();
            control.Select();

            new EditBalloon()
            {
                Parent = control,
                TitleIcon = TooltipIcon.Warning,
                Title = Resources.Exceptions.Str_UIControlConstraints_EditBallonTitle,
                Text = message,
                HasButton = true
            }.Show();
        }

        /// <summary>
        /// Checks if control has error.
        /// </summary>
        public abstract bool HasError();

        /// <summary>
        /// Gets error message if exists.
        /// </summary>
        public abstract string GetErrorMessage();
        #endregion

        #region " Properties "

        private Control control;

        /// <summary>
        /// Control with current constraint.
        /// </summary>
        public Control Control
        {
            get
            {
                return control;
            }
            set 
            {
                control = value;
            }
        }

        /// <summary>
        /// Defaults to true, so a new constraint accepts empty input until AllowNull is set to
        /// false.
        /// </summary>
        private bool allowNull = true;

        /// <summary>
        /// Determines whether control can be null.
        /// </summary>
        public bool AllowNull
        {
            get
            {
                return allowNull;
            }
            set
            {
                this.allowNull = value;
            }
        }
        #endregion
    }
}
