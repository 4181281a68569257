/*
 * Detects a horizontal shake while the left button is held. The press handler records the cursor
 * and starts a background thread that samples it every SensitivityInterval ms. The first sample
 * sets the baseline direction, and each later horizontal reversal larger than RequiredIntensity
 * adds to a count. At ExpectedRecursionCount reversals the thread either posts OnSensed to the
 * dispatcher (InstantFire) or sets fire, which the release handler turns into the event. lock_
 * guards the fields that the thread and both handlers share.
 */
using System;

namespace cyreFen.UI.Interaction.MouseGesture
{
    using System.Windows.Input;
    using System.Windows;
    using System.Timers;
    using Point = Win32.Point;
    using System.Threading;

    public class Shake : MouseGestureBase
    {
        private int intensityLevel = 1;

        /// <summary>
        /// The number of iteration that the shake will occur
        /// </summary>
        public int ExpectedRecursionCount
        {
            get { return this.expectedRecursionCnt; }
            set
            {
                if (value < 2)
                {
                    throw new InvalidOperationException("PARAMETER MUST BE MORE THAN 2");
                }
                this.expectedRecursionCnt = value;
            }
        }
        
        /// <summary>
        /// The number of pixels mouse must travel in single direction 
        /// </summary>
        public int RequiredIntensity
        {
            get { return this.intensityLevel; }
            set { this.intensityLevel = value; }
        }

        private int expectedRecursionCnt = 3;

        public override event EventHandler<MouseGestureEventArgBase> OnSensed;

        /// <summary>
        /// A value of -1 means the next sample only sets the baseline direction and then makes this
        /// 0; each counted reversal adds one.
        /// </summary>
        private Int32 recurCnt = -1;

        //The determiner of the mouse movement, Moving Right or Moving Left
        private bool OrientRight = false;
        private bool currOrienRight = false;

        //The determiner of the mouse movement, Moving UP or down
        private bool OrientUp = false;
        private bool currOrienUp = false;

        private Object lock_ = new Object();

        public Shake(Window window):base(window)
        {
            //set the default sensitivenes
            this.SensitivityInterval = 100;

            //make the events of window handled 
            window.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(window_MouseLeftButtonDown);
            window.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(window_MouseLeftButtonUp);
        }

        private void window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) 
        {

            Monitor.Enter(this.lock_);

            // fire is copied first because ClrState clears it; the event is raised synchronously
            // because this handler runs on the window's thread. The empty catch below absorbs the
            // exception when no press has created a thread yet.
            bool fired = this.fire;
            this.ClrState();
            if (fired)
            {
                if (this.OnSensed != null)
                {
                    Console.WriteLine("shake fired");
                    this.OnSensed(this, new ShakeEventArg());
                }
            }

            try
            {
                this.thread.Abort();
            }
            catch { }

            Monitor.Exit(this.lock_);
        }

        private void tmr_Elapsed(Object sender)
        {
            while (true)
            {

                try
                {
                    System.Threading.Thread.Sleep(this.SensitivityInterval);
                }
                catch { }

                Monitor.Enter(this.lock_);

                Win32.GetCursorPos(out this.pt);

                if (this.recurCnt == -1)
                {

                    if (this.pt.X >= this.lstPst.X)
                        this.OrientRight = true;
                    else
                        this.OrientRight = false;

                    if (this.pt.Y >= this.lstPst.Y)
                        this.OrientUp = true;
                    else
                        this.OrientUp = false;

                    this.recurCnt = 0;
                    Monitor.Exit(this.lock_);
                    continue;
                }

                //Get the current directional orientation
                this.currOrienRight = (this.lstPst.X > this.pt.X) ? false : true;
                this.currOrienUp = (this.lstPst.Y > this.pt.Y) ? false : true;


                //this is single move in either directions.
                if (this.currOrienRight != this.OrientRight && Math.Abs(this.pt.X - this.lstPst.X) > this.intensityLevel)
                {
                    // Only X decides a reversal, and an unchanged X counts as rightward. With
                    // intensity 1, a rightward baseline and lstPst.X of 100, a sample at 95 has
                    // moved 5 > 1 to the left and counts; a later sample at 102 counts again.
                    this.recurCnt++;
                    Console.WriteLine(this.recurCnt);

                    // With the default of 3, the third counted reversal completes the gesture.
                    if (this.expectedRecursionCnt <= this.recurCnt)
                    {
                        if (this.InstantFire)
                        {
                            if (this.OnSensed != null)
                            {
                                Console.WriteLine("shake fired");
                                this.ClrState();
                                // This loop does not run on the window's thread, so the event is
                                // posted to the dispatcher and handlers run there.
                                this.wnd.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.OnSensed(this, new ShakeEventArg() { InstantFired = true });
                                }));

                            }
                        }
                        else
                        {
                            this.fire = true;
                        }

                        Monitor.Exit(this.lock_);
                        // Leaving the loop ends the thread; no more samples are taken until the
                        // next press.
                        break;
                    }
                }

                // Direction and reference point move to every sample, so a small move back within
                // RequiredIntensity changes the baseline without being counted.
                this.OrientRight = this.currOrienRight;
                this.OrientUp = this.currOrienUp;
                this.lstPst = this.pt;

                Monitor.Exit(this.lock_);
            }
        }

        //This will prepare shake mechanism for the next event
        private void ClrState()
        {
            // OrientUp, lstPst and the thread are left as they are; the press handler sets lstPst
            // and the first sample sets both directions.
            this.senseState = SenseState.Idle;
            this.recurCnt = -1;
            this.OrientRight = false;
            this.fire = false;
        }

        //this is the first point of the geasture
        private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Monitor.Enter(this.lock_);

            // A press released outside the window left its sampling thread running, and its
            // state: both end here.
            try { this.thread.Abort(); } catch { }
            this.ClrState();

            // The thread is a background thread, so one still running does not keep the process
            // alive.
            this.thread = new Thread(new ParameterizedThreadStart(tmr_Elapsed)) { IsBackground = true };
            Win32.GetCursorPos(out this.pt);

            // The press position is the reference for the first sample's direction.
            this.lstPst = this.pt;

            Monitor.Exit(this.lock_);

            //start the monitor thread
            thread.Start();

        }

        /// <summary>
        /// This is the start point pixels
        /// </summary>
        private Win32.Point lstPst;


        private Win32.Point pt;
    }
}
