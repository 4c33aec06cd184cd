// Stand-in for the SciChart charting library (not served): the chart surface, legend, axes, series,
// annotations and modifiers as plain WPF elements that hold what is set and added; it draws nothing.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace SciChart.Charting
{
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(ThemeManager));

        /// <summary>
        /// Only the theme name is stored on the element, and no theme resources are applied. In
        /// SciChart, setting the theme restyles the chart.
        /// </summary>
        public static void SetTheme(DependencyObject element, string theme)
        {
            element.SetValue(ThemeProperty, theme);
        }
    }
}

namespace SciChart.Charting.Visuals
{
    /// <summary>Size of the plot area, followed from the surface's rendered size.</summary>
    public class GridLinesPanel
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class SciChartSurface : Control
    {
        private ChartModifierBase mChartModifier;

        /// <summary>The stand-in has no licensing: the key is neither kept nor checked.</summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public double MaxFrameRate { get; set; }
        public ObservableCollection<BaseRenderableSeries> RenderableSeries { get; } = new ObservableCollection<BaseRenderableSeries>();
        public ObservableCollection<AxisCore> XAxes { get; } = new ObservableCollection<AxisCore>();
        public ObservableCollection<AxisCore> YAxes { get; } = new ObservableCollection<AxisCore>();
        public ObservableCollection<AnnotationBase> Annotations { get; } = new ObservableCollection<AnnotationBase>();
        public GridLinesPanel GridLinesPanel { get; } = new GridLinesPanel();

        public ChartModifierBase ChartModifier
        {
            get => mChartModifier;
            set
            {
                if (mChartModifier != null)
                {
                    mChartModifier.ParentSurface = null;
                }
                mChartModifier = value;
                if (value != null)
                {
                    value.ParentSurface = this;
                }
            }
        }

        /// <summary>Nothing is drawn, so there is no view to fit: the axes keep their ranges.</summary>
        public void ZoomExtents()
        {
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The whole control's rendered size is used here, axes included. In SciChart, the
            // grid-lines panel covers only the plot area inside the axes.
            GridLinesPanel.Width = sizeInfo.NewSize.Width;
            GridLinesPanel.Height = sizeInfo.NewSize.Height;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mChartModifier?.OnSurfaceMouseMove(e.GetPosition(this));
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            mChartModifier?.OnSurfaceMouseDoubleClick();
        }
    }

    public class SciChartLegend : Control
    {
        public ObservableCollection<BaseRenderableSeries> LegendData { get; set; }
        public bool ShowVisibilityCheckboxes { get; set; }
        public Orientation Orientation { get; set; }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange { Once, Always, Never }

    public enum AxisAlignment { Left }

    public class AxisCore : Control
    {
        public static readonly DependencyProperty TickTextBrushProperty = DependencyProperty.Register("TickTextBrush", typeof(Brush), typeof(AxisCore));

        public string Id { get; set; }
        public string AxisTitle { get; set; }
        /// <summary>
        /// AutoRange is only stored, so VisibleRange changes only when it is set. In SciChart, the
        /// visible range is recomputed from the data when AutoRange is Once or Always.
        /// </summary>
        public AutoRange AutoRange { get; set; }
        public DoubleRange VisibleRange { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public bool DrawMajorBands { get; set; }
        public bool DrawMajorGridLines { get; set; }
        public bool DrawMinorGridLines { get; set; }
        public bool DrawMajorTicks { get; set; }
        public bool IsStaticAxis { get; set; }
        public Style MajorGridLineStyle { get; set; }
        public Style MajorTickLineStyle { get; set; }
        public Style MinorGridLineStyle { get; set; }
    }

    public class NumericAxis : AxisCore
    {
    }

    public class DateTimeAxis : AxisCore
    {
        public string SubDayTextFormatting { get; set; }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public abstract class BaseRenderableSeries : FrameworkElement
    {
        public IDataSeries DataSeries { get; set; }
        public AxisCore XAxis { get; set; }
        public string YAxisId { get; set; }

        public new bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
        public Color Stroke { get; set; }
        public int StrokeThickness { get; set; }
        public bool AntiAliasing { get; set; }
    }

    public struct HitTestInfo
    {
        public bool IsHit { get; set; }
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
        public IComparable ZValue { get; set; }
    }

    public class HitTestProvider
    {
        /// <summary>No cell is drawn, so no point hits one.</summary>
        public HitTestInfo HitTest(Point point, bool interpolate)
        {
            return new HitTestInfo();
        }
    }

    public class FastUniformHeatmapRenderableSeries : BaseRenderableSeries
    {
        public HitTestProvider HitTestProvider { get; } = new HitTestProvider();
    }

