/*
 * Draws an animated busy indicator: a row of 100 small dots whose heights follow a precomputed
 * wave that scrolls left with a little random jitter and fades out at both ends. A Windows Forms
 * timer ticks every 50 ms while the canvas is visible. Each tick moves the wave offset, recomputes
 * the dot heights in updatePositions and requests a redraw, which OnRender paints. In the designer
 * no timer is made, and one static frame is prepared instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using System.ComponentModel;

namespace MusicStudio.Controls.Progress
{
    class ProgressCanvas : Canvas
    {
        /// <summary>
        /// Target height of each dot, one entry per dot, roughly within -0.82 to 0.82 of the half
        /// height.
        /// </summary>
        double[] m_aValueCache;
        System.Windows.Forms.Timer m_animationTimer;
        /// <summary>
        /// How far the wave is shifted; it steps by 3 and returns to 0 once it passes the cache
        /// length.
        /// </summary>
        int m_nCurrentStartOffset;
        System.Windows.Media.Brush m_pointBrush;
        /// <summary>
        /// Twenty copies of the dot brush with rising opacity, used for the dots at each end.
        /// </summary>
        System.Windows.Media.Brush[] m_aFadeBrushes;
        double[] m_aCurrentPositions;

        public ProgressCanvas()
            : base()
        {
            this.m_pointBrush = Brushes.White.Clone();
            this.m_pointBrush.Opacity = 0.8;
            this.m_pointBrush.Freeze();

            int n = 100;
            this.m_aValueCache = new double[n];
            for (int i = 0; i < n; i++)
            {
                // For i = 0, pos is 0 and the value is (0 + 0.5 + 0) / 2 = 0.25. The three terms
                // give one slow swell, three faster bumps and a small ripple, and halving keeps
                // the sum near the unit range.
                double pos = i * (1d / this.m_aValueCache.Length);
                this.m_aValueCache[i] =
                    (Math.Sin(pos * 2 * Math.PI) +
                    Math.Cos(pos * 6 * Math.PI) / 2 +
                    Math.Sin(pos * 100) / 7) / 2d;
            }

            this.m_aFadeBrushes = new Brush[20];
            for (int i = 0; i < this.m_aFadeBrushes.Length; i++)
            {
                this.m_aFadeBrushes[i] = this.m_pointBrush.Clone();
                // Opacity grows linearly from 0 at index 0 to 0.76 at index 19, against 0.8 for
                // the full brush.
                this.m_aFadeBrushes[i].Opacity = i * this.m_pointBrush.Opacity / this.m_aFadeBrushes.Length;
                this.m_aFadeBrushes[i].Freeze();
            }

            this.m_aCurrentPositions = new double[this.m_aValueCache.Length];

            // Design mode has no timer; the four updates run only to give the designer a visible
            // frame.
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                this.m_animationTimer = new System.Windows.Forms.Timer();
                this.m_animationTimer.Interval = 50;
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    this.updatePositions();
                }
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Stops and releases the timer if it still exists, then drops the arrays.
        /// </summary>
        ~ProgressCanvas()
        {
            if (this.m_animationTimer != null)
            {
                if (this.m_animationTimer.Enabled)
                {
                    this.m_animationTimer.Stop();
                    this.m_animationTimer.Tick -= new EventHandler(m_animationTimer_Tick);
                }
                this.m_animationTimer.Dispose();
                this.m_animationTimer = null;
            }

            this.m_aCurrentPositions = null;
            this.m_aFadeBrushes = null;
            this.m_aValueCache = null;
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The timer runs only while the canvas is visible. The Tick handler is attached on
            // show and detached on hide, so repeated show and hide cycles do not pile up handlers.
            if (e.Property.Name == "IsVisible" && this.m_animationTimer != null)
            {
                if ((bool)e.NewValue == true)
                {
                    this.m_animationTimer.Tick += new EventHandler(m_animationTimer_Tick);
                    this.m_animationTimer.Start();

                }
                else
                {
                    this.m_animationTimer.Stop();
                    this.m_animationTimer.Tick -= new EventHandler(m_animationTimer_Tick);
                }
            }
        }

        void m_animationTimer_Tick(object sender, EventArgs e)
        {
            if (this.IsVisible)
            {
                this.m_nCurrentStartOffset += 3;
                // Offsets run 0, 3, ..., 99; the next step, 102, resets to 0. The modulo in
                // updatePositions keeps every index in range in the meantime.
                if (this.m_nCurrentStartOffset > this.m_aValueCache.Length)
                {
                    this.m_nCurrentStartOffset = 0;
                }

                this.updatePositions();
                this.InvalidateVisual();
            }
        }

        private void updatePositions()
        {
            // Adding the full difference puts each dot on its target. The noise then shifts it by
            // at most 1/30 either way.
            System.Random rand = new System.Random();
            for (int i = 0; i < this.m_aValueCache.Length; i++)
            {
                // the wraparound index to fetch the value stream target from
                int wrapIndex = (i + this.m_nCurrentStartOffset) % this.m_aValueCache.Length;

                // the differential to apply
                double differential = this.m_aValueCache[wrapIndex] - this.m_aCurrentPositions[i];

                // apply the distance to the position
                this.m_aCurrentPositions[i] += differential;

                // and apply some noise
                this.m_aCurrentPositions[i] += (rand.NextDouble() * 2d - 1d) / 30d;
            }
        }


        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Moves the origin to the vertical middle. Heights are negated below because screen y
            // grows downward, so positive values draw above the middle.
            dc.PushTransform(new TranslateTransform(0, this.ActualHeight / 2d));

            // Dots are spaced evenly across the width, with the first at x = 0.
            double positionStep = this.ActualWidth / this.m_aCurrentPositions.Length;

            for (int i = 0; i < this.m_aCurrentPositions.Length; i++)
            {
                double positionX = i * positionStep;
                double positionY = this.m_aCurrentPositions[i] * this.ActualHeight / 2d;

                Brush brush;

                // With 100 dots and 20 fade brushes, dots 0 to 19 fade in and dots 81 to 99 fade
                // out using brush 100 - i. That is brush 19 for dot 81 and brush 1 for dot 99,
                // while dot 80 uses the full brush.
                if (i < this.m_aFadeBrushes.Length)
                {
                    brush = this.m_aFadeBrushes[i];
                }
                else if (i > this.m_aCurrentPositions.Length - this.m_aFadeBrushes.Length)
                {
                    brush = this.m_aFadeBrushes[this.m_aCurrentPositions.Length - i];
                }
                else
                {
                    brush = this.m_pointBrush;
                }

                // Each dot is a circle of radius 0.75 with no outline.
                dc.DrawEllipse
                    (
                    brush,
                    null,
                    new Point(positionX, -positionY),
                    0.75,
                    0.75
                    );
            }

            dc.Pop();

        }
    }
}
