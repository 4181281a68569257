// Opens one window with a Glide, a Hold and a Shake attached, and shows which gesture fired
// and its InstantFired. WPF: runs on Windows only.
using System;
using System.Windows;
using System.Windows.Controls;
using cyreFen.UI.Interaction.MouseGesture;

class Program
{
    [STAThread]
    static void Main()
    {
        TextBlock text = new TextBlock { Text = "Glide, hold or shake with the left button down", Margin = new Thickness(10) };
        Window window = new Window { Title = "Mouse gestures", Width = 600, Height = 400, Content = text };

        EventHandler<MouseGestureEventArgBase> sensed = (sender, e) =>
            text.Text = string.Format("{0} fired, InstantFired: {1}", sender.GetType().Name, e.InstantFired);
        new Glide(window).OnSensed += sensed;
        new Hold(window).OnSensed += sensed;
        new Shake(window).OnSensed += sensed;

        new Application().Run(window);
    }
}