    public class TemplatableControl : ContentControl
    {
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    public enum LabelPlacement { Axis, TopLeft }

    public abstract class AnnotationBase : ContentControl
    {
        public IComparable X1 { get; set; }
        public IComparable Y1 { get; set; }
        public bool IsEditable { get; set; }
        public string XAxisId { get; set; }
        public string YAxisId { get; set; }
    }

    public class CustomAnnotation : AnnotationBase
    {
    }

    public abstract class LineAnnotationBase : AnnotationBase
    {
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
        public bool ShowLabel { get; set; }
    }

    public class HorizontalLineAnnotation : LineAnnotationBase
    {
    }

    public class VerticalLineAnnotation : LineAnnotationBase
    {
        public string LabelTextFormatting { get; set; }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public enum ShowTooltipOptions { MouseOver }

    public enum SourceMode { AllSeries }

    public enum XyDirection { XDirection, YDirection, XYDirection }

    public enum ClipMode { None }

    public enum AxisDragModes { Scale, Pan }

    public enum ExecuteOn { MouseDoubleClick }

    /// <summary>Modifiers get the surface's mouse events; a modifier in a group sees the group's surface.</summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        private Visuals.SciChartSurface mSurface;
        internal ModifierGroup mGroup;

        public Visuals.SciChartSurface ParentSurface
        {
            get => mSurface ?? mGroup?.ParentSurface;
            internal set => mSurface = value;
        }

        internal virtual void OnSurfaceMouseMove(Point point)
        {
        }

        internal virtual void OnSurfaceMouseDoubleClick()
        {
        }
    }

    public class ModifierGroup : ChartModifierBase
    {
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();

        public ModifierGroup()
        {
            ChildModifiers.CollectionChanged += OnChildModifiersChanged;
        }

        private void OnChildModifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ChartModifierBase modifier in e.OldItems ?? Array.Empty<ChartModifierBase>())
            {
                modifier.mGroup = null;
            }
            foreach (ChartModifierBase modifier in e.NewItems ?? Array.Empty<ChartModifierBase>())
            {
                modifier.mGroup = this;
            }
        }

        internal override void OnSurfaceMouseMove(Point point)
        {
            foreach (ChartModifierBase modifier in ChildModifiers.Where(m => m.IsEnabled).ToList())
            {
                modifier.OnSurfaceMouseMove(point);
            }
        }

        internal override void OnSurfaceMouseDoubleClick()
        {
            foreach (ChartModifierBase modifier in ChildModifiers.Where(m => m.IsEnabled).ToList())
            {
                modifier.OnSurfaceMouseDoubleClick();
            }
        }
    }

    /// <summary>
    /// Rollover, rubber-band zoom, wheel zoom and axis drag modifiers only hold their settings
    /// here. No mouse input draws a rollover line or changes an axis range, unlike SciChart, where
    /// these modifiers respond to the mouse.
    /// </summary>
    public class RolloverModifier : ChartModifierBase
    {
        public bool ShowAxisLabels { get; set; }
        public bool UseInterpolation { get; set; }
        public ShowTooltipOptions ShowTooltipOn { get; set; }
    }

    public class LegendModifier : ChartModifierBase
    {
        public SourceMode GetLegendDataFor { get; set; }
        public bool ShowLegend { get; set; }
        /// <summary>The series the legend lists: all series of the surface.</summary>
        public ObservableCollection<BaseRenderableSeries> LegendData => ParentSurface?.RenderableSeries;
    }

    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        public bool IsXAxisOnly { get; set; }
        public bool ZoomExtentsY { get; set; }
        public bool IsAnimated { get; set; }
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public XyDirection XyDirection { get; set; }
    }

    public class XAxisDragModifier : ChartModifierBase
    {
        public ClipMode ClipModeX { get; set; }
        public AxisDragModes DragMode { get; set; }
    }

    public class YAxisDragModifier : ChartModifierBase
    {
        public string AxisId { get; set; }
        public AxisDragModes DragMode { get; set; }
    }

    public class ZoomExtentsModifier : ChartModifierBase
    {
        public ExecuteOn ExecuteOn { get; set; }

        protected virtual void PerformZoom()
        {
            ParentSurface?.ZoomExtents();
        }

        internal override void OnSurfaceMouseDoubleClick()
        {
            PerformZoom();
        }
    }

    public class TooltipModifier : ChartModifierBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ControlTemplate TooltipLabelTemplate { get; set; }

        protected virtual void HandleMasterMouseEvent(Point mousePoint)
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal override void OnSurfaceMouseMove(Point point)
        {
            HandleMasterMouseEvent(point);
        }
    }
}
