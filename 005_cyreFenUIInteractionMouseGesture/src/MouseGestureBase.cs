using System;
using System.Windows;
using System.Timers;
using System.Threading;
using System.Windows.Input;

namespace cyreFen.UI.Interaction.MouseGesture
{
    /// <summary>
    /// Base for the gesture detectors: holds the window, a System.Timers.Timer and the shared fire
    /// flag; subclasses wire the window's mouse events themselves.
    /// </summary>
    public abstract class MouseGestureBase
    {
        private int sensitivity = 140;

        #region protected internal
   
        //The window to which the feature is attached
        internal Window wnd;
        
        //The timer which is used to specify the period of sensitivity of the functionality
        internal System.Timers.Timer tmr;

        internal SenseState senseState = SenseState.Idle;

        //The determiner of the firing of the functionality
        internal bool fire = false;

        //The thread which runs tmr_elapsed method, ultimately responsible for the sensation of this functionality 
        internal Thread thread;

        #endregion

        /// <summary>
        /// The event which must be handled to use the functionality
        /// </summary>
        public abstract event EventHandler<MouseGestureEventArgBase> OnSensed;
        
        /// <summary>
        /// The parameter indicating the functionality must fire as soon as the functionality is recognized
        /// <i>true</i> to enable the the functionality as soon as the criteria for this gesture are met
        /// <i>false</i> default value
        /// </summary>
        public bool InstantFire { 
            get { return instantFire; } 
            set { instantFire = value; } 
        }
        
        /// <summary>
        /// The period in which the precision of gestural control is acheived
        /// </summary>
        public int SensitivityInterval
        {
            //accessors
            get { return sensitivity; }
            set
            {
                // Values of 15 or less are rejected, so the interval is always at least 16 ms once
                // set through this property.
                if (value <= 15)
                {
                    throw new InvalidOperationException("PARAMETER MUST BE LARGER THAN 15");
                }
                sensitivity = value;
                // The timer interval follows the property, so tmr must already exist; the
                // constructor creates it before any subclass sets this property.
                this.tmr.Interval = sensitivity;
            }
        }

        private bool instantFire = false;

        internal MouseGestureBase(Window window)
        {
            this.wnd = window;
            // Created here so that subclass constructors can assign SensitivityInterval, which
            // writes tmr.Interval.
            tmr = new System.Timers.Timer(sensitivity);
        }
    }
}
