/*
 * Shows a tooltip for a uniform heatmap series that reports which grid cell lies under the mouse,
 * plus that point's X, Y and data value. The constructor builds the tooltip label in code as a
 * TextBlock bound to ToolTipInfor. Each mouse event hit-tests the series and rewrites
 * ToolTipInfor, which refreshes the label through the binding. The row and column numbers are
 * computed from the grid size and data extents stored by SetShowRange, so that method must be
 * called before the numbers are meaningful.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.RenderableSeries;

namespace cyvaTro
{
    public class TooltipModifierEx : TooltipModifier
    {
        private FastUniformHeatmapRenderableSeries mHeatmapRenderableSeries;

        private string mToolTipInfor;

        public string ToolTipInfor
        {
            get
            {
                // Returning an empty string instead of null gives the bound TextBlock plain empty
                // text before the first hit.
                if (mToolTipInfor == null)
                {
                    return "";
                }
                return mToolTipInfor;
            }
            set
            {
                // Change notification is raised only on a real change, so repeated moves within
                // the same cell and value do not re-push identical text to the label.
                if (value != mToolTipInfor)
                {
                    mToolTipInfor = value;
                    OnPropertyChanged("ToolTipInfor");
                }
            }
        }

        public TooltipModifierEx(FastUniformHeatmapRenderableSeries heatmapRenderableSeries)
        {
            mHeatmapRenderableSeries = heatmapRenderableSeries;
            // The binding's Source is this modifier itself, so the label follows ToolTipInfor
            // whatever DataContext the template ends up with.
            ControlTemplate template = new ControlTemplate(typeof(TemplatableControl));
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            Binding binding = new Binding();
            binding.Path = new PropertyPath("ToolTipInfor");
            binding.Source = this;
            textBlockFactory.SetBinding(TextBlock.TextProperty, binding);
            textBlockFactory.SetValue(TextBlock.FontSizeProperty, 40.0);
            textBlockFactory.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Colors.Black));
            textBlockFactory.SetValue(TextBlock.BackgroundProperty, new SolidColorBrush(Colors.LightGray));
            textBlockFactory.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Consolas"));
            template.VisualTree = textBlockFactory;
            TooltipLabelTemplate = template;
        }

        private int mPlotCellRowCount;
        private int mPlotCellColCount;

        private double mPlotDataRowMin;
        private double mPlotDataRowMax;
        private double mPlotDataColMin;
        private double mPlotDataColMax;

        public void SetShowRange(int cellRowCount, int cellColCount, double rowMin, double rowMax, double colMin, double colMax)
        {
            mPlotCellRowCount = cellRowCount;
            mPlotCellColCount = cellColCount;

            mPlotDataRowMin = rowMin;
            mPlotDataRowMax = rowMax;
            mPlotDataColMin = colMin;
            mPlotDataColMax = colMax;
        }

        protected override void HandleMasterMouseEvent(Point mousePoint)
        {
            // Without a series there is nothing to hit-test, so even the base tooltip handling is
            // skipped.
            if (mHeatmapRenderableSeries == null)
            {
                return;
            }

            base.HandleMasterMouseEvent(mousePoint);

            var hit = mHeatmapRenderableSeries.HitTestProvider.HitTest(mousePoint, true);

            // On a miss ToolTipInfor is left unchanged, so the label keeps the last text it
            // showed.
            if (hit.IsHit)
            {
                // These are unboxing casts, so they throw unless the series supplies its X, Y and
                // Z values as doubles.
                double coorCol = (double)hit.XValue;
                double coorRow = (double)hit.YValue;

                double dataValue = (double)hit.ZValue;

                int cellRowCount = mPlotCellRowCount;
                int cellColCount = mPlotCellColCount;

                double dataRowMin = mPlotDataRowMin;
                double dataRowMax = mPlotDataRowMax;
                double dataColMin = mPlotDataColMin;
                double dataColMax = mPlotDataColMax;

                // Rows count down from the top while data Y grows upward, hence the flip and the
                // minus one; e.g. 100 rows over Y 0 to 50 with Y = 10 gives 10*100/50 = 20, so row
                // = 100-20-1 = 79.
                int row = (int)(cellRowCount) - (int)((coorRow - dataRowMin) * cellRowCount / (dataRowMax - dataRowMin)) - 1;
                // E.g. 400 columns over X 0 to 200 with X = 50 gives col = 50*400/200 = 100.
                int col = (int)((coorCol - dataColMin) * cellColCount / (dataColMax - dataColMin));

                string tooltip = "";
                tooltip += "Row = " + row.ToString("F0") + "\r\n";
                tooltip += "Col = " + col.ToString("F0") + "\r\n";
                tooltip += "X   = " + coorCol.ToString("F0") + "\r\n";
                tooltip += "Y   = " + coorRow.ToString("F0") + "\r\n";
                tooltip += "Data= " + dataValue.ToString("F2");
                ToolTipInfor = tooltip;
            }
        }
    }
}
