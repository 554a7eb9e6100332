/*
 * Throttles refreshes: callers report changes through Next, which approves a refresh only when
 * more than the interval in milliseconds has passed since the last approved one. An optional
 * WinForms timer set by SetTimer fires a deferred refresh for a change that was held back.
 */
using System;
using System.Windows.Forms;

namespace Cylevo.InterMap
{
    public class RefreshInhibitor
    {
        private int _Interval;
        private DateTime _PrevTime;
        private bool _isUpdate;

        private System.Windows.Forms.Timer _Timer;
        public RefreshInhibitor(int interval)
        {
            _Interval = interval;
        }

        public void Start()
        {
            _PrevTime = DateTime.Now;
            _isUpdate = false;
            if (_Timer != null)
                _Timer.Stop();
            
        }

        public void Stop()
        {
            if (_Timer != null)
                _Timer.Stop();
        }
        
        public bool Next(bool isUpdate)
        {
            // The pending flag is sticky. With interval 200 and Start at 0, Next(true) at 50
            // returns false, yet Next(false) at 250 returns true.
            _isUpdate = isUpdate | _isUpdate;

            DateTime curTime = DateTime.Now;
            if (_isUpdate)
            {
                if ((curTime - _PrevTime).TotalMilliseconds > _Interval)
                {
                    _isUpdate = false;
                    _PrevTime = curTime;
                    if (_Timer != null)
                        _Timer.Stop();
                    return true;
                }
                else
                {
                    if (_Timer != null)
                        _Timer.Start();
                }
            }
            return false;
        }

        public void SetTimer(int timerInterval, EventHandler refreshFunc)
        {
            _RefreshFunc += refreshFunc;
            _Timer = new Timer();
            _Timer.Interval = timerInterval;
            _Timer.Tick += new EventHandler(_Timer_Tick);
        }

        private event EventHandler _RefreshFunc;

        private void _Timer_Tick(object sender, EventArgs e)
        {
            // Clears the pending change so a later Next does not report it again after the timer
            // has already refreshed.
            _isUpdate = false;
            _Timer.Stop();
            _RefreshFunc(this, EventArgs.Empty);
        }
    }
}
