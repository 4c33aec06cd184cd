/*
 * Replaces the usual zoom-to-data behaviour with a zoom to a fixed data rectangle stored by
 * SetShowRange. Both axes get the same pixels-per-unit scale, and the rectangle is centred in the
 * plot area. The zoom quietly does nothing when the surface is not a SciChartSurface, has no axes
 * or non-numeric first axes, or the stored rectangle has zero width or height.
 */
using System;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace cyvaTro
{
    public class ZoomExtentsModifierEx : ZoomExtentsModifier
    {
        private double mRowMin;
        private double mRowMax;
        private double mColMin;
        private double mColMax;
        public void SetShowRange(double rowMin, double rowMax, double colMin, double colMax)
        {
            mRowMin = rowMin;
            mRowMax = rowMax;
            mColMin = colMin;
            mColMax = colMax;
        }

        protected override void PerformZoom()
        {
            if (ParentSurface == null)
            {
                return;
            }

            SciChartSurface parentSurface = ParentSurface as SciChartSurface;
            if (parentSurface == null)
            {
                return;
            }

            if (parentSurface.XAxes.Count <= 0)
            {
                return;
            }

            if (parentSurface.YAxes.Count <= 0)
            {
                return;
            }

            double plotWidthData = mColMax - mColMin;
            double plotHeightData = mRowMax - mRowMin;

            // A zero-sized range would make the scale division below infinite, so the zoom is
            // abandoned.
            if (Math.Abs(plotWidthData) <= double.Epsilon)
            {
                return;
            }

            if (Math.Abs(plotHeightData) <= double.Epsilon)
            {
                return;
            }

            NumericAxis yypAxis = parentSurface.YAxes[0] as NumericAxis;
            NumericAxis xxpAxis = parentSurface.XAxes[0] as NumericAxis;
            if (yypAxis == null)
            {
                return;
            }

            if (xxpAxis == null)
            {
                return;
            }

            // Both values are pixels per data unit. Taking the smaller one makes the whole
            // rectangle fit, and the other axis gets extra room. E.g. a panel of 800x400 with a
            // 100x100 rectangle gives 8 and 4, so the scale is 4.
            double zoomHeight = parentSurface.GridLinesPanel.Height / plotHeightData;
            double zoomWidth = parentSurface.GridLinesPanel.Width / plotWidthData;
            double zoomMin = Math.Min(zoomHeight, zoomWidth);

            double plotShowHeight = parentSurface.GridLinesPanel.Height / zoomMin;
            // Half of the extra room goes on each side. In the 800x400 example the visible height
            // is 100, so no padding is added; the visible width is 200, so the X range starts 50
            // units before colMin.
            double plotShowMinY = (plotHeightData - plotShowHeight) / 2 + mRowMin;

            double plotShowWidth = parentSurface.GridLinesPanel.Width / zoomMin;
            double plotShowMinX = (plotWidthData - plotShowWidth) / 2 + mColMin;

            xxpAxis.VisibleRange = new DoubleRange(plotShowMinX, plotShowMinX + plotShowWidth);
            yypAxis.VisibleRange = new DoubleRange(plotShowMinY, plotShowMinY + plotShowHeight);
        }
    }
}
