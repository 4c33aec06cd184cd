/*
 * Plots time-stamped double values as named lines on one SciChart surface, creating each line the
 * first time it is used and giving each distinct data type its own left-hand Y axis and Y drag
 * modifier. Init must run first, because it builds the surface, the shared DateTime X axis, the
 * modifier group, the overlaid legend and the context menu, and almost every later call works
 * through the fields it sets. Callers then feed points through PlotData, add markers with the
 * Plot*Annotation methods, and call UpdateRange(true) to refit each data type's Y axis from its
 * visible lines. Several dictionaries, kept in step, link caller names and data types to generated
 * element names, axes and drag modifiers, and DelAllLine clears them all together. The context
 * menu switches the wheel, drag and auto-range modes, and OnExportDateTimeData writes every line's
 * points to a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
using System.Windows.Markup;
using sriModernUI;
using sriModernUI.Presentation;
using Path = System.Windows.Shapes.Path;

namespace cyvaTro
{
    /// <summary>
    /// Not a WPF control itself: it places its surface and its legend into the Grid passed to Init,
    /// and holds every chart element it creates so later calls can find and remove them.
    /// </summary>
    public class TimeDataPloter
    {
        //外观控制
        private AppearanceManager? mAppearanceManager = null;
        //数据池容量
        private int mFifoCapacity = -1;
        //控件名称
        private string mName = "";
        //控件定义
        private SciChartSurface? mScope = null;
        //相应控件组
        private ModifierGroup? mModifierGroup = null;
        /// <summary>
        /// The one DateTime X axis, created in LoadAxis. Every line and annotation is attached to
        /// it, so annotation methods refuse to run while it is null.
        /// </summary>
        private DateTimeAxis? mAxisH = null;
        /// <summary>
        /// Fixed Y ranges parsed by SetYDataRangeDefine, keyed by the name given there. It stays
        /// null until LoadAxis creates it, so definitions sent before Init are dropped.
        /// GetYAxisVisibleRange looks it up by axis Name, which is the generated DT_ name.
        /// </summary>
        private Dictionary<string, DoubleRange>? mYAxisVisibleRangeList = null;
        //图例
        private RolloverModifier? mRolloverModifier = null;
        /// <summary>
        /// A standalone legend placed in the caller's grid and fed from the LegendModifier's data.
        /// AddLine shows it, and DelAllLine hides it again once every line is gone.
        /// </summary>
        private SciChartLegend? mLegendControl = null;
        /// <summary>
        /// These modifiers are kept as fields so the menu handlers can change their zoom direction
        /// or drag mode after Init has added them to the group.
        /// </summary>
        private RubberBandXyZoomModifier? mRubberBandXyZoomModifier = null;
        private MouseWheelZoomModifier? mMouseWheelZoomModifier = null;
        private XAxisDragModifier? mXAxisDragModifier = null;
        //显示参数线控件集合
        public Dictionary<string, FastLineRenderableSeries>? mLineSeriesList = new Dictionary<string, FastLineRenderableSeries>();
        /// <summary>
        /// Running index used to pick the default colour of each new line. Every AddLine call
        /// raises it, and DelAllLine does not reset it, so lines created after a reset continue the
        /// colour sequence instead of starting over.
        /// </summary>
        private int mLineSeriesTotalCount = 0;
        /// <summary>
        /// Stroke thickness for lines created later. AddLine raises any value below 1 to 1, and
        /// lines that already exist keep their thickness.
        /// </summary>
        private int mLineSize = 1;
        //数据类型，对应的显示线名称清单
        public Dictionary<string, List<string>> mYtoAllLineSeriesList = new Dictionary<string, List<string>>();
        //数据类型显示控件对应的纵坐标尺度控件
        private Dictionary<string, NumericAxis>? mLineSeriesDataTypeYAxisList = new Dictionary<string, NumericAxis>();
        //数据类型显示控件对应的纵坐标拖动控件
        private Dictionary<string, YAxisDragModifier> ? mLineSeriesDataTypeYAxisDragModifierList = new Dictionary<string, YAxisDragModifier>();
        //参数名称对应字典
        private Dictionary<string, string> mNameForwardDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Inverse of the name map: generated LINE_ name back to the caller's name. AddLine,
        /// DelLine and DelAllLine always add or remove both entries together.
        /// </summary>
        private Dictionary<string, string> mNameReverseDictionary = new Dictionary<string, string>();
        //数据类型对应字典
        private Dictionary<string, string> mDataTypeForwardDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Inverse of the data-type map. The generated DT_ name is used as the Y axis Name and Id
        /// and as the YAxisId of every line of that type, so the two maps must stay in step with
        /// the axis list.
        /// </summary>
        private Dictionary<string, string> mDataTypeReverseDictionary = new Dictionary<string, string>();
        //标记
        private Dictionary<string, AnnotationBase> mAnnotationsList = new Dictionary<string, AnnotationBase>();
        //y轴自动刷新
        private bool mIsYAutoFlag = true;
        //右键菜单
        private MenuItem? mMouseWheelZoomXItem = null;
        /// <summary>
        /// Menu items are kept as fields so a handler can uncheck the other items of its group,
        /// making each group act like a set of radio buttons. LoadContextMenu replaces them every
        /// time it runs.
        /// </summary>
        private MenuItem? mMouseWheelZoomYItem = null;
        private MenuItem? mMouseWheelZoomXYItem = null;
        private MenuItem? mDragZoomAxisPanItem = null;
        private MenuItem? mDragZoomAxisScaleItem = null;
        private MenuItem? mZoomAxisStaticItem = null;
        private MenuItem? mZoomAxisScrollItem = null;
        private MenuItem? mZoomXAxisAutoRangeONItem = null;
        private MenuItem? mZoomXAxisAutoRangeOFFItem = null;
        private MenuItem? mZoomYAxisAutoRangeONItem = null;
        private MenuItem? mZoomYAxisAutoRangeOFFItem = null;
        /// <summary>
        /// The Y pan and Y zoom items are only enabled while Y auto-range is off; their handlers
        /// also return early while the Y auto-range ON item is checked.
        /// </summary>
        private MenuItem? mZoomYAxisMoveIsPan = null;
        private MenuItem? mZoomYAxisMoveIsZoom = null;
        //数据线程快
        private readonly object _lockObj = new object();

        /// <summary>
        /// Does no work. Init must be called before the other methods, which rely on the surface,
        /// the axis and the modifier group it creates.
        /// </summary>
        public TimeDataPloter()
        {
        }

        /// <summary>
        /// 初始化实时参数显示
        /// </summary>
        /// <returns></returns>
        public bool Init(string name, Grid scopeGrid, int fifoCapacity = 200)
        {
            // The name is also used as a prefix for the legend modifier and legend control names.
            mName = name;
            mAppearanceManager = AppearanceManager.Current;
            // This capacity is only copied into series created after this point; see AddLine.
            mFifoCapacity = fifoCapacity;

            // The runtime license is registered before the first SciChartSurface below is
            // constructed.
            SciChartSurface.SetRuntimeLicenseKey("YOUR_SCICHART_RUNTIME_LICENSE_KEY");

            // MaxFrameRate caps redraws at 100 per second however often points arrive.
            mScope = new SciChartSurface()
            {
                Name = name,
                MaxFrameRate = 100,
                Margin = new Thickness(2),
                Background = new SolidColorBrush(Colors.White)
            };
            ThemeManager.SetTheme(mScope, "SciChartv7Navy");
            // The legend is later added to this same grid, so it is drawn over the chart rather
            // than beside it.
            scopeGrid.Children.Add(mScope);

            //设置ChartModifier集合以响应用户输入。
            //这给图表的外观，感觉和行为
            mModifierGroup = new ModifierGroup();
            // The order matters. LoadAxis adds the X axis to mScope, so the surface must exist
            // first. Rollover and legend modifiers go into the group before LoadLegender attaches
            // it to the surface, and LoadContextMenu needs both mScope and mAppearanceManager.
            // Calling Init again creates another surface and adds another language handler.
            OnInitLanguage();
            LoadAxis();
            LoadRolloverModifier(mScope, mModifierGroup);
            LoadLegender(scopeGrid, mScope, mModifierGroup);
            LoadZoomer(mScope, mModifierGroup);
            LoadContextMenu();
            return true;
        }

        /// <summary>
        /// 初始化显示
        /// </summary>
        /// <returns></returns>
        public bool InitPloter()
        {
            // Removes every line, Y axis, drag modifier and annotation. ZoomExtents then refits
            // the axes to what is left.
            ClearPloter();
            if (mScope != null)
            {
                mScope.ZoomExtents();
            }
            return true;
        }

        /// <summary>
        /// 设置数据池大小
        /// </summary>
        /// <param name="fifoCapacity"></param>
        public void SetFifoCapacity(int fifoCapacity)
        {
            // Lines that already exist keep the capacity they were created with.
            mFifoCapacity = fifoCapacity;
        }

        /// <summary>
        /// 重置
        /// </summary>
        /// <returns></returns>
        public bool ResetPloter()
        {
            // Full teardown of lines, Y axes, name maps and annotations. It runs the same two
            // steps as ClearPloter.
            DelAllLine();
            DelAllAnnotation();
            return true;
        }

        /// <summary>
        /// 清除
        /// </summary>
        /// <returns></returns>
        public bool ClearPloter()
        {
            DelAllLine();
            DelAllAnnotation();
            return true;
        }

        /// <summary>
        /// 设置图例列表的左边距
        /// </summary>
        /// <param name="leftMargin">左边距</param>
        /// <param name="orientation">方向</param>
        /// <param name="horizontalAlignment">水平对齐方式</param>
        /// <param name="verticalAlignment">垂直对齐方式</param>
        /// <returns></returns>
        public bool SetLegendeLeftMargin(int leftMargin, Orientation orientation= Orientation.Vertical, HorizontalAlignment horizontalAlignment= HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Top)
        {
            if (mLegendControl == null)
            {
                return false;
            }

            // A negative left margin pulls the legend leftward by leftMargin units. For example,
            // 40 moves it 40 units to the left, over the stacked Y axes.
            mLegendControl.Margin = new Thickness(-leftMargin, 0, 0, 0);
            mLegendControl.Orientation = orientation;
            mLegendControl.HorizontalAlignment = horizontalAlignment;
            mLegendControl.VerticalAlignment = verticalAlignment;

            // Each orientation has its own resource dictionary, and both are read for the key
            // SciChartLegendStyle. The style is replaced every call, so any earlier style setting
            // is lost.
            if (orientation == Orientation.Horizontal)
            {
                ResourceDictionary resource = new ResourceDictionary()
                {
                    Source = new System.Uri("cyvaTro;component/LegendResourcesRealTimeH.xaml", System.UriKind.RelativeOrAbsolute)
                };
                mLegendControl.Style = (Style)resource["SciChartLegendStyle"];
            }
            else
            {
                ResourceDictionary resource = new ResourceDictionary()
                {
                    Source = new System.Uri("cyvaTro;component/LegendResourcesRealTime.xaml", System.UriKind.RelativeOrAbsolute)
                };
                mLegendControl.Style = (Style)resource["SciChartLegendStyle"];
            }
            return true;
        }

        /// <summary>
        /// 设置图例列表的字体
        /// </summary>
        /// <param name="fontSize">字体大小</param>
        /// <returns></returns>
        public bool SetLegenderFontSize(int fontSize)
        {
            if (mLegendControl == null)
            {
                return false;
            }

            // Applies at once to every legend entry, including entries for lines added later.
            mLegendControl.FontSize = fontSize;
            return true;
        }

        /// <summary>
        /// 设置绘画线条粗细
        /// </summary>
        /// <param name="lineSize"></param>
        /// <returns></returns>
        public bool SetPloterLineSize(int lineSize)
        {
            // Only lines created after this call use the new thickness.
            mLineSize = lineSize;
            return true;
        }

        /// <summary>
        /// 绘画实时一个点    
        /// </summary>
        /// <param name="lineName">ID</param>
        /// <param name="dateTime">时间</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="data">值</param>
        /// <param name="showTitle">显示标题</param>
        /// <param name="isAsync">异步绘画</param>
        /// <returns></returns>
        public bool PlotData(string lineName, DateTime dateTime, string dataType, double data, string showTitle = "", bool isAsync = true)
        {
            // GetLine creates the line on its first point and, for a data type not yet seen, a new
            // Y axis too. For an existing line, dataType is ignored and the line stays on its
            // original axis.
            FastLineRenderableSeries? line = GetLine(lineName, dataType, "");
            if (line == null)
            {
                return false;
            }
            var dataSeries = line.DataSeries as XyDataSeries<DateTime, double>;
            if (dataSeries != null)
            {
                // Points must arrive in time order. A point earlier than the last stored time is
                // rejected with false and nothing is appended. An equal time is accepted.
                if (dataSeries.Count > 0)
                {
                    DateTime lastTime = dataSeries.XValues[dataSeries.Count - 1];
                    if (dateTime < lastTime)
                    {
                        return false;
                    }
                }
                // When a FIFO capacity was set at creation, the oldest point drops out once the
                // buffer is full.
                dataSeries.Append(dateTime, data);
                // The legend label carries the latest value with two decimals, using the current
                // culture. For example, title "Temp", line "T1" and 23.456 give "Temp[T1][23.46]",
                // and without a title the label is "T1[23.46]".
                if (showTitle != "")
                {
                    dataSeries.SeriesName = showTitle + "["+ lineName + "][" + data.ToString("f2") + "]";
                }
                else
                {
                    dataSeries.SeriesName = lineName + "[" + data.ToString("f2") + "]";
                }
            }
            return true;
        }

        /// <summary>
        /// 绘画实时数据
        /// </summary>
        /// <param name="lineName">ID</param>
        /// <param name="dateTime">时间数组</param>
        /// <param name="data">数据数组</param>
        /// <param name="dataLen">数据长度</param>
        /// <param name="isAsync">异步绘画</param>
        /// <returns></returns>
        public bool PlotData(string lineName, DateTime[] dateTime, string dataType, double[] data, int dataLen, bool isAsync = true)
        {
            // Arrays of different lengths are rejected before any line is created.
            if (dateTime.Length != data.Length)
            {
                return false;
            }
            FastLineRenderableSeries? line = GetLine(lineName, dataType, "");
            if (line == null)
            {
                return false;
            }
            var dataSeries = line.DataSeries as XyDataSeries<DateTime, double>;
            if (dataSeries != null)
            {
                // dataLen can only shorten the run. With dataLen 5 and 3-element arrays, 3 points
                // are plotted; with dataLen 2, only the first 2 are plotted.
                int plotLen= Math.Min(dataLen,dateTime.Length);
                for (int i = 0; i < plotLen; i++)
                {
                    // Order is checked point by point. If a later element is out of order, the
                    // method returns false and the points appended before it stay in the series.
                    if (dataSeries.Count > 0)
                    {
                        DateTime lastTime = dataSeries.XValues[dataSeries.Count - 1];
                        if (dateTime[i] < lastTime)
                        {
                            return false;
                        }
                    }
                    dataSeries.Append(dateTime[i], data[i]);
                }
                // The label uses the last plotted value, and this overload formats it with a space
                // before the bracket and no title. For example, "T1" with a last value of 7.1
                // gives "T1 [7.10]".
                dataSeries.SeriesName = lineName + " [" + data[plotLen-1].ToString("f2") + "]";
            }
            return true;
        }
        /// <summary>
        /// 绘画实时数据,固定颜色
        /// </summary>
        /// <param name="lineName">ID</param>
        /// <param name="dateTime">时间数组</param>
        /// <param name="data">数据数组</param>
        /// <param name="dataLen">数据长度</param>
        /// <param name="isAsync">异步绘画</param>
        /// <returns></returns>
        public bool PlotDataWithCoclor(string lineName, DateTime[] dateTime, string dataType, double[] data, int dataLen, Color LineCoclor,bool isAsync = true)
        {
            // Same steps as the array PlotData overload, except that a newly created line takes
            // LineCoclor. A line that already exists keeps its colour.
            if (dateTime.Length != data.Length)
            {
                return false;
            }
            // GetLineWithColor returns an existing line unchanged, so the colour and dataType only
            // matter on the first call for this name.
            FastLineRenderableSeries? line = GetLineWithColor(lineName, dataType, LineCoclor,"");
            if (line == null)
            {
                return false;
            }
            var dataSeries = line.DataSeries as XyDataSeries<DateTime, double>;
            if (dataSeries != null)
            {
                int plotLen = Math.Min(dataLen, dateTime.Length);
                for (int i = 0; i < plotLen; i++)
                {
                    if (dataSeries.Count > 0)
                    {
                        DateTime lastTime = dataSeries.XValues[dataSeries.Count - 1];
                        if (dateTime[i] < lastTime)
                        {
                            return false;
                        }
                    }
                    dataSeries.Append(dateTime[i], data[i]);
                }
                dataSeries.SeriesName = lineName + " [" + data[plotLen - 1].ToString("f2") + "]";
            }
            return true;
        }

        /// <summary>
        /// 设置单条曲线显示
        /// </summary>
        /// <param name="lineName">线名称</param>
        /// <param name="Visible">是否显示</param>
        public void SetLineVisible(string lineName, bool Visible)
        {
            if (mLineSeriesList == null)
            {
                return;
            }
            if (mLineSeriesList.ContainsKey(lineName))
            {
                // A hidden line is also skipped by UpdateRange, so hiding it can change its axis's
                // fitted range. Unknown names are ignored.
                mLineSeriesList[lineName].IsVisible = Visible;
            }
        }

        /// <summary>
        /// 刷新量程尺度
        /// </summary>
        /// <param name="run"></param>
        public  void UpdateRange(bool run)
        {
            // Y axes follow the data only through calls that pass true; with false, this method
            // does nothing.
            if (run == false)
            {
                return;
            }

            // mIsYAutoFlag is cleared by the Y auto-range OFF paths, which leaves each axis at the
            // range it had or the fixed range from SetYDataRangeDefine.
            if (mIsYAutoFlag)
            {
                // The lock is taken here and by the axis loop in SetAutoRange(false).
                lock (_lockObj)
                {
                    foreach (KeyValuePair<string, List<string>> item in mYtoAllLineSeriesList)
                    {
                        //美术点数列表
                        List<double> lineAxixYPixelPointSetMinValue = new List<double>();
                        List<double> lineAxixYPixelPointSetMaxValue = new List<double>();
                        //遍历
                        foreach (string lineName in item.Value)
                        {
                            // GetLine is used to look up the line by its caller name under this
                            // data type.
                            FastLineRenderableSeries? line = GetLine(lineName, item.Key, "");
                            if (line != null)
                            {
                                // Hidden lines and empty series add nothing. If no line of a type
                                // contributes, that type's axis keeps its current range.
                                if (line.IsVisible == false)
                                {
                                    continue;
                                }
                                var dataSeries = line.DataSeries as XyDataSeries<DateTime, double>;
                                if (dataSeries != null && dataSeries.Count > 0)
                                {
                                    // Max and Min scan every stored point on each call, so the
                                    // cost grows with the series length, which the FIFO capacity
                                    // bounds when it is set.
                                    lineAxixYPixelPointSetMaxValue.Add(dataSeries.YValues.Max());
                                    lineAxixYPixelPointSetMinValue.Add(dataSeries.YValues.Min());
                                }
                            }
                        }
                        if (lineAxixYPixelPointSetMinValue.Count > 0 && lineAxixYPixelPointSetMaxValue.Count > 0)
                        {
                            //上下各扩展四分之一的数据范围
                            double valueMin = lineAxixYPixelPointSetMinValue.Min();
                            double valueMax = lineAxixYPixelPointSetMaxValue.Max();
                            // Flat data would give a zero-height range, so it is widened by 1 on
                            // each side. For example, all values 5 become 4..6 before the padding
                            // below is added.
                            if (valueMin == valueMax)
                            {
                                valueMax += 1;
                                valueMin -= 1;
                            }
                            // Each side is padded by a quarter of the span. For example, min 2 and
                            // max 10 give a span of 8 and padding of 2, so the axis shows 0..12;
                            // the flat case 4..6 becomes 3.5..6.5.
                            double valueDifffer = (valueMax - valueMin) / 4.0;
                            DoubleRange doubleRange = new DoubleRange(valueMin - valueDifffer, valueMax + valueDifffer);
                            // The axis is found by the same data-type key, because AddLine creates
                            // the axis and the per-type name list together.
                            mLineSeriesDataTypeYAxisList[item.Key].VisibleRange = doubleRange;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取线条的颜色
        /// </summary>
        /// <param name="lineName"></param>
        /// <returns></returns>
        public bool GetLineColor(string lineName, out Color lineColor)
        {
            if (mLineSeriesList == null)
            {
                // A missing list or name gives fully transparent black and false, so callers must
                // check the return value before using the colour.
                lineColor = Color.FromArgb(0, 0, 0, 0);
                return false;
            }
            if (mLineSeriesList.ContainsKey(lineName))
            {
                var fastLine = mLineSeriesList[lineName];
                // The current stroke is returned, whether it came from the colour index or from
                // PlotDataWithCoclor.
                lineColor = fastLine.Stroke;
                return true;
            }
            lineColor = Color.FromArgb(0,0,0,0);
            return false;
        }

        /// <summary>
        /// 清除一个线条
        /// </summary>
        /// <param name="lineName"></param>
        /// <returns></returns>
        public bool ClearLine(string lineName)
        {
            // Empties the points but keeps the line, its axis and its legend entry. An unknown
            // name still returns true.
            if (mLineSeriesList.ContainsKey(lineName) == true)
            {
                FastLineRenderableSeries? fastLine = mLineSeriesList[lineName];
                if (fastLine == null)
                {
                    return true;
                }
                var dataSeries = fastLine.DataSeries as XyDataSeries<DateTime, double>;
                dataSeries.Clear(false);
            }
            return true;
        }

        /// <summary>
        /// 绘画线条
        /// </summary>
        /// <param name="lineName">ID</param>
        /// <param name="dateTime">时间</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="dataMin">最小值</param>
        /// <param name="dataMax">最大值</param>
        /// <param name="isAsync">异步绘画</param>
        /// <returns></returns>
        public bool SetVerticalLine(string lineName, DateTime dateTime,string dataType, double dataMin, double dataMax, bool isAsync = true)
        {
            // Uses an ordinary data line to draw a vertical segment. Its points are replaced by
            // two points at the same time, at dataMin and then dataMax.
            FastLineRenderableSeries? line = GetLine(lineName, dataType, "");
            if (line == null)
            {
                return false;
            }
            var dataSeries = line.DataSeries as XyDataSeries<DateTime, double>;
            if (dataSeries != null)
            {
                // Clearing first means each call moves the segment instead of adding another. It
                // also avoids the time-order check in PlotData, which these appends do not use.
                dataSeries.Clear(false);
                dataSeries.Append(dateTime, dataMin);
                dataSeries.Append(dateTime, dataMax);
                // The label is set to the plain line name, without a value in brackets.
                dataSeries.SeriesName = lineName;
            }
            return true;
        }


        /// <summary>
        /// 检测是否有该动态线条
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected bool IsHasLine(string name)
        {
            return mLineSeriesList.ContainsKey(name);
        }

        /// <summary>
        /// 添加动态线条
        /// </summary>
        /// <param name="name"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        bool AddLine(string name, string dataType, string axisTitle ="")
        {
            // Any exception while building the line returns false, which makes GetLine return null
            // and PlotData return false.
            try
            {
                //参数名称映射
                string showName = "";
                // WPF element names must be valid identifiers, so a generated name is used on the
                // chart instead of the caller's name. It is "LINE_" followed by 32 uppercase hex
                // digits from a new GUID. A caller name reuses its generated name until DelLine or
                // DelAllLine removes it.
                if (mNameForwardDictionary.ContainsKey(name))
                {
                    showName = mNameForwardDictionary[name];
                }
                else
                {
                    showName = "LINE_" + System.Guid.NewGuid().ToString("N").ToUpper();
                    mNameForwardDictionary.Add(name, showName);
                    mNameReverseDictionary.Add(showName, name);
                }
                //数据类型映射
                string showDataType = "";
                if (mDataTypeForwardDictionary.ContainsKey(dataType))
                {
                    showDataType = mDataTypeForwardDictionary[dataType];
                }
                else
                {
                    // Each data type gets a generated "DT_" name the same way. It later becomes
                    // the axis Name and Id and the line's YAxisId, which is how the line finds its
                    // axis.
                    showDataType = "DT_" + System.Guid.NewGuid().ToString("N").ToUpper();
                    mDataTypeForwardDictionary.Add(dataType, showDataType);
                    mDataTypeReverseDictionary.Add(showDataType, dataType);
                }
                //曲线
                FastLineRenderableSeries fastLine = new FastLineRenderableSeries()
                {
                    Name = showName,
                    Stroke = ColorHelper.CreateColorByIndex(mLineSeriesTotalCount),
                    StrokeThickness = Math.Max(1,(int)mLineSize),
                    AntiAliasing = true
                };
                //坐标与曲线对应
                NumericAxis? yAxis = null;
                // All lines of one data type share one Y axis. axisTitle is only used when that
                // axis is first created.
                if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
                {
                    yAxis = mLineSeriesDataTypeYAxisList[dataType];
                }
                else
                {
                    //创建纵坐标
                    if (axisTitle =="")
                    {
                        // An empty title falls back to the data type text itself.
                        axisTitle = dataType;
                    }
                    // Automatic ranging stays off: the range comes from UpdateRange, from a fixed
                    // definition, or from the user dragging the axis.
                    yAxis = new NumericAxis()
                    {
                        Name = showDataType,
                        AxisTitle = axisTitle,
                        Id = showDataType,
                        AutoRange = AutoRange.Never,
                    };
                    // GetYAxisVisibleRange always returns true, so only the null check decides
                    // whether a fixed range applies. It looks up by the axis Name, the generated
                    // DT_ name.
                    if(GetYAxisVisibleRange(yAxis.Name, out DoubleRange? range))
                    {
                        if (range != null)
                        {
                            yAxis.AutoRange = AutoRange.Never;
                            yAxis.VisibleRange = range;
                        }
                    }
                    // SetResourceReference keeps the tick text bound to the "ButtonText" resource,
                    // so it follows theme changes without rebuilding the axis.
                    yAxis.SetResourceReference(NumericAxis.TickTextBrushProperty, "ButtonText");
                    ResourceDictionary resource = new ResourceDictionary()
                    {
                        Source = new System.Uri("cyvaTro;component/LegendResourcesRealTime.xaml", System.UriKind.RelativeOrAbsolute)
                    };
                    // The grid and tick styles come from the same resource dictionary as the
                    // legend, so the X and Y axes look alike.
                    yAxis.MajorTickLineStyle = (Style)resource["MajorTickLineStyleEx"];
                    yAxis.MajorGridLineStyle = (Style)resource["MajorGridLineStyleEx"];
                    yAxis.MinorGridLineStyle = (Style)resource["MinorGridLineStyleEx"];
                    yAxis.DrawMajorBands = false;
                    //拖动加主控制器
                    YAxisDragModifier yAxisDragModifier = new YAxisDragModifier
                    {
                        Name = "SciChartYAxisDragModifier"+ showDataType,
                        AxisId = yAxis.Id,
                        DragMode = AxisDragModes.Pan,
                    };
                    // Each axis gets its own drag modifier targeting it by Id. It starts in Pan
                    // mode even if the menu is currently set to drag-scale.
                    if (mModifierGroup != null)
                    {
                        mModifierGroup.ChildModifiers.Add(yAxisDragModifier);
                    }
                    // Every Y axis sits on the left, so several data types stack side by side. A
                    // 2-unit right border separates each one from the plot area.
                    yAxis.AxisAlignment = AxisAlignment.Left;
                    yAxis.BorderThickness = new Thickness(0, 0, 2, 0);
                    yAxis.SetResourceReference(Control.BorderBrushProperty, "ButtonText");
                    if (mScope != null)
                    {
                        mScope.YAxes.Add(yAxis);
                    }
                    // Both the axis and its modifier are stored under the caller's data type,
                    // which is how DelAllLine and the menu handlers reach them later.
                    mLineSeriesDataTypeYAxisList.Add(dataType, yAxis);
                    mLineSeriesDataTypeYAxisDragModifierList.Add(dataType, yAxisDragModifier);
                }
                if (yAxis == null)
                {
                    return false;
                }
                // The X axis is set directly, while the Y axis is matched by Id through the
                // generated data-type name.
                fastLine.XAxis = mAxisH;
                fastLine.YAxisId = showDataType;
                //参数数据列表
                var dataSeries = new XyDataSeries<DateTime, double>();
                // The data series starts with the caller's name; PlotData replaces it with a label
                // that includes the value.
                dataSeries.SeriesName = name;
                // The default of -1 leaves the series unbounded. Any positive capacity turns it
                // into a ring buffer of that many points.
                if (mFifoCapacity > 0)
                {
                    dataSeries.FifoCapacity = mFifoCapacity;
                }
                fastLine.DataSeries = dataSeries;
                if (mScope != null)
                {
                    mScope.RenderableSeries.Add(fastLine);
                }
                // Dictionary.Add throws on a duplicate name, which the catch turns into false.
                // GetLine checks for the name first, so it never reaches this with a duplicate.
                mLineSeriesList.Add(name, fastLine);
                mLineSeriesTotalCount++;
                if (mLegendControl != null)
                {
                    mLegendControl.Visibility = Visibility.Visible;
                }
                // This per-type list of caller names is what UpdateRange iterates to fit each
                // axis.
                if (!mYtoAllLineSeriesList.ContainsKey(dataType))
                {
                    mYtoAllLineSeriesList[dataType] = new List<string>();
                }
                mYtoAllLineSeriesList[dataType].Add(name);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 添加动态线条
        /// </summary>
        /// <param name="name"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        bool AddLineWithColor(string name, string dataType, Color lineColor,string axisTitle = "")
        {
            // Follows exactly the same steps as AddLine, except that the stroke is the given
            // colour and the colour index is not used for it. Changes to one usually need the same
            // change in the other.
            try
            {
                //参数名称映射
                string showName = "";
                if (mNameForwardDictionary.ContainsKey(name))
                {
                    showName = mNameForwardDictionary[name];
                }
                else
                {
                    // Same generated-name scheme as AddLine, because WPF element names must be
                    // valid identifiers.
                    showName = "LINE_" + System.Guid.NewGuid().ToString("N").ToUpper();
                    mNameForwardDictionary.Add(name, showName);
                    mNameReverseDictionary.Add(showName, name);
                }
                //数据类型映射
                string showDataType = "";
                if (mDataTypeForwardDictionary.ContainsKey(dataType))
                {
                    showDataType = mDataTypeForwardDictionary[dataType];
                }
                else
                {
                    showDataType = "DT_" + System.Guid.NewGuid().ToString("N").ToUpper();
                    mDataTypeForwardDictionary.Add(dataType, showDataType);
                    mDataTypeReverseDictionary.Add(showDataType, dataType);
                }
                //曲线
                FastLineRenderableSeries fastLine = new FastLineRenderableSeries()
                {
                    Name = showName,
                    Stroke = lineColor,
                    StrokeThickness = Math.Max(1, (int)mLineSize),
                    AntiAliasing = true
                };
                //坐标与曲线对应
                NumericAxis? yAxis = null;
                // One shared Y axis per data type; a line of an existing type joins that axis
                // whatever its colour.
                if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
                {
                    yAxis = mLineSeriesDataTypeYAxisList[dataType];
                }
                else
                {
                    //创建纵坐标
                    if (axisTitle == "")
                    {
                        axisTitle = dataType;
                    }
                    yAxis = new NumericAxis()
                    {
                        Name = showDataType,
                        AxisTitle = axisTitle,
                        Id = showDataType,
                        AutoRange = AutoRange.Never,
                    };
                    if (GetYAxisVisibleRange(yAxis.Name, out DoubleRange? range))
                    {
                        if (range != null)
                        {
                            yAxis.AutoRange = AutoRange.Never;
                            yAxis.VisibleRange = range;
                        }
                    }
                    yAxis.SetResourceReference(NumericAxis.TickTextBrushProperty, "ButtonText");
                    ResourceDictionary resource = new ResourceDictionary()
                    {
                        Source = new System.Uri("cyvaTro;component/LegendResourcesRealTime.xaml", System.UriKind.RelativeOrAbsolute)
                    };
                    yAxis.MajorTickLineStyle = (Style)resource["MajorTickLineStyleEx"];
                    yAxis.MajorGridLineStyle = (Style)resource["MajorGridLineStyleEx"];
                    yAxis.MinorGridLineStyle = (Style)resource["MinorGridLineStyleEx"];
                    yAxis.DrawMajorBands = false;
                    //拖动加主控制器
                    YAxisDragModifier yAxisDragModifier = new YAxisDragModifier
                    {
                        Name = "SciChartYAxisDragModifier" + showDataType,
                        AxisId = yAxis.Id,
                        DragMode = AxisDragModes.Pan,
                    };
                    // The new axis gets its own Pan-mode drag modifier, as in AddLine.
                    if (mModifierGroup != null)
                    {
                        mModifierGroup.ChildModifiers.Add(yAxisDragModifier);
                    }
                    yAxis.AxisAlignment = AxisAlignment.Left;
                    yAxis.BorderThickness = new Thickness(0, 0, 2, 0);
                    yAxis.SetResourceReference(Control.BorderBrushProperty, "ButtonText");
                    if (mScope != null)
                    {
                        mScope.YAxes.Add(yAxis);
                    }
                    mLineSeriesDataTypeYAxisList.Add(dataType, yAxis);
                    mLineSeriesDataTypeYAxisDragModifierList.Add(dataType, yAxisDragModifier);
                }
                if (yAxis == null)
                {
                    return false;
                }
                // The line is attached to the shared X axis and to its Y axis through the
                // generated Id.
                fastLine.XAxis = mAxisH;
                fastLine.YAxisId = showDataType;
                //参数数据列表
                var dataSeries = new XyDataSeries<DateTime, double>();
                dataSeries.SeriesName = name;
                if (mFifoCapacity > 0)
                {
                    dataSeries.FifoCapacity = mFifoCapacity;
                }
                fastLine.DataSeries = dataSeries;
                if (mScope != null)
                {
                    mScope.RenderableSeries.Add(fastLine);
                }
                mLineSeriesList.Add(name, fastLine);
                // The colour index still advances even though this line uses an explicit colour,
                // so the next default-coloured line skips one colour.
                mLineSeriesTotalCount++;
                if (mLegendControl != null)
                {
                    mLegendControl.Visibility = Visibility.Visible;
                }
                if (!mYtoAllLineSeriesList.ContainsKey(dataType))
                {
                    mYtoAllLineSeriesList[dataType] = new List<string>();
                }
                // The name is registered for UpdateRange under its data type.
                mYtoAllLineSeriesList[dataType].Add(name);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取线条
        /// </summary>
        /// <param name="name">线名称</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="lineColor">线条颜色</param>
        /// <param name="axisTitle">坐标轴标题</param>
        /// <returns></returns>
        FastLineRenderableSeries? GetLineWithColor(string name, string dataType,Color lineColor, string axisTitle = "")
        {
            // An existing line is returned as it is; the dataType, colour and title passed in are
            // ignored.
            if (mLineSeriesList.ContainsKey(name) == true)
            {
                return mLineSeriesList[name];
            }

            // After a successful add, the line is looked up again by name rather than returned
            // directly from the add.
            if (AddLineWithColor(name, dataType, lineColor, axisTitle) == true)
            {
                if (mLineSeriesList.ContainsKey(name) == true)
                {
                    return mLineSeriesList[name];
                }
            }
            return null;
        }

        /// <summary>
        /// 获取线条
        /// </summary>
        /// <param name="name"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        FastLineRenderableSeries? GetLine(string name,string dataType, string axisTitle="")
        {
            // Same lookup-or-create pattern as GetLineWithColor, with the default colour chosen by
            // the running index.
            if (mLineSeriesList.ContainsKey(name) == true)
            {
                return mLineSeriesList[name];
            }

            if (AddLine(name, dataType, axisTitle) == true)
            {
                if (mLineSeriesList.ContainsKey(name) == true)
                {
                    return mLineSeriesList[name];
                }
            }
            return null;
        }

        /// <summary>
        /// 删除线条
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool DelLine(string name)
        {
            //参数曲线
            if (mLineSeriesList.ContainsKey(name) == true)
            {
                // Removes the series from the surface and the name maps. Its Y axis, drag modifier
                // and data-type entries stay, even when it was the last line of its type.
                FastLineRenderableSeries fastLine = mLineSeriesList[name];
                if (mScope != null)
                {
                    mScope.RenderableSeries.Remove(fastLine);
                }
                mLineSeriesList.Remove(name);
            }
            //参数映射
            if (mNameForwardDictionary.ContainsKey(name))
            {
                string showName = mNameForwardDictionary[name];
                mNameForwardDictionary.Remove(name);
                mNameReverseDictionary.Remove(showName);
            }
            // Returns true whether or not the name existed.
            return true;
        }

        /// <summary>
        /// 删除所有实时绘画的线条
        /// </summary>
        /// <returns></returns>
        public bool DelRealAllLine()
        {
            // Removes every line and name mapping but keeps the Y axes, their drag modifiers and
            // the data-type maps, so new lines of the same types reuse the existing axes.
            foreach (KeyValuePair <string, FastLineRenderableSeries> item in mLineSeriesList)
            {
                string name = item.Key;
                FastLineRenderableSeries fastLine = mLineSeriesList[name];
                if (mScope != null)
                {
                    mScope.RenderableSeries.Remove(fastLine);
                }
                //参数映射
                if (mNameForwardDictionary.ContainsKey(name))
                {
                    string showName = mNameForwardDictionary[name];
                    mNameForwardDictionary.Remove(name);
                    mNameReverseDictionary.Remove(showName);
                }
            }
            // The dictionary is cleared after the loop, because removing entries from it while it
            // is being enumerated would throw.
            mLineSeriesList.Clear();
            return true;
        }

        /// <summary>
        /// 删除所有线条
        /// </summary>
        /// <returns></returns>
        bool DelAllLine()
        {
            //参数曲线
            foreach (KeyValuePair<string, FastLineRenderableSeries> item in mLineSeriesList)
            {
                // Full teardown: lines, then axes, then drag modifiers, then every map, leaving
                // the object as it was right after Init apart from the colour index.
                FastLineRenderableSeries fastLine = item.Value;
                if (mScope != null)
                {
                    mScope.RenderableSeries.Remove(fastLine);
                }
            }
            // Cleared only after enumeration, because changing the dictionary inside the foreach
            // would throw.
            mLineSeriesList.Clear();
            //纵坐标
            foreach (KeyValuePair<string, NumericAxis> item in mLineSeriesDataTypeYAxisList)
            {
                NumericAxis yAxis = item.Value;
                if (mScope != null)
                {
                    mScope.YAxes.Remove(yAxis);
                }
            }
            mLineSeriesDataTypeYAxisList.Clear();
            //图例
            if (mLegendControl != null)
            {
                // Hidden rather than collapsed, so the legend keeps its place in the grid layout.
                // AddLine shows it again.
                mLegendControl.Visibility = Visibility.Hidden;
            }
            //纵坐标移动
            foreach (KeyValuePair<string, YAxisDragModifier> item in mLineSeriesDataTypeYAxisDragModifierList)
            {
                var ymod = item.Value;
                if (mModifierGroup != null)
                {
                    // Each modifier is removed from the group explicitly, because clearing the
                    // dictionary alone would leave it attached to the surface.
                    mModifierGroup.ChildModifiers.Remove(ymod);
                }
            }
            mLineSeriesDataTypeYAxisDragModifierList.Clear();
            //参数映射
            mNameForwardDictionary.Clear();
            mNameReverseDictionary.Clear();
            mDataTypeForwardDictionary.Clear();
            mDataTypeReverseDictionary.Clear();
            mYtoAllLineSeriesList.Clear();
            return true;
        }

        /// <summary>
        /// 绘制Annotation
        /// </summary>
        /// <param name="annotationName">标记ID</param>
        /// <param name="X">横坐标</param>
        /// <param name="Y">纵坐标</param>
        /// <param name="R">半径</param>
        /// <returns></returns>
        public bool PlotAnnotation(string annotationName, double X, string dataType, double Y, int R)
        {
            // Needs both the surface and the X axis, so it returns false before Init.
            if (mScope == null)
            {
                return false;
            }
            if (mAxisH == null)
            {
                return false;
            }
            // A marker with the same name is replaced rather than duplicated.
            if (IsAnnotation(annotationName) == true)
            {
                DelAnnotation(annotationName);
            }
            //位置
            CustomAnnotation customAnnotation = new CustomAnnotation
            {
                BorderBrush = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                Background = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(1),
                X1 = X,
                Y1 = Y,
                IsEditable = false,
                XAxisId = mAxisH.Id
            };
            // Two crossing lines of half-length R, drawn in device-independent units. For example,
            // R = 5 gives a plus sign 10 units wide and 10 units tall, centred on (X, Y).
            var pathGeometry = new PathGeometry();
            pathGeometry.AddGeometry(new LineGeometry(new Point(0, R), new Point(0, -R)));
            pathGeometry.AddGeometry(new LineGeometry(new Point(R, 0), new Point(-R, 0)));
            var path = new Path
            {
                Fill = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                Stroke = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                StrokeThickness = 3,
                Data = pathGeometry
            };
            customAnnotation.Content = path;
            // Y is read on this data type's axis. If the type has no axis yet, YAxisId stays at
            // the annotation's default.
            if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
            {
                customAnnotation.YAxisId = mLineSeriesDataTypeYAxisList[dataType].Id;
            }
            mScope.Annotations.Add(customAnnotation);
            // Add cannot hit a duplicate here, because any old entry with this name was removed
            // above.
            mAnnotationsList.Add(annotationName, customAnnotation);
            return true;
        }

        /// <summary>
        /// 绘制横线Annotation
        /// </summary>
        /// <param name="annotationName">标记ID</param>
        /// <param name="Y">纵坐标</param>
        /// <returns></returns>
        public bool PlotHorizontalLineAnnotation(string annotationName, string dataType, double Y)
        {
            if (mScope == null)
            {
                return false;
            }
            if (mAxisH == null)
            {
                return false;
            }
            if (IsAnnotation(annotationName) == true)
            {
                DelAnnotation(annotationName);
            }
            // Stretches across the whole plot at height Y, with its value label drawn on the axis.
            HorizontalLineAnnotation horizontalLine = new HorizontalLineAnnotation
            {
                Stroke = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                StrokeThickness = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                LabelPlacement = LabelPlacement.Axis,
                ShowLabel = true,
                Y1 = Y,
                IsEditable = false,
                XAxisId = mAxisH.Id
            };
            // Binding to the data type's axis keeps the line at the same value when that axis pans
            // or rescales.
            if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
            {
                horizontalLine.YAxisId = mLineSeriesDataTypeYAxisList[dataType].Id;
            }
            mScope.Annotations.Add(horizontalLine);
            mAnnotationsList.Add(annotationName, horizontalLine);
            return true;
        }

        /// <summary>
        /// 绘制竖线Annotation
        /// </summary>
        /// <param name="annotationName">标记ID</param>
        /// <param name="X">横坐标</param>
        /// <returns></returns>
        public bool PlotVerticalLineAnnotation(string annotationName, string dataType, DateTime X)
        {
            if (mScope == null)
            {
                return false;
            }
            if (mAxisH == null)
            {
                return false;
            }
            if (IsAnnotation(annotationName) == true)
            {
                DelAnnotation(annotationName);
            }
            // The label uses the same HH:mm:ss.fff format as the X axis tick labels, so the two
            // read alike.
            VerticalLineAnnotation verticalLine = new VerticalLineAnnotation
            {
                Stroke = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                StrokeThickness = 2,
                VerticalAlignment = VerticalAlignment.Stretch,
                LabelPlacement = LabelPlacement.Axis,
                ShowLabel = true,
                LabelTextFormatting = "HH:mm:ss.fff",
                X1 = X,
                IsEditable = false,
                XAxisId = mAxisH.Id
            };
            // The Y axis only matters for lookup here, since the line stretches over the full
            // height.
            if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
            {
                verticalLine.YAxisId = mLineSeriesDataTypeYAxisList[dataType].Id;
            }
            mScope.Annotations.Add(verticalLine);
            mAnnotationsList.Add(annotationName, verticalLine);
            return true;
        }

        /// <summary>
        /// 是否有Annotashion
        /// </summary>
        /// <param name="name">标记ID</param>
        /// <returns></returns>
        protected bool IsAnnotation(string name)
        {
            return mAnnotationsList.ContainsKey(name);
        }

        /// <summary>
        /// 清除指定标记
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool DelAnnotation(string name)
        {
            if (mScope == null)
            {
                return false;
            }
            // The annotation is located through the dictionary and removed from the surface first,
            // then the dictionary entry is removed.
            foreach (KeyValuePair<string, AnnotationBase> item in mAnnotationsList)
            {
                if (item.Key == name)
                {
                    mScope.Annotations.Remove(item.Value);
                    break;
                }
            }
            if (mAnnotationsList.ContainsKey(name))
            {
                mAnnotationsList.Remove(name);
            }
            // Returns true even when the name was not found; false only means there is no surface.
            return true;
        }

        /// <summary>
        /// 清除所有标记
        /// </summary>
        /// <returns></returns>
        bool DelAllAnnotation()
        {
            if (mScope != null)
            {
                // Clears every annotation on the surface, including any added there directly
                // rather than through these methods.
                mScope.Annotations.Clear();
            }
            mAnnotationsList.Clear();
            return true;
        }

        /// <summary>
        /// 多语言初始化
        /// </summary>
        public void OnInitLanguage()
        {
            // Without a language manager there is no subscription, and the menu keeps the language
            // it was built in.
            LanguageManager? languageManager = AppearanceManager.Current.GetLanguageManager();
            if (languageManager == null)
            {
                return;
            }
            // Each call adds another handler, so each call here leads to one more menu rebuild per
            // language change.
            languageManager.OnChangeLanguage += OnChangeLanguage;
        }

        /// <summary>
        /// 更改语言
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public bool OnChangeLanguage(SYSTEM_LANGUAGE language)
        {
            // The menu is rebuilt out of new WPF elements, which must be created on the UI thread.
            // Dispatcher.Invoke runs the rebuild there and waits for it, so the event can be
            // raised from any thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                OnSetMenuLanguage();
            }));
            return true;
        }

        /// <summary>
        /// 设置菜单语言
        /// </summary>
        /// <returns></returns>
        public bool OnSetMenuLanguage()
        {
            // Builds a new menu in the current language. The new items start with their default
            // check marks, whatever modes the modifiers are currently using.
            LoadContextMenu();
            return true;
        }

        /// <summary>
        /// 绘画坐标轴
        /// </summary>
        /// <returns></returns>
        bool LoadAxis()
        {
            //第一条线依附横坐标
            mAxisH = new DateTimeAxis()
            {
                SubDayTextFormatting = "HH:mm:ss.fff",
            };
            // The resource reference keeps the tick label colour tied to the "ButtonText" theme
            // resource.
            mAxisH.SetResourceReference(NumericAxis.TickTextBrushProperty, "ButtonText");
            mAxisH.DrawMajorGridLines = true;
            mAxisH.DrawMinorGridLines = true;
            mAxisH.DrawMajorTicks = true;
            mAxisH.DrawMajorBands = false;

            ResourceDictionary resource = new ResourceDictionary()
            {
                Source = new System.Uri("cyvaTro;component/LegendResourcesRealTime.xaml", System.UriKind.RelativeOrAbsolute)
            };
            mAxisH.MajorTickLineStyle = (Style)resource["MajorTickLineStyleEx"];
            mAxisH.MajorGridLineStyle = (Style)resource["MajorGridLineStyleEx"];
            mAxisH.MinorGridLineStyle = (Style)resource["MinorGridLineStyleEx"];
            // The 2-unit top border draws a line between the plot area and the time labels.
            mAxisH.BorderThickness = new Thickness(0, 2, 0, 0);
            mAxisH.SetResourceReference(Control.BorderBrushProperty, "ButtonText");
            //X轴自动刷新
            mAxisH.AutoRange = AutoRange.Once;
            //坐标轴变化是否保持相对位置
            mAxisH.IsStaticAxis = true;
            // The null-conditional skips adding the axis if there is no surface, which is why Init
            // creates the surface before calling LoadAxis.
            mScope?.XAxes.Add(mAxisH);
            // The fixed-range table is created here, so SetYDataRangeDefine only takes effect
            // after Init.
            mYAxisVisibleRangeList = new Dictionary<string, DoubleRange>();
            return true;
        }

        /// <summary>
        /// 绘制标记
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="modifierGroup"></param>
        /// <returns></returns>
        bool LoadRolloverModifier(SciChartSurface scope, ModifierGroup modifierGroup)
        {
            if (scope == null)
            {
                return false;
            }
            if (modifierGroup == null)
            {
                return false;
            }
            // Tracks the cursor and shows interpolated values of every line under it in a tooltip,
            // without labels on the axes.
            mRolloverModifier = new RolloverModifier
            {
                Name = "RolloverModifier",
                ShowAxisLabels = false,
                UseInterpolation = true,
                ShowTooltipOn = ShowTooltipOptions.MouseOver
            };
            modifierGroup.ChildModifiers.Add(mRolloverModifier);
            return true;
        }

        /// <summary>
        /// 绘制曲线图例
        /// </summary>
        /// <param name="scopeGrid"></param>
        /// <param name="scope"></param>
        /// <param name="modifierGroup"></param>
        /// <returns></returns>
        bool LoadLegender(Grid scopeGrid, SciChartSurface scope, ModifierGroup modifierGroup)
        {
            if (scope == null)
            {
                return false;
            }
            if (modifierGroup == null)
            {
                return false;
            }
            // This modifier only collects legend data; ShowLegend is false so it draws nothing
            // itself, and the separate SciChartLegend below displays its data.
            var legendModifier = new LegendModifier
            {
                Name = mName + "SciChartLegendModifier",
                GetLegendDataFor = SourceMode.AllSeries,
                ShowLegend = false,
            };
            modifierGroup.ChildModifiers.Add(legendModifier);
            // The modifier group is attached to the surface here, so modifiers added earlier are
            // already in it and later ones join it live.
            scope.ChartModifier = modifierGroup;
            // create legend
            mLegendControl = new SciChartLegend
            {
                Name = mName + "SciChartLegendControl",
                LegendData = legendModifier.LegendData,
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = Orientation.Vertical
            };
            ResourceDictionary resource = new ResourceDictionary()
            {
                Source = new System.Uri("cyvaTro;component/LegendResourcesRealTime.xaml", System.UriKind.RelativeOrAbsolute)
            };
            mLegendControl.Style = (Style)resource["SciChartLegendStyle"];
            // The visibility checkboxes toggle a line's IsVisible, which UpdateRange respects when
            // fitting the Y axes.
            mLegendControl.ShowVisibilityCheckboxes = true;
            mLegendControl.Visibility = Visibility.Visible;
            mLegendControl.Background = new SolidColorBrush(Colors.White);
            scopeGrid.Children.Add(mLegendControl);
            return true;
        }

        /// <summary>
        /// 图表控制
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="modifierGroup"></param>
        /// <returns></returns>
        bool LoadZoomer(SciChartSurface scope, ModifierGroup modifierGroup)
        {
            if (scope == null)
            {
                return false;
            }
            if (modifierGroup == null)
            {
                return false;
            }
            // add zooming, panning, tooltip and hover modifiers
            mRubberBandXyZoomModifier = new RubberBandXyZoomModifier
            {
                Name = "SciChartRubberBandXyZoomModifier",
                IsEnabled = true,
                IsXAxisOnly = false,
                ZoomExtentsY = false,
                IsAnimated = true
            };
            modifierGroup.ChildModifiers.Add(mRubberBandXyZoomModifier);
            // The wheel starts in both-axes mode, matching the default check mark in the context
            // menu.
            mMouseWheelZoomModifier = new MouseWheelZoomModifier
            {
                Name = "SciChartMouseWheelZoomModifier",
                XyDirection = XyDirection.XYDirection
            };
            modifierGroup.ChildModifiers.Add(mMouseWheelZoomModifier);
            // Dragging the X axis pans by default. With ClipModeX None, the view may move past the
            // first or last point.
            mXAxisDragModifier = new XAxisDragModifier
            {
                IsEnabled = true,
                ClipModeX = ClipMode.None,
                Name = "SciChartXAxisDragModifier",
                DragMode = AxisDragModes.Pan
            };
            modifierGroup.ChildModifiers.Add(mXAxisDragModifier);
            // A double-click refits all axes to the data.
            var zoomExtentsModifier = new ZoomExtentsModifier
            {
                Name = "SciChartZoomExtentsModifier",
                ExecuteOn = ExecuteOn.MouseDoubleClick
            };
            modifierGroup.ChildModifiers.Add(zoomExtentsModifier);
            scope.ZoomExtents();
            return true;
        }

        /// <summary>
        /// 右键菜单
        /// </summary>
        /// <returns></returns>
        bool LoadContextMenu()
        {
            // Returns false before Init, when there is no surface or appearance manager to build
            // the menu with.
            if (mScope == null)
            {
                return false;
            }
            if (mAppearanceManager == null)
            {
                return false;
            }
            LanguageManager? languageManager = AppearanceManager.Current.GetLanguageManager();
            Color iconColor = mAppearanceManager.AccentColor;
            // Icons use the inverse of the accent colour. For example, accent (0, 120, 215) gives
            // (255, 135, 40).
            iconColor = Color.FromArgb(255, (byte)(255 - iconColor.R), (byte)(255 - iconColor.G), (byte)(255 - iconColor.B));
            LoadIconByGeometry("appbar.save", iconColor);
            DrawingImage? drawingPencil = LoadIconByGeometry("appbar.refresh", iconColor);
            LoadIconByGeometry("appbar.close", iconColor);
            LoadIconByGeometry("appbar.add", iconColor);
            LoadIconByGeometry("appbar.delete", iconColor);
            DrawingImage? drawZoom = LoadIconByGeometry("appbar.magnify", iconColor);
            DrawingImage? drawMove = LoadIconByGeometry("appbar.cursor.move", iconColor);
            DrawingImage? drawAxisScale = LoadIconByGeometry("appbar.axis.x", iconColor);
            // A new ContextMenu replaces the old one, and the item fields are reassigned, so
            // handlers always act on the current menu.
            mScope.ContextMenu = new ContextMenu();
            //鼠标滚轮
            var pmenuMouseWheelZoom = new MenuItem()
            {
                Header = "鼠标滚轮",
                Icon = new Image() { Source = drawZoom, Width = 18, Height = 18 }
            };
            // Headers are written in Chinese first and switched to English only when the language
            // manager reports English.
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    pmenuMouseWheelZoom.Header = "Mouse Wheel";
                }
            }
            mMouseWheelZoomXItem = new MenuItem()
            {
                Header = "缩放X方向"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mMouseWheelZoomXItem.Header = "Zoom X Direction";
                }
            }
            mMouseWheelZoomXItem.Click += OnClickMenuMouseWheelZoomSwitchX;
            mMouseWheelZoomXItem.IsCheckable = true;
            pmenuMouseWheelZoom.Items.Add(mMouseWheelZoomXItem);
            mMouseWheelZoomYItem = new MenuItem()
            {
                Header = "缩放Y方向"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mMouseWheelZoomYItem.Header = "Zoom Y Direction";
                }
            }
            mMouseWheelZoomYItem.Click += OnClickMenuMouseWheelZoomSwitchY;
            mMouseWheelZoomYItem.IsCheckable = true;
            pmenuMouseWheelZoom.Items.Add(mMouseWheelZoomYItem);
            mMouseWheelZoomXYItem = new MenuItem()
            {
                Header = "同步缩放"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mMouseWheelZoomXYItem.Header = "Zoom Synchronous";
                }
            }
            mMouseWheelZoomXYItem.Click += OnClickMenuMouseWheelZoomSwitchXY;
            mMouseWheelZoomXYItem.IsCheckable = true;
            // The default check marks match the modifier settings from LoadZoomer: wheel in both
            // directions, drag in pan mode.
            mMouseWheelZoomXYItem.IsChecked = true;
            pmenuMouseWheelZoom.Items.Add(mMouseWheelZoomXYItem);
            mScope.ContextMenu.Items.Add(pmenuMouseWheelZoom);
            //轴线拖动
            var pmenuDragZoomAxis = new MenuItem()
            {
                Header = "轴线拖动",
                Icon = new Image() { Source = drawMove, Width = 18, Height = 18 }
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    pmenuDragZoomAxis.Header = "Axis Dragging";
                }
            }
            mDragZoomAxisPanItem = new MenuItem()
            {
                Header = "拖动平移"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mDragZoomAxisPanItem.Header = "Drag Pan";
                }
            }
            mDragZoomAxisPanItem.Click += OnClickMenuDragZoomAxisPan;
            mDragZoomAxisPanItem.IsCheckable = true;
            mDragZoomAxisPanItem.IsChecked = true;
            pmenuDragZoomAxis.Items.Add(mDragZoomAxisPanItem);
            mDragZoomAxisScaleItem = new MenuItem()
            {
                Header = "拖动缩放"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mDragZoomAxisScaleItem.Header = "Drag Zoom";
                }
            }
            mDragZoomAxisScaleItem.Click += OnClickMenuDragZoomAxisScale;
            mDragZoomAxisScaleItem.IsCheckable = true;
            mDragZoomAxisScaleItem.IsChecked = false;
            pmenuDragZoomAxis.Items.Add(mDragZoomAxisScaleItem);
            mScope.ContextMenu.Items.Add(pmenuDragZoomAxis);
            //轴线尺度
            var pmenuScale = new MenuItem()
            {
                Header = "轴线范围",
                Icon = new Image() { Source = drawAxisScale, Width = 18, Height = 18 }
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    pmenuScale.Header = "Axis Range";
                }
            }
            //X轴依附横坐标
            mZoomAxisStaticItem = new MenuItem()
            {
                Header = "固定X轴文字"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mZoomAxisStaticItem.Header = "Fixed X-Axis Text";
                }
            }
            mZoomAxisStaticItem.Click += OnClickMenuZoomAxisStatic;
            mZoomAxisStaticItem.IsCheckable = true;
            // The static-axis item is checked by default, matching IsStaticAxis = true in
            // LoadAxis.
            mZoomAxisStaticItem.IsChecked = true;
            pmenuScale.Items.Add(mZoomAxisStaticItem);
            mZoomAxisScrollItem = new MenuItem()
            {
                Header = "滚动X轴文字"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mZoomAxisScrollItem.Header = "Scroll X-Axis Text";
                }
            }
            mZoomAxisScrollItem.Click += OnClickMenuZoomAxisScroll;
            mZoomAxisScrollItem.IsCheckable = true;
            mZoomAxisScrollItem.IsChecked = false;
            pmenuScale.Items.Add(mZoomAxisScrollItem);
            mZoomXAxisAutoRangeONItem = new MenuItem()
            {
                Header = "启动X轴自适应"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mZoomXAxisAutoRangeONItem.Header = "X-Axis Adaptation ON";
                }
            }
            mZoomXAxisAutoRangeONItem.Click += OnClickMenuZoomXAxisAutoRangeON;
            mZoomXAxisAutoRangeONItem.IsCheckable = true;
            // The ON items start checked. This matches the default mIsYAutoFlag, although LoadAxis
            // starts the X axis at AutoRange.Once rather than Always.
            mZoomXAxisAutoRangeONItem.IsChecked = true;
            pmenuScale.Items.Add(mZoomXAxisAutoRangeONItem);
            mZoomXAxisAutoRangeOFFItem = new MenuItem()
            {
                Header = "关闭X轴自适应"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mZoomXAxisAutoRangeOFFItem.Header = "X-Axis Adaptation OFF";
                }
            }
            mZoomXAxisAutoRangeOFFItem.Click += OnClickMenuZoomXAxisAutoRangeOFF;
            mZoomXAxisAutoRangeOFFItem.IsCheckable = true;
            mZoomXAxisAutoRangeOFFItem.IsChecked = false;
            pmenuScale.Items.Add(mZoomXAxisAutoRangeOFFItem);
            mZoomYAxisAutoRangeONItem = new MenuItem()
            {
                Header = "启动Y轴自适应"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mZoomYAxisAutoRangeONItem.Header = "Y-Axis Adaptation ON";
                }
            }
            mZoomYAxisAutoRangeONItem.Click += OnClickMenuZoomYAxisAutoRangeON;
            mZoomYAxisAutoRangeONItem.IsCheckable = true;
            mZoomYAxisAutoRangeONItem.IsChecked = true;
            pmenuScale.Items.Add(mZoomYAxisAutoRangeONItem);
            mZoomYAxisAutoRangeOFFItem = new MenuItem()
            {
                Header = "关闭Y轴自适应"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mZoomYAxisAutoRangeOFFItem.Header = "Y-Axis Adaptation OFF";
                }
            }
            mZoomYAxisAutoRangeOFFItem.Click += OnClickMenuZoomYAxisAutoRangeOFF;
            mZoomYAxisAutoRangeOFFItem.IsCheckable = true;
            mZoomYAxisAutoRangeOFFItem.IsChecked = false;
            pmenuScale.Items.Add(mZoomYAxisAutoRangeOFFItem);
            mZoomYAxisMoveIsPan = new MenuItem()
            {
                Header = "Y轴平移"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mZoomYAxisMoveIsPan.Header = "Y-Axis Pan";
                }
            }
            mZoomYAxisMoveIsPan.Click += OnClickMenuZoomYAxisMoveIsPan;
            // Y pan and zoom start disabled, because Y auto-range starts on;
            // OnClickMenuZoomYAxisAutoRangeOFF enables them.
            mZoomYAxisMoveIsPan.IsEnabled = false;
            mZoomYAxisMoveIsPan.IsCheckable = true;
            mZoomYAxisMoveIsPan.IsChecked = true;
            pmenuScale.Items.Add(mZoomYAxisMoveIsPan);
            mZoomYAxisMoveIsZoom = new MenuItem()
            {
                Header = "Y轴缩放"
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    mZoomYAxisMoveIsZoom.Header = "Y-Axis Zoom";
                }
            }
            mZoomYAxisMoveIsZoom.Click += OnClickMenuZoomYAxisMoveIsZoom;
            mZoomYAxisMoveIsZoom.IsEnabled = false;
            mZoomYAxisMoveIsZoom.IsCheckable = true;
            mZoomYAxisMoveIsZoom.IsChecked = false;
            pmenuScale.Items.Add(mZoomYAxisMoveIsZoom);
            mScope.ContextMenu.Items.Add(pmenuScale);
            var pmenuOnOffAutoRange = new MenuItem()
            {
                Header = "打开关闭自适应",
                Icon = new Image() { Source = drawingPencil, Width = 18, Height = 18 }
            };
            if (languageManager != null)
            {
                if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                {
                    pmenuOnOffAutoRange.Header = "Adaptive ON/OFF";
                }
            }
            // The top-level item switches X and Y auto-range together, deciding which way to go
            // from the X axis state.
            pmenuOnOffAutoRange.Click += OnClickMenuOnOffAutoRange;
            mScope.ContextMenu.Items.Add(pmenuOnOffAutoRange);
            return true;
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="name">AddLineSegment-000AE076.png</param>
        /// <returns></returns>
        DrawingImage? LoadIconByGeometry(string name,Color color)
        {
            try
            {
                // Icons are XAML files under the assembly's Image folder, named by the resource
                // key with ".xaml" added.
                Uri? uri = new Uri("pack://application:,,,/cyvaTro;component/Image/" + name + ".xaml", UriKind.RelativeOrAbsolute);
                //UriKind.Relative:该Uri是相对的;
                //UriKind.Absolute:该Uri是绝对的;
                //UriKind.RelativeOrAbsolute:根据你给定的Uri，由程序自动决断是相对还是绝对的。
                if (uri == null)
                {
                    return null;
                }
                // The resource is read from the application's resources as a stream; a missing
                // resource gives null or throws, and both paths end in null.
                var stream = Application.GetResourceStream(uri);
                if (stream == null)
                {
                    return null;
                }
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(stream.Stream);
                if (xmlDocument.ChildNodes == null)
                {
                    return null;
                }
                // The file must have exactly two top-level nodes, and the second one must hold
                // exactly one child element with a Data attribute. Any other shape gives no icon.
                if (xmlDocument.ChildNodes.Count != 2)
                {
                    return null;
                }
                var wnd = xmlDocument.ChildNodes[1];
                if (wnd == null)
                {
                    return null;
                }
                if (wnd.ChildNodes == null)
                {
                    return null;
                }
                if (wnd.ChildNodes.Count != 1)
                {
                    return null;
                }
                var path = wnd.ChildNodes[0];
                if(path == null)
                {
                    return null;
                }
                // The cast throws for a node that is not an element, and the catch turns that into
                // null.
                var el = (XmlElement)path;
                if (!el.HasAttribute("Data"))
                {
                    return null;
                }
                // The element is re-parsed as a WPF Path only to read its geometry.
                Path p = (Path)XamlReader.Parse(el.OuterXml);
                if(p == null)
                {
                    return null;
                }
                var myBrush = new SolidColorBrush(color);
                // The same colour is used for fill and outline, with a thin 0.1 pen, so the icon
                // is drawn as a solid shape.
                var myPen = new Pen(myBrush, 0.1);
                return new DrawingImage(new GeometryDrawing(myBrush, myPen, p.Data));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 加载图标
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        BitmapImage? LoadIcon(string name)
        {
            try
            {
                // Loads a PNG from the same Image folder; failures while building the image return
                // null.
                return new BitmapImage(new Uri("pack://application:,,,/cyvaTro;component/Image/" + name + ".png", UriKind.RelativeOrAbsolute));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 菜单导出数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMenuExportData(object sender, EventArgs e)
        {
            // Only CSV files are offered. Cancelling the dialog returns without writing anything.
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "数据文件|*.csv",
                DefaultExt = "csv"
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var fileName = dialog.FileName;
            OnExportDateTimeData(fileName);
        }

        /// <summary>
        /// 菜单显示隐藏图例
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMenuShowHideLegend(object sender, EventArgs e)
        {
            if (mLegendControl == null)
            {
                return;
            }
            // Switches between Visible and Hidden; Hidden keeps the legend's layout slot.
            if (mLegendControl.Visibility == Visibility.Visible)
            {
                mLegendControl.Visibility = Visibility.Hidden;
            }
            else
            {
                mLegendControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 菜单显示所有线条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMenuShowAllLines(object sender, EventArgs e)
        {
            if (mLineSeriesList == null)
            {
                return;
            }
            // Shows every line again, which also brings them back into UpdateRange fitting.
            foreach (var item in mLineSeriesList.Values)
            {
                item.IsVisible = true;
            }
        }

        /// <summary>
        /// 菜单隐藏所有线条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMenuHideAllLines(object sender, EventArgs e)
        {
            if (mLineSeriesList == null)
            {
                return;
            }
            foreach (var item in mLineSeriesList.Values)
            {
                item.IsVisible = false;
            }
        }

        /// <summary>
        /// 菜单删除所有数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMenuDelAllLines(object sender, EventArgs e)
        {
            // Every field it uses must exist, so it does nothing before Init.
            if (mScope == null)
            {
                return;
            }
            if (mLineSeriesList == null)
            {
                return;
            }
            if (mLineSeriesDataTypeYAxisList == null)
            {
                return;
            }
            if (mLegendControl == null)
            {
                return;
            }
            if (mModifierGroup == null)
            {
                return;
            }
            if (mLineSeriesDataTypeYAxisDragModifierList == null)
            {
                return;
            }
            //参数曲线
            foreach (var item in mLineSeriesList.Values)
            {
                // Removes lines, Y axes and drag modifiers, but unlike DelAllLine it keeps the
                // name and data-type maps, the per-type name lists and the annotations.
                mScope.RenderableSeries.Remove(item);
            }
            mLineSeriesList.Clear();
            //纵坐标
            foreach (var item in mLineSeriesDataTypeYAxisList.Values)
            {
                mScope.YAxes.Remove(item);
            }
            mLineSeriesDataTypeYAxisList.Clear();
            //图例
            mLegendControl.Visibility = Visibility.Hidden;
            //纵坐标移动
            foreach (var item in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                mModifierGroup.ChildModifiers.Remove(item);
            }
            mLineSeriesDataTypeYAxisDragModifierList.Clear();
        }

        /// <summary>
        /// 菜单设置鼠标滚轮支持X方向
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMenuMouseWheelZoomSwitchX(object sender, EventArgs e)
        {
            // The three wheel items work as one exclusive group: this one is checked, the other
            // two are cleared, and the wheel zooms X only.
            if (mMouseWheelZoomModifier != null)
            {
                if (mMouseWheelZoomXItem != null)
                {
                    mMouseWheelZoomXItem.IsChecked = true;
                }
                if (mMouseWheelZoomYItem != null)
                {
                    mMouseWheelZoomYItem.IsChecked = false;
                }
                if (mMouseWheelZoomXYItem != null)
                {
                    mMouseWheelZoomXYItem.IsChecked = false;
                }
                mMouseWheelZoomModifier.XyDirection = XyDirection.XDirection;
            }
        }

        void OnClickMenuMouseWheelZoomSwitchY(object sender, EventArgs e)
        {
            if (mMouseWheelZoomModifier != null)
            {
                if (mMouseWheelZoomXItem != null)
                {
                    mMouseWheelZoomXItem.IsChecked = false;
                }
                if (mMouseWheelZoomYItem != null)
                {
                    mMouseWheelZoomYItem.IsChecked = true;
                }
                if (mMouseWheelZoomXYItem != null)
                {
                    mMouseWheelZoomXYItem.IsChecked = false;
                }
                mMouseWheelZoomModifier.XyDirection = XyDirection.YDirection;
            }
        }

        void OnClickMenuMouseWheelZoomSwitchXY(object sender, EventArgs e)
        {
            if (mMouseWheelZoomModifier != null)
            {
                if (mMouseWheelZoomXItem != null)
                {
                    mMouseWheelZoomXItem.IsChecked = false;
                }
                if (mMouseWheelZoomYItem != null)
                {
                    mMouseWheelZoomYItem.IsChecked = false;
                }
                if (mMouseWheelZoomXYItem != null)
                {
                    mMouseWheelZoomXYItem.IsChecked = true;
                }
                mMouseWheelZoomModifier.XyDirection = XyDirection.XYDirection;
            }
        }

        /// <summary>
        /// 测试拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMenuDragZoomAxisPan(object sender, EventArgs e)
        {
            // Pan mode goes to the X drag modifier and to every Y drag modifier that exists now.
            // Axes created later start in Pan anyway.
            if (mXAxisDragModifier != null)
            {
                mXAxisDragModifier.DragMode = AxisDragModes.Pan;
            }
            foreach (YAxisDragModifier item in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                item.DragMode = AxisDragModes.Pan;
            }
            if (mDragZoomAxisPanItem != null)
            {
                mDragZoomAxisPanItem.IsChecked = true;
            }
            if (mDragZoomAxisScaleItem != null)
            {
                mDragZoomAxisScaleItem.IsChecked = false;
            }
        }

        void OnClickMenuDragZoomAxisScale(object sender, EventArgs e)
        {
            if (mXAxisDragModifier != null)
            {
                mXAxisDragModifier.DragMode = AxisDragModes.Scale;
            }
            foreach (var item in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                item.DragMode = AxisDragModes.Scale;
            }
            if (mDragZoomAxisPanItem != null)
            {
                mDragZoomAxisPanItem.IsChecked = false;
            }
            if (mDragZoomAxisScaleItem != null)
            {
                mDragZoomAxisScaleItem.IsChecked = true;
            }
        }

        /// <summary>
        /// A static axis keeps its labels in place while the values under them change; the scroll
        /// item turns this off so labels move with the data.
        /// </summary>
        void OnClickMenuZoomAxisStatic(object sender, EventArgs e)
        {
            if (mAxisH != null)
            {
                mAxisH.IsStaticAxis = true;
            }
            if (mZoomAxisStaticItem != null)
            {
                mZoomAxisStaticItem.IsChecked = true;
            }
            if (mZoomAxisScrollItem != null)
            {
                mZoomAxisScrollItem.IsChecked = false;
            }
        }

        void OnClickMenuZoomAxisScroll(object sender, EventArgs e)
        {
            if (mAxisH != null)
            {
                mAxisH.IsStaticAxis = false;
            }
            if (mZoomAxisStaticItem != null)
            {
                mZoomAxisStaticItem.IsChecked = false;
            }
            if (mZoomAxisScrollItem != null)
            {
                mZoomAxisScrollItem.IsChecked = true;
            }
        }

        /// <summary>
        /// With AutoRange.Always, the X axis refits to the data on every redraw, which undoes
        /// manual panning or zooming on X.
        /// </summary>
        void OnClickMenuZoomXAxisAutoRangeON(object sender, EventArgs e)
        {
            if (mAxisH != null)
            {
                mAxisH.AutoRange = AutoRange.Always;
            }
            if (mZoomXAxisAutoRangeONItem != null)
            {
                mZoomXAxisAutoRangeONItem.IsChecked = true;
            }
            if (mZoomXAxisAutoRangeOFFItem != null)
            {
                mZoomXAxisAutoRangeOFFItem.IsChecked = false;
            }
        }

        void OnClickMenuZoomXAxisAutoRangeOFF(object sender, EventArgs e)
        {
            if (mAxisH != null)
            {
                mAxisH.AutoRange = AutoRange.Never;
            }
            if (mZoomXAxisAutoRangeONItem != null)
            {
                mZoomXAxisAutoRangeONItem.IsChecked = false;
            }
            if (mZoomXAxisAutoRangeOFFItem != null)
            {
                mZoomXAxisAutoRangeOFFItem.IsChecked = true;
            }
        }

        void OnClickMenuZoomYAxisAutoRangeON(object sender, EventArgs e)
        {
            // The Y flag only changes while X auto-range is not Always. If X is already Always,
            // the flag is left as it is.
            if (mAxisH != null && mAxisH.AutoRange != AutoRange.Always)
            {
                mIsYAutoFlag = true;
            }
            //稳定一点纵坐标
            foreach (KeyValuePair<string, NumericAxis> item in mLineSeriesDataTypeYAxisList)
            {
                NumericAxis yAxis = item.Value;
                // The Y axes stay at Never, because their range is set by UpdateRange rather than
                // by the chart.
                yAxis.AutoRange = AutoRange.Never;
            }
            if (mZoomYAxisAutoRangeONItem != null)
            {
                mZoomYAxisAutoRangeONItem.IsChecked = true;
            }
            if (mZoomYAxisAutoRangeOFFItem != null)
            {
                mZoomYAxisAutoRangeOFFItem.IsChecked = false;
            }
            // Y pan and zoom are disabled because the next UpdateRange call would overwrite a
            // manual Y range.
            if (mZoomYAxisMoveIsPan != null)
            {
                mZoomYAxisMoveIsPan.IsEnabled = false;
            }
            if (mZoomYAxisMoveIsZoom != null)
            {
                mZoomYAxisMoveIsZoom.IsEnabled = false;
            }
        }

        void OnClickMenuZoomYAxisAutoRangeOFF(object sender, EventArgs e)
        {
            // As in the ON handler, the flag only changes while X auto-range is not Always.
            if (mAxisH != null && mAxisH.AutoRange != AutoRange.Always)
            {
                mIsYAutoFlag = false;
            }
            //设置强制量程
            foreach (KeyValuePair<string, NumericAxis> item in mLineSeriesDataTypeYAxisList)
            {
                NumericAxis yAxis = item.Value;
                yAxis.AutoRange = AutoRange.Never;
                // Each axis falls back to its fixed range if one was defined; otherwise it keeps
                // whatever range it last had.
                if (GetYAxisVisibleRange(yAxis.Name, out DoubleRange? range))
                {
                    if (range != null)
                    {
                        yAxis.VisibleRange = range;
                    }
                }
            }
            if (mZoomYAxisAutoRangeONItem != null)
            {
                mZoomYAxisAutoRangeONItem.IsChecked = false;
            }
            if (mZoomYAxisAutoRangeOFFItem != null)
            {
                mZoomYAxisAutoRangeOFFItem.IsChecked = true;
            }
            if (mZoomYAxisMoveIsPan != null)
            {
                mZoomYAxisMoveIsPan.IsEnabled = true;
            }
            if (mZoomYAxisMoveIsZoom != null)
            {
                mZoomYAxisMoveIsZoom.IsEnabled = true;
            }
        }

        /// <summary>
        /// 根据名称获取量程
        /// </summary>
        /// <param name="name"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        bool GetYAxisVisibleRange(string name, out DoubleRange?range)
        {
            // Always returns true; a null range means no definition exists, so callers must test
            // range rather than the return value.
            range = null;
            if (mYAxisVisibleRangeList != null)
            {
                if (mYAxisVisibleRangeList.ContainsKey(name))
                {
                    range = mYAxisVisibleRangeList[name];
                }
            }
            return true;
        }

        /// <summary>
        /// 设置参数量程定义
        /// </summary>
        /// <param name="dataRangesStr">参数[量程]范围;参数[量程]范围;</param>
        /// <returns></returns>
        public bool SetYDataRangeDefine(string dataRangesStr)
        {
            // Expected format is "name=[min,max];name=[min,max]". For example,
            // "Temp=[0,100];Press=[-1,5]" stores Temp as 0..100 and Press as -1..5.
            string[] dataRanges = dataRangesStr.Split(';', StringSplitOptions.RemoveEmptyEntries);
            foreach (string dataRange in dataRanges)
            {
                // An entry must split into exactly two parts around '='. A name containing '=' or
                // an entry with an empty side is skipped.
                string[] dataRangeArray = dataRange.Split('=', StringSplitOptions.RemoveEmptyEntries);
                if (dataRangeArray != null)
                {
                    if (dataRangeArray.Length == 2)
                    {
                        //曲线名称
                        string strName = dataRangeArray[0];
                        // Brackets are removed before splitting on commas, so "[0,100]" and
                        // "0,100" both parse to the two numbers.
                        string[] dataRangeItemArray = dataRangeArray[1].Replace("[", "").Replace("]", "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                        if (dataRangeItemArray != null)
                        {
                            if (dataRangeItemArray.Length == 2)
                            {
                                string strMin = dataRangeItemArray[0];
                                string strMax = dataRangeItemArray[1];
                                double min = 0;
                                double max = 0;
                                // Both numbers are parsed with the current culture, and the entry
                                // is skipped if either fails.
                                if (double.TryParse(strMin, out min) == true && double.TryParse(strMax, out max) == true)
                                {
                                    // Before Init the table does not exist yet and the entry is
                                    // dropped.
                                    if (mYAxisVisibleRangeList != null)
                                    {
                                        // A repeated name replaces its earlier range; the new
                                        // range is applied when an axis is created or Y auto-range
                                        // is turned off.
                                        if (mYAxisVisibleRangeList.ContainsKey(strName))
                                        {
                                            //是否需要动态绘制
                                            mYAxisVisibleRangeList[strName] = new DoubleRange(min, max);
                                        }
                                        else
                                        {
                                            mYAxisVisibleRangeList.Add(strName, new DoubleRange(min, max));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        void OnClickMenuZoomYAxisMoveIsPan(object sender, EventArgs e)
        {
            // While Y auto-range is on, the menu mode is ignored; the item is also disabled then.
            if (mZoomYAxisAutoRangeONItem != null)
            {
                if (mZoomYAxisAutoRangeONItem.IsChecked == true)
                {
                    return;
                }
            }
            foreach (KeyValuePair<string, YAxisDragModifier> item in mLineSeriesDataTypeYAxisDragModifierList)
            {
                YAxisDragModifier yaxis = item.Value;
                yaxis.DragMode = AxisDragModes.Pan;
            }
            if (mZoomYAxisMoveIsPan != null)
            {
                mZoomYAxisMoveIsPan.IsChecked = true;
            }
            if (mZoomYAxisMoveIsZoom != null)
            {
                mZoomYAxisMoveIsZoom.IsChecked = false;
            }
        }

        void OnClickMenuZoomYAxisMoveIsZoom(object sender, EventArgs e)
        {
            if (mZoomYAxisAutoRangeONItem != null)
            {
                if (mZoomYAxisAutoRangeONItem.IsChecked == true)
                {
                    return;
                }
            }
            foreach (KeyValuePair<string, YAxisDragModifier> item in mLineSeriesDataTypeYAxisDragModifierList)
            {
                YAxisDragModifier yaxis = item.Value;
                yaxis.DragMode = AxisDragModes.Scale;
            }
            if (mZoomYAxisMoveIsPan != null)
            {
                mZoomYAxisMoveIsPan.IsChecked = false;
            }
            if (mZoomYAxisMoveIsZoom != null)
            {
                mZoomYAxisMoveIsZoom.IsChecked = true;
            }
        }

        /// <summary>
        /// 菜单&快捷键开关显示相同类型自动缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnClickMenuOnOffAutoRange(object sender, EventArgs e)
        {
            if (mAxisH == null)
            {
                return;
            }
            // The combined toggle reads only the X axis. With X at Always, both axes are switched
            // off; otherwise both are switched on.
            if (mAxisH.AutoRange == AutoRange.Always)
            {
                SetAutoRange(false);
            }
            else
            {
                SetAutoRange(true);
            }
        }

        /// <summary>
        /// 打开自动量程调节
        /// </summary>
        /// <param name="isON"></param>
        /// <returns></returns>
        public bool SetAutoRange(bool isON)
        {
            // ON sets X to Always and sets mIsYAutoFlag unconditionally, unlike the separate Y
            // menu handler. It also updates every related check mark.
            if(isON)
            {
                //X轴套用
                if (mAxisH != null)
                {
                    mAxisH.AutoRange = AutoRange.Always;
                }
                if (mZoomXAxisAutoRangeONItem != null)
                {
                    mZoomXAxisAutoRangeONItem.IsChecked = true;
                }
                if (mZoomXAxisAutoRangeOFFItem != null)
                {
                    mZoomXAxisAutoRangeOFFItem.IsChecked = false;
                }
                mIsYAutoFlag = true;
                //Y轴套用
                foreach (var item in mLineSeriesDataTypeYAxisList.Values)
                {
                    // The Y axes stay at Never, because UpdateRange sets their range while the
                    // flag is on.
                    item.AutoRange = AutoRange.Never;
                }
                if (mZoomYAxisAutoRangeONItem != null)
                {
                    mZoomYAxisAutoRangeONItem.IsChecked = true;
                }
                if (mZoomYAxisAutoRangeOFFItem != null)
                {
                    mZoomYAxisAutoRangeOFFItem.IsChecked = false;
                }
                //Y轴拖动会引起频率恢复到原始
                if (mZoomYAxisMoveIsPan != null)
                {
                    // Y pan and zoom are disabled while automatic fitting would overwrite them.
                    mZoomYAxisMoveIsPan.IsEnabled = false;
                }
                if (mZoomYAxisMoveIsZoom != null)
                {
                    mZoomYAxisMoveIsZoom.IsEnabled = false;
                }
            }
            else
            {
                //X轴套用
                if (mAxisH != null)
                {
                    // OFF freezes X at its current range and clears the Y flag, so UpdateRange
                    // stops moving the Y axes.
                    mAxisH.AutoRange = AutoRange.Never;
                }
                if (mZoomXAxisAutoRangeONItem != null)
                {
                    mZoomXAxisAutoRangeONItem.IsChecked = false;
                }
                if (mZoomXAxisAutoRangeOFFItem != null)
                {
                    mZoomXAxisAutoRangeOFFItem.IsChecked = true;
                }
                mIsYAutoFlag = false;
                //强制输出一次
                foreach (var item in mLineSeriesDataTypeYAxisList.Values)
                {
                    // The lock is taken per axis so this update does not run in the middle of an
                    // UpdateRange pass.
                    lock (_lockObj)
                    {
                        item.AutoRange = AutoRange.Never;
                    }
                }
                if (mZoomYAxisAutoRangeONItem != null)
                {
                    mZoomYAxisAutoRangeONItem.IsChecked = false;
                }
                if (mZoomYAxisAutoRangeOFFItem != null)
                {
                    mZoomYAxisAutoRangeOFFItem.IsChecked = true;
                }
                //Y轴拖动会引起频率恢复到原始
                if (mZoomYAxisMoveIsPan != null)
                {
                    // With Y fitting off, the user may pan or zoom the Y axes by dragging.
                    mZoomYAxisMoveIsPan.IsEnabled = true;
                }
                if (mZoomYAxisMoveIsZoom != null)
                {
                    mZoomYAxisMoveIsZoom.IsEnabled = true;
                }
            }
            return true;
        }

        /// <summary>
        /// 导出参数列表数据到文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        bool OnExportDateTimeData(string fileName)
        {
            try
            {
                // Keys and values come from the same dictionary with no changes in between, so
                // names[i] matches fastLines[i].
                string[] names = mLineSeriesList.Keys.ToArray();
                FastLineRenderableSeries[] fastLines = mLineSeriesList.Values.ToArray();
                int nameNum = names.Count();
                //数据
                XyDataSeries<DateTime, double>[] dataSeries = new XyDataSeries<DateTime, double>[nameNum];
                int maxPointNum = 0;
                for (int i = 0; i < nameNum; i++)
                {
                    // The direct cast throws for a line with a different series type, and the
                    // catch turns that into false.
                    dataSeries[i] = (XyDataSeries<DateTime, double>)fastLines[i].DataSeries;
                    // The row count is set by the longest series; shorter series are padded below.
                    maxPointNum = Math.Max(maxPointNum, dataSeries[i].Count);
                }
                string formatLine = "";
                //创建文件
                StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8);
                //写表头
                formatLine = "编号, ";
                // Each line takes three columns after the row number: the formatted time, the tick
                // count and the value. The header labels them with a blank, the time label and the
                // line name.
                for (int i = 0; i < nameNum; i++)
                {
                    formatLine += " , 时间, " + names[i]+", ";
                }
                //中文
                LanguageManager? languageManager = AppearanceManager.Current.GetLanguageManager();
                // The English header replaces the Chinese one only when the language manager
                // reports English.
                if (languageManager != null)
                {
                    if (languageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
                    {
                        formatLine = "NO, ";
                        for (int i = 0; i < nameNum; i++)
                        {
                            formatLine += " , Time, " + names[i] + ", ";
                        }
                    }
                }
                sw.WriteLine(formatLine);
                //写数据
                for (int j = 0; j < maxPointNum; j++)
                {
                    formatLine = j.ToString() + ", ";
                    for (int i = 0; i < nameNum; i++)
                    {
                        // A series with fewer points gets three empty cells, keeping later columns
                        // aligned. For example, with lengths 5 and 3, rows 3 and 4 are blank for
                        // the second line.
                        if (dataSeries[i].XValues.Count > j)
                        {
                            // The readable time is followed by the raw Ticks value, so the exact
                            // time can be recovered even though the text shows only milliseconds.
                            formatLine += (dataSeries[i].XValues[j].ToString("yyyy.MM.dd HH:mm:ss.fff")) + ", ";
                            formatLine += (dataSeries[i].XValues[j].Ticks) + ", ";
                            formatLine += dataSeries[i].YValues[j].ToString() + ", ";
                        }
                        else
                        {
                            formatLine += " , , , ";
                        }
                    }
                    sw.WriteLine(formatLine);
                }
                // The file is closed before the confirmation dialog opens, so the data is on disk
                // by the time the user sees it.
                sw.Close();
                // The message follows the current language, and falls back to Chinese when there
                // is no language manager.
                ModernUIMessageDialog dialog = new ModernUIMessageDialog();
                if (languageManager != null)
                {
                    if (languageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        dialog.ShowDialog("导出数据到文件：" + "\r\n" + fileName, "成功", MessageBoxButton.OK, MessageBoxImage.Information,SYSTEM_LANGUAGE.CHINESE);
                    }
                    else
                    {
                        dialog.ShowDialog("Export data to file: "+"\r\n" + fileName, "DONE", MessageBoxButton.OK, MessageBoxImage.Information, SYSTEM_LANGUAGE.CHINESE);
                    }
                }
                else
                {
                    dialog.ShowDialog("导出数据到文件：" + "\r\n" + fileName, "成功", MessageBoxButton.OK, MessageBoxImage.Information, SYSTEM_LANGUAGE.CHINESE);
                }
            }
            catch
            {
                // Any failure, such as a locked file or a failed cast, ends the export with false
                // and shows no message.
                return false;
            }
            return true;
        }
    }
}
