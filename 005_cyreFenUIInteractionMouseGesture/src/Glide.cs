using System;

namespace cyreFen.UI.Interaction.MouseGesture
{
    using System.Windows.Input;
    using System.Windows;
    using System.Timers;
    using Point = Win32.Point;
    using System.Threading;

    /// <summary>
    /// Fires when the pointer moves at least Speed pixels per second without reversing direction
    /// and ends up more than Distance pixels from the press point.
    /// </summary>
    public class Glide : MouseGestureBase
    {
        /// <summary>
        /// The number of pixels the mouse must cover within a running time unit to consider it as glide
        /// </summary>
        public int Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        /// <summary>
        /// The number of pixel the mouse must travel in the direction to consider it as glide
        /// </summary>
        public int Distance
        {
            get { return this.distance; }
            set { this.distance = value; }
        }

        /// <summary>
        /// The number of pixels, in the direction, in the orientetion of previous path
        /// that mouse can count from the last pinpoint 
        /// </summary>
        public int Intensity
        {
            get { return this.intensity; }
            set { this.intensity = value; }
        }

        public override event EventHandler<MouseGestureEventArgBase> OnSensed;

        Point pt, currPoint = new Point(-1, -1), startPt;
        DateTime dt;
        Object lock_ = new object();

        //The determiner of the mouse movement, Moving Right or Moving Left
        private bool OrientationUp = false;
        private bool OrientationRight = false;
        private bool currOrientationRight = false;
        private bool currOrientationUp = false;

        private bool mouseUp = false;

        private bool fireInException = true;

        private int speed = 0;

        private int distance = 50;

        private int senseIteration = 0;

        //The sensitivity in a certain direction
        private int intensity = 10;

        private double distanceCovered = 0;

        double lastDistance;
        public Glide(Window window):base(window)
        {
            //set the default sensitivenes
            this.SensitivityInterval = 25;

            //make the events of window handled 
            wnd.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(wnd_PreviewMouseLeftButtonDown);
            wnd.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(wnd_PreviewMouseLeftButtonUp);
        }

        //This will prepare glide mechanism for the next event
        private void ClrState()
        {
            this.fire = false;
            this.tmr.Enabled = false;
            //At the first iteration, record the direction of movement in mode
            this.senseIteration = 0;
            this.mouseUp = false;
        }

        private void wnd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Monitor.Enter(lock_);

            this.mouseUp = true;

            if (this.fire)
            {
                this.ClrState();
                if (this.OnSensed != null)
                {
                    // Runs on the UI thread inside the lock; a handler that blocks on this
                    // detector would deadlock.
                    this.OnSensed(this, new GlideEventArg());
                }
            }            

            try
            {
                this.thread.Abort();
            }
            catch { }            

            // mouseUp is set and cleared again inside the same lock, so the loop never sees it as
            // true.
            this.mouseUp = false;

            Monitor.Exit(lock_);
        }

        /// <summary>
        /// This is the start point pixels
        /// </summary>
        void wnd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Monitor.Enter(lock_);

            // A press released before the gesture qualified, or outside the window, left its state,
            // and in the second case its sampling thread: both end here, so each press starts from
            // the reference pass.
            try { this.thread.Abort(); } catch { }
            this.ClrState();

            thread = new Thread(new ParameterizedThreadStart(tmr_Elapsed)) { IsBackground = true };
            Win32.GetCursorPos(out this.pt);
            // startPt stays fixed for the press; distanceCovered is measured from it in a straight
            // line.
            this.startPt = this.pt;

            Monitor.Exit(lock_);

