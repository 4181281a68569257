/*
 * Keeps a list of Segment objects and sets the sampling interval to 100 ms; it subscribes to no
 * window events, and nothing in this class raises OnSensed.
 */
using System;

namespace cyreFen.UI.Interaction.MouseGesture
{
    using System.Windows.Input;
    using System.Windows;
    using System.Timers;
    using Point = Win32.Point;
    using System.Collections.Generic;

    /// <summary>
    /// This class is <b>NOT READY</b> for general use
    /// </summary>
    public class Encompass : MouseGestureBase
    {
        List<Segment> routeSegments = new List<Segment>();
        public override event EventHandler<MouseGestureEventArgBase> OnSensed;

        public Encompass(Window window)
            : base(window)
        {
            this.SensitivityInterval = 100;
        }
    }
}
