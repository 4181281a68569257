using System;

namespace cyreFen.UI.Interaction.MouseGesture
{
    using Point = Win32.Point;
    using System.Windows.Input;
    using System.Timers;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Fires when the left button is held with the pointer exactly still for HoldDuration seconds,
    /// checked on each timer tick.
    /// </summary>
    public class Hold : MouseGestureBase
    {
        /// <summary>
        /// Specify the duration of mouse hold in seconds
        /// </summary>
        public int HoldDuration
        {
            get { return holdDuration; }
            set { holdDuration = value; }
        }
        private int holdDuration = 1;
        public override event EventHandler<MouseGestureEventArgBase> OnSensed;
        private DateTime startingTime;
        private Point startingPt;

        public Hold(Window window)
            : base(window)
        {
            window.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(window_PreviewMouseLeftButtonDown);
            window.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(window_PreviewMouseLeftButtonUp);
            tmr.Elapsed += new ElapsedEventHandler(tmr_Elapsed);
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the handler is posted to the window's dispatcher.
        /// </summary>
        void tmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            Point pt;
            Win32.GetCursorPos(out pt);

            //Check if mouse has moved
            if (pt.X != this.startingPt.X || pt.Y != this.startingPt.Y)
            {
                this.ClrState();
                return;
            }

            //aborting the fire while the duration is not over
            if ((DateTime.Now - startingTime).TotalSeconds < this.holdDuration)
                return;

            //Mouse has reached the duration; Clean up the state and restore the initial evnironment
            this.ClrState();

            if (this.InstantFire)
            {
                this.wnd.Dispatcher.BeginInvoke(new Action(()=> {
                    this.OnSensed?.Invoke(this, new HoldEventArg { InstantFired = true });
                }));
            }
            else
            {
                this.fire = true;
            }
        }

        void window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.fire)
            {
                this.wnd.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.OnSensed?.Invoke(this, new HoldEventArg { InstantFired = false });
                }));
            }

            this.ClrState();
        }

        void window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The time and point are taken at press; ticks compare against them. With the default
            // 140 ms interval and a 1 s hold, firing comes on about the eighth tick.
            this.startingTime = DateTime.Now;
            Win32.GetCursorPos(out this.startingPt);
            // A tick that reached the duration as the last press was released may have set fire
            // after the release cleared it.
            this.fire = false;

            this.tmr.Start();
        }

        private void ClrState()
        {
            // Disabling the timer stops later ticks; a tick already running can still finish.
            this.tmr.Enabled=false;
            this.fire = false;
        }
    }

    public class HoldEventArg : MouseGestureEventArgBase { }
}
