/*
 * Holds the shared gesture event arguments, the user32 call that reads the cursor position in
 * screen pixels, and Segment. Segment does slope-intercept line math on integer points to test
 * whether a point lies on a segment and whether two segments cross.
 */
using System;
using System.Runtime.InteropServices;

namespace cyreFen.UI.Interaction.MouseGesture
{
    using Point = Win32.Point;

    /// <summary>
    /// InstantFired is set true when a gesture raises OnSensed as soon as its criteria are met; it
    /// stays false when the event waits for the button release.
    /// </summary>
    public class MouseGestureEventArgBase:EventArgs
    {
        public bool InstantFired { get; set; }
    }

    public class ShakeEventArg : MouseGestureEventArgBase
    {

    }

    internal class Win32
    {
        [DllImport("user32.dll", EntryPoint = "GetCursorPos", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out Point pt);

        /// <summary>
        /// The two ints are declared in order, X then Y, which is the layout GetCursorPos fills
        /// through the out parameter.
        /// </summary>
        public struct Point
        {
            public int X;
            public int Y;
            public Point(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }

    }

    /// <summary>
    /// This is not being used
    /// </summary>
    internal class Segment
    {
        public Point Start { get; set; }
        public Point End { get; set; }
        public bool IsOnSegment(Point pt)
        {
            if (pt.Y <= this.Start.Y && pt.Y >= this.End.Y || pt.Y >= this.Start.Y && pt.Y <= this.End.Y)
                if (pt.X <= this.Start.X && pt.X >= this.End.X || pt.X >= this.Start.X && pt.X <= this.End.X)
                    if (pt.Y == this.Slope * pt.X + this.ExtendedLineInterceptY)
                        return true;
            return false;
        }

        public double ExtendedLineInterceptY
        {
            get
            {
                try
                {
                    return this.Start.Y - this.Slope * this.Start.X;
                }
                catch (ArithmeticException)
                {
                    return this.Start.X;
                }
            }
        }
        public double Slope
        {
            get
            {
                // Equal X means a vertical segment, for which double.MaxValue is returned rather
                // than dividing by zero.
                if (this.End.X - this.Start.X == 0)
                {
                    return double.MaxValue;
                }
                // Casting before dividing keeps the fraction: Start (0,0) and End (4,2) give 0.5,
                // where integer division would give 0.
                return (double)(this.End.Y - this.Start.Y) / (double)(this.End.X - this.Start.X);
            }
        }

        /// <summary>
        /// Take a segment to  judge if it intercepts an another line segment
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        public bool Intercept(Segment segment)
        {
            if(segment.Slope == this.Slope)
                if (this.ExtendedLineInterceptY != segment.ExtendedLineInterceptY)
                        return false;
                else
                    //the line overlaps
                    return true;

            
            Point intercept;

            if (this.Slope == 0)
            {
                intercept = new Point() { X = (int)((this.ExtendedLineInterceptY - segment.ExtendedLineInterceptY) / segment.Slope), Y = (int)this.ExtendedLineInterceptY };
            }
            else
            {
                // Solves both lines for the crossing point and truncates it to int: for this y = x
                // and other y = -x + 4, x = (4 - 0) / 2 = 2 and y = (4*1 - 0*-1) / 2 = 2.
                intercept = new Point() { X = (int)((segment.ExtendedLineInterceptY - this.ExtendedLineInterceptY) / (this.Slope - segment.Slope)), Y = (int)((segment.ExtendedLineInterceptY * this.Slope - this.ExtendedLineInterceptY * segment.Slope) / (this.Slope - segment.Slope)) };
            }

            if (this.IsOnSegment(intercept))
                return true;
            else
                return false;
        }
    }
}
