/*
 * Bundles the inputs of a single-storage calculation with its result and a separate IsResult flag.
 * Each setter stores the value and raises PropertyChanged with its own name. The flag is never
 * computed from Result, so whoever fills in the result must also set the flag.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.AhovRd90
{
    [Serializable]
    public class AhovRd90Task : INotifyPropertyChanged
	{
	private AhovRd90InputData _inputData;
	    private AhovRd90Result _result;
	    /// <summary>
	    /// Set independently of _result. A null result with this flag true, or the opposite, is
	    /// possible if callers update only one of them.
	    /// </summary>
	    private bool _isResult;

	    /// <summary>
		/// Исходные данные
        /// </summary>
        public AhovRd90InputData InputData
	    {
	        get
	        {
	            return _inputData;
	        }
	        set
	        {
	            _inputData = value;
	            OnPropertyChanged();
	        }
	    }

	    /// <summary>
		/// Результат
        /// </summary>
        public AhovRd90Result Result
	    {
	        get
	        {
	            return _result;
	        }
	        set
	        {
	            _result = value;
	            OnPropertyChanged();
	        }
	    }

	    /// <summary>
		/// Есть ли результат
        /// </summary>
        public bool IsResult
	    {
	        get { return _isResult; }
	        set
	        {
	            _isResult = value;
	            OnPropertyChanged();
	        }
	    }

	    #region INotifyPropertyChanged members

	    /// <summary>
	    /// The delegate field is not serialized, so subscriptions do not survive a save and
	    /// restore.
	    /// </summary>
	    [field: NonSerialized]
	    public event PropertyChangedEventHandler PropertyChanged;

	    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
	    {
	        if (PropertyChanged != null)
	        {
	            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	        }
	    }

	    #endregion

    }

}
