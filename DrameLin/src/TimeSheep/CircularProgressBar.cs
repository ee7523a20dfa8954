/*
 * Draws eight dots evenly spaced around a circle on a fixed-size canvas, each more opaque than the
 * one before. It spins the whole canvas with an endless rotation about its centre.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace TimeSheep
{
    /// <summary>
    /// An indeterminate spinner: a ring of fading dots that turns while the control is visible.
    /// </summary>
    public class CircularProgressBar : UserControl
    {
        private const int Dots = 8;
        private const double Size = 40;
        private const double DotSize = 8;

        public CircularProgressBar()
        {
            var canvas = new Canvas { Width = Size, Height = Size };
            // This is the radius of the dots' top-left corners, not of the ring: (40 - 8) / 2 =
            // 16. Each dot's corner therefore ranges from 0 to 32, and its far edge stays inside
            // 40.
            var radius = (Size - DotSize) / 2;
            for (int i = 0; i < Dots; i++)
            {
                // Opacity climbs from 1/8 for the first dot to 1 for the last, which gives the
                // fading tail.
                var dot = new Ellipse { Width = DotSize, Height = DotSize, Fill = Brushes.SteelBlue, Opacity = (i + 1.0) / Dots };
                var angle = 2 * Math.PI * i / Dots;
                Canvas.SetLeft(dot, radius + radius * Math.Cos(angle));
                Canvas.SetTop(dot, radius + radius * Math.Sin(angle));
                canvas.Children.Add(dot);
            }

            // The pivot 20,20 is the canvas centre, so the ring turns in place instead of swinging
            // around a corner.
            var rotation = new RotateTransform(0, Size / 2, Size / 2);
            canvas.RenderTransform = rotation;
            Content = canvas;

            var turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever };
            // Turns only while shown, so a hidden spinner costs nothing.
            IsVisibleChanged += (s, e) => rotation.BeginAnimation(RotateTransform.AngleProperty, IsVisible ? turn : null);
        }
    }
}