            //start the monitor thread
            thread.Start();
        }

        private void tmr_Elapsed(Object sender)
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(SensitivityInterval);
                    Monitor.Enter(lock_);

                    // The first pass sets the reference direction and time, so speed is measured
                    // from the second interval on.
                    if (this.senseIteration == 0)
                    {
                        this.dt = DateTime.Now;
                        Win32.GetCursorPos(out this.currPoint);

                        //specifies the direction of movement
                        if (this.currPoint.X > this.pt.X)
                            this.OrientationRight = true;
                        else
                            this.OrientationRight = false;

                        if (this.currPoint.Y > this.pt.Y)
                            this.OrientationUp = true;
                        else
                            this.OrientationUp = false;

                        this.senseIteration++;

                        Console.WriteLine("PT(X,Y):({0},{1})", this.pt.X, this.pt.Y);
                        Console.WriteLine("CU(X,Y):({0},{1})", this.currPoint.X, this.currPoint.Y);

                        this.pt = this.currPoint;

                        Monitor.Exit(lock_);
                        continue;
                    }
                    else
                    {
                        this.senseIteration++;

                        //get the time after the iteration
                        
                        double timeSpan = (DateTime.Now - this.dt).TotalSeconds;

                        //assign the new time space
                        this.dt = DateTime.Now;

                        //get the current point
                        Win32.GetCursorPos(out this.currPoint);
                        //get the orientation now on
                        this.currOrientationRight = (this.currPoint.X > this.pt.X) ? true : false;
                        this.currOrientationUp = (this.currPoint.Y > this.pt.Y) ? true : false;

                        //if direction changed break before sensitivity breached
                        if ((this.currOrientationRight != this.OrientationRight && Math.Abs(this.currPoint.X - this.pt.X) >= intensity) || (this.currOrientationUp != this.OrientationUp && Math.Abs(this.currPoint.Y - this.pt.Y) >= intensity))
                        {
                            Console.WriteLine("changed direction");
                            this.ClrState();
                            Monitor.Exit(lock_);
                            break;
                        }

                        // Example: from a press at (0,0) to (30,40), this is 50, which is not more
                        // than the default Distance of 50, so the gesture does not fire yet.
                        this.distanceCovered = Math.Sqrt(Math.Pow(this.currPoint.X - this.startPt.X, 2) + Math.Pow(this.currPoint.Y - this.startPt.Y, 2));

                        //get distance covered in this two periods
                        this.lastDistance = Math.Sqrt(Math.Pow(this.currPoint.X - this.pt.X, 2) + Math.Pow(this.currPoint.Y - this.pt.Y, 2));

                        //get the speed of pixel
                        double speedNow = (double)lastDistance / timeSpan;

                        //if speed is not over the expected threshold break it
                        if (speedNow >= this.speed)
                        {
                            //check if the length of line covered is over expected threshold and speed afterwards
                            if (this.distanceCovered > this.distance)
                            {
                                Console.WriteLine("PT(X,Y):({0},{1})", this.pt.X, this.pt.Y);
                                Console.WriteLine("CU(X,Y):({0},{1})", this.currPoint.X, this.currPoint.Y);
                                Console.WriteLine("ST(X,Y):({0},{1})", this.startPt.X, this.startPt.Y);
                                Console.WriteLine("distance" + this.distanceCovered);

                                Console.WriteLine("SHOULD FIRE HERE");
                                if (this.InstantFire)
                                {
                                    this.ClrState();
                                    if (this.OnSensed != null)
                                    {
                                        
                                        //The break must take place prior to OnSensed; otherwise, it would not get in retrieved in state
                                        //if break take place afterward the state exception will be thrown.
                                        this.fireInException = true;
                                        this.wnd.Dispatcher.BeginInvoke(new Action(() => 
                                        {
                                            Console.WriteLine("FIRED"); 
                                            this.OnSensed(this, new GlideEventArg { InstantFired = true }); 
                                        }));
                                    }
                                    // The lock is released before break because the finally-less
                                    // catch below only releases it after an exception.
                                    Monitor.Exit(lock_);
                                    break;
                                }
                                else
                                {
                                    this.fire = true;
                                    Monitor.Exit(lock_);
                                    break;
                                }
                            }
                            else
                            {
                                Monitor.Exit(lock_);
                            }
                        }
                        else
                        {
                            // ClrState runs under the lock, as in the release handler.
                            this.ClrState();
                            Monitor.Exit(lock_);
                            break;
                        }
                        //assign the new point
                        this.pt = this.currPoint;
                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
                try
                {
                    // An exception may be thrown with or without the lock held; the surrounding
                    // catch swallows the failure when it is not held.
                    Monitor.Exit(lock_);
                }
                catch (Exception) { }
            }
        }
    }

    class GlideEventArg : MouseGestureEventArgBase { }
}
