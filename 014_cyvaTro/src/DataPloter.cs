/*
 * Wraps one SciChartSurface so that callers can plot named curves using plain string keys.
 * PlotData fetches a curve through GetLine, which creates it on first use through AddLine. Each
 * distinct data type gets its own left-hand Y axis and Y-axis drag modifier, and every curve binds
 * to the single shared X axis. Caller names and data types map to generated identifiers that
 * become element names and axis Ids, and the forward, reverse and per-type dictionaries must stay
 * in step with the series, axes and modifiers on the chart. Init must run first, because it builds
 * the surface, X axis, legend, modifiers and context menu that the other methods rely on or test
 * for null. The menu handlers and SetAutoRange switch zoom, drag and range modes; with Y
 * auto-ranging on, the Y axes stay at AutoRange.Never and UpdateRange sets their ranges from the
 * visible data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using sriModernUI;
using sriModernUI.Presentation;

namespace cyvaTro
{
    /// <summary>
    /// One instance drives one chart. Every dictionary below refers to series, axes, modifiers or
    /// annotations that live on the surface Init creates, so a change to one side without the other
    /// leaves them out of step. Deletion methods therefore remove the chart object and the
    /// dictionary entry together.
    /// </summary>
    public class DataPloter
    {
        /// <summary>
        /// Captured from AppearanceManager.Current in Init. LoadContextMenu returns without
        /// building a menu while this is still null, so a menu only exists after Init.
        /// </summary>
        private AppearanceManager mAppearanceManager;
        /// <summary>
        /// Shared by UpdateRange's scan of the per-type curve lists and by SetAutoRange when it
        /// switches Y axes off. The Y-axis change in SetAutoRange therefore waits for a scan that
        /// is already running.
        /// </summary>
        private readonly object _lockObj = new object();
        /// <summary>
        /// Point limit handed to each new XyDataSeries as FifoCapacity. With 0 or less, new series
        /// get no limit. Init sets it with a default of 200, and only series created after Init use
        /// it.
        /// </summary>
        private int mFifoCapacity;

        //图表名称
        private string mName;

        //图表控件
        private SciChartSurface mScope;    
        //图表修改器管理
        private ModifierGroup mModifierGroup;    
        //横轴
        private NumericAxis mAxisH;
        //纵轴范围列表:<name: DoubleRange>
        private Dictionary<string, DoubleRange> mYAxisVisibleRangeList;
        //曲线悬浮指示器表
        private RolloverModifier mRolloverModifier;
        //曲线显示状态图控件
        private SciChartLegend mLegendControl;
        //矩形缩放
        private RubberBandXyZoomModifier mRubberBandXyZoomModifier;
        //鼠标滚轮缩放
        private MouseWheelZoomModifier mMouseWheelZoomModifier;
        //横轴拖动
        private XAxisDragModifier mXAxisDragModifier;
        //曲线列表:<曲线名称,曲线]:一个曲线名称只能对应一条曲线
        public Dictionary<string, FastLineRenderableSeries> mLineSeriesList;     
        //曲线总条数
        private int mLineSeriesTotalCount;
        //曲线宽度
        private int mLineSize;  
        //按数值类型记录的曲线集合字典:<数值类型,曲线名称> 
        public Dictionary<string, List<string>> mYtoAllLineSeriesList; 
        //按数值类型保存的纵轴
        private Dictionary<string, NumericAxis> mLineSeriesDataTypeYAxisList;
        //按数值类型保存的纵轴拖动事件处理
        private Dictionary<string, YAxisDragModifier> mLineSeriesDataTypeYAxisDragModifierList;   
        //曲线名称的正向转换保存数据，将原始名称永久保存且无限
        private Dictionary<string, string> mNameForwardDictionary;          
        //曲线名称的反向转换保存数据，但为了保证曲线数据更新保存速度，只保存有限的名称（当前存在的名称）
        private Dictionary<string, string> mNameReverseDictionary;          
        //数据类型正向转换保存数据
        private Dictionary<string, string> mDataTypeForwardDictionary;     
        //数据类型反向转换保存数据，但为了保证曲线数据更新保存速度，只保存有限的名称（当前存在的名称）
        private Dictionary<string, string> mDataTypeReverseDictionary;    
        //曲线的附加标注列表
        private Dictionary<string, AnnotationBase> mAnnotationsList;
        //曲线变化后是否自动响应
        private bool mIsYAutoFlag;

        // 上下文菜单
        //杂项菜单
        private MenuItem mMouseWheelZoomXItem;
        /// <summary>
        /// Checkable context-menu items, recreated each time LoadContextMenu runs. The click
        /// handlers set every item of a group by hand, so that exactly one choice of each pair or
        /// trio shows as checked and matches the modifier state they switched.
        /// </summary>
        private MenuItem mMouseWheelZoomYItem;
        private MenuItem mMouseWheelZoomXYItem;
        private MenuItem mDragZoomAxisPanItem;
        private MenuItem mDragZoomAxisScaleItem;
        private MenuItem mZoomAxisStaticItem;
        private MenuItem mZoomAxisScrollItem;
        private MenuItem mZoomXAxisAutoRangeONItem;
        private MenuItem mZoomXAxisAutoRangeOFFItem;
        private MenuItem mZoomYAxisAutoRangeONItem;
        private MenuItem mZoomYAxisAutoRangeOFFItem;
        private MenuItem mZoomYAxisMoveIsPan;
        private MenuItem mZoomYAxisMoveIsZoom;
        #region 图表初始化

        /// <summary>
        /// Creates only the dictionaries. The surface, X axis, legend, modifier group and menu
        /// items stay null until Init, and the methods that use them either test for null or depend
        /// on Init having run.
        /// </summary>
        public DataPloter()
        {
            //生成曲线映射表
            mLineSeriesList = new Dictionary<string, FastLineRenderableSeries>();
            // Running count that picks each new curve's colour index. Only AddLine and
            // AddLineWithColor change it; no deletion resets it.
            mLineSeriesTotalCount = 0;
            mLineSize = 1;

            mLineSeriesDataTypeYAxisList = new Dictionary<string, NumericAxis>();
            mLineSeriesDataTypeYAxisDragModifierList = new Dictionary<string, YAxisDragModifier>();

            mNameForwardDictionary = new Dictionary<string, string>();
            mNameReverseDictionary = new Dictionary<string, string>();

            mDataTypeForwardDictionary = new Dictionary<string, string>();
            mDataTypeReverseDictionary = new Dictionary<string, string>();

            mAnnotationsList = new Dictionary<string, AnnotationBase>();
            mYtoAllLineSeriesList = new Dictionary<string, List<string>>();
            // Y auto-ranging starts on, matching the default check on the Y auto-range ON menu
            // item and the disabled manual Y pan and zoom items.
            mIsYAutoFlag = true;
        }
        /// <summary>
        ///     初始化Ploter
        /// </summary>
        /// <param name="name">Ploter的唯一名称</param>
        /// <param name="scopeGrid">表格</param>
        /// <param name="fifoCapacity"></param>
        public bool Init(string name, Grid scopeGrid, int fifoCapacity = 200)
        {

            // The same name becomes the surface's WPF Name and the prefix of the legend element
            // names. It must therefore be a valid WPF element name, or the Name assignment throws.
            mName = name;
            mAppearanceManager = AppearanceManager.Current;
            // AddLine reads this value for every series it creates from now on. Series that
            // already exist keep the capacity they were given.
            mFifoCapacity = fifoCapacity;

            // The runtime license is registered before the surface below is constructed.
            SciChartSurface.SetRuntimeLicenseKey("YOUR-SCICHART-RUNTIME-LICENSE-KEY");
            
            //初始化图表
            mScope = new SciChartSurface()
            {
                Name = name,
                MaxFrameRate = 100,
                Margin = new Thickness(2),
                Background = new SolidColorBrush(Colors.White),
            };

            //设置当前皮肤为：SciChartv7Navy
            SciChart.Charting.ThemeManager.SetTheme(mScope, "SciChartv7Navy");

            //添加到当前表格
            scopeGrid.Children.Add(mScope);

            //初始化图表修改器组
            mModifierGroup = new ModifierGroup();
            // Subscribes to language changes before the menu is first built. Each later change
            // rebuilds the whole menu through OnSetMenuLanguage.
            OnInitLanguage();
            //加载插件
            LoadAxis();
            // The call order matters. LoadAxis creates mAxisH, which every new curve and
            // annotation binds to. The rollover modifier joins the group before LoadLegender makes
            // the group the surface's ChartModifier, and LoadZoomer then adds its modifiers to
            // that same group.
            LoadRolloverModifier(mScope, mModifierGroup);
            
            LoadLegender(scopeGrid, mScope, mModifierGroup);
            LoadZoomer(mScope, mModifierGroup);
            // Built last, because LoadContextMenu needs both mScope and mAppearanceManager, which
            // are set above.
            LoadContextMenu();

            // Always reports true. The boolean results of the individual loaders are not passed on
            // to the caller.
            return true;
        }

        /// <summary>
        ///     初始化
        /// </summary>
        /// <returns></returns>
        public bool InitPloter()
        {
            // Removes every curve, Y axis, drag modifier, name and data-type mapping and
            // annotation. It then calls ZoomExtents so the surface fits its ranges to what is
            // left.
            ClearPloter();

            if (mScope!=null)
            {
                mScope.ZoomExtents();
            }

            return true;
        }
        /// <summary>
        ///     清空
        /// </summary>
        /// <returns></returns>
        public bool ResetPloter()
        {
            // Performs the same steps as ClearPloter: curves together with their axes and mappings
            // first, then the annotations.
            DelAllLine();
            DelAllAnnotation();

            return true;
        }

        /// <summary>
        ///     清空
        /// </summary>
        /// <returns></returns>
        public bool ClearPloter()
        {
            DelAllLine();      
            DelAllAnnotation();      

            return true;
        }

        /// <summary>
        ///     设置曲线显示图标
        /// </summary>
        /// <param name="leftMargin">左侧的间距</param>
        /// /// <param name="orientation">显示方向，默认垂直</param>
        /// <param name="horizontalAlignment">(HorizontalAlignment.Left)对齐</param>
        /// /// <param name="verticalAlignment">(VerticalAlignment.Top)对齐</param>
        public bool SetLegendeLeftMargin(int leftMargin,
            System.Windows.Controls.Orientation orientation = System.Windows.Controls.Orientation.Vertical,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment verticalAlignment = VerticalAlignment.Top)
        {
            if (mLegendControl==null)
            {
                return false;
            }

            // The margin is negated, so leftMargin 30 gives Thickness(-30,0,0,0) and pulls the
            // legend 30 pixels left of its aligned position.
            mLegendControl.Margin = new Thickness(-leftMargin, 0, 0, 0);
            mLegendControl.Orientation = orientation;
            mLegendControl.HorizontalAlignment = horizontalAlignment;
            mLegendControl.VerticalAlignment = verticalAlignment;
            // Horizontal and vertical layouts take their legend style from separate resource
            // files, each loaded anew on every call. Both files are looked up under the key
            // SciChartLegendStyle.
            if (orientation==System.Windows.Controls.Orientation.Horizontal)
            {
                ResourceDictionary resource1 = new ResourceDictionary();
                resource1.Source = new Uri("cyvaTro;component/LegendResourcesRealTimeH.xaml", UriKind.RelativeOrAbsolute);
                mLegendControl.Style = (Style)resource1["SciChartLegendStyle"];
            }
            else
            {
                ResourceDictionary resource1 = new ResourceDictionary();
                resource1.Source = new Uri("cyvaTro;component/LegendResourcesRealTime.xaml", UriKind.RelativeOrAbsolute);
                mLegendControl.Style = (Style)resource1["SciChartLegendStyle"];
            }


            return true;
        }
        /// <summary>
        ///     设置曲线字体大小
        /// </summary>
        /// <param name="fontSize">字体大小</param>
        public bool SetLegenderFontSize(int fontSize)
        {
            if (mLegendControl==null)
            {
                return false;
            }

            mLegendControl.FontSize = fontSize;

            return true;
        }

        /// <summary>
        ///     设置曲线线条粗细
        /// </summary>
        /// <param name="lineSize">线条粗细像素值</param>
        public bool SetPloterLineSize(int lineSize)
        {
            // Only curves created after this call use the new width, because AddLine reads it when
            // it builds a series. AddLine clamps it to at least 1, so 0 or a negative value draws
            // 1-pixel lines.
            mLineSize = lineSize;

            return true;
        }

        #endregion

        #region 绘图操作

        /// <summary>
        ///     增加数据
        /// </summary>
        /// <param name="lineName">线条名称</param>
        /// <param name="x">横轴</param>
        /// <param name="dataType">Y轴数据类型</param>
        /// <param name="y">纵轴数据</param>
        /// <param name="showTitle">显示数据标题</param>
        /// <param name="isAsync">是否同步</param>
        public bool PlotData(string lineName, double x, string dataType, double y, string showTitle = "", bool isAsync = true)
        {
            //如果不存在曲线则新增一条曲线，没来新增失败则退出
            FastLineRenderableSeries lineSeries = GetLine(lineName, dataType);
            // GetLine returns the existing curve for lineName, or creates it on the axis of
            // dataType. When the curve already exists, dataType is ignored, so a curve stays on
            // the axis it was created on.
            if (lineSeries == null)
            {
                return false;
            }

            // AddLine always builds an XyDataSeries<double,double>, which is the type this cast
            // expects for curves it created.
            XyDataSeries<double,double> series = (XyDataSeries<double,double>)lineSeries.DataSeries ;

            if (series != null)
            {
                // With a positive FifoCapacity, each append beyond the limit drops the oldest
                // point, so the curve keeps a sliding window of the latest values.
                series.Append(x, y);
                // The series name carries the latest value so that the legend shows it. For
                // example, showTitle Temp, lineName T1 and y 3.14159 give Temp[T1][3.14]; without
                // a title the name is T1[3.14]. The name is rewritten on every point.
                if (showTitle != "")
                {
                    series.SeriesName = showTitle + "[" + lineName + "][" + y.ToString("f2") + "]";
                }
                else
                {
                    series.SeriesName = lineName + "[" + y.ToString("f2") + "]";
                }                
            }

            return true;
        }
        /// <summary>
        ///     绘制曲线
        /// </summary>
        /// <param name="lineName">线条名称</param>
        /// <param name="X">横轴数据</param>
        /// <param name="Y">纵轴数据</param>
        /// <param name="dataType">纵轴数据类型</param>
        /// <param name="dataLen">数据长度</param>
        /// <param name="isAsync">异步</param>
        public bool PlotData(string lineName, double[] X, string dataType, double[] Y, int dataLen, bool isAsync = true)
        {
            // Arrays of different lengths are rejected before any curve is looked up or created.
            if (X.Length != Y.Length)
            {
                return false;
            }

            //如果不存在曲线则新增一条曲线，没来新增失败则退出
            FastLineRenderableSeries lineSeries = GetLine(lineName, dataType);
            if (lineSeries == null)
            {
                return false;
            }

            XyDataSeries<double, double> series = (XyDataSeries<double, double>)lineSeries.DataSeries;

            if (series != null)
            {
                // Appends only the first min(dataLen, X.Length, Y.Length) pairs. With X and Y of
                // length 5 and dataLen 3, indices 0 to 2 are appended and the curve is labelled
                // with Y[2].
                int dataLen2 = Math.Min(dataLen, X.Length);
                dataLen2 = Math.Min(dataLen2, Y.Length);
                for (int i = 0; i < dataLen2; i++)
                {
                    series.Append(X[i], Y[i]);
                }

                // The label shows the last appended value, with a space before the bracket, for
                // example T1 [2.50].
                if (dataLen2 > 0)
                {
                    series.SeriesName = lineName + " [" + Y[dataLen2 - 1].ToString("f2") + "]";
                }
            }

            return true;
        }
        /// <summary>
        ///     绘制曲线
        /// </summary>
        /// <param name="lineName">线条名称</param>
        /// <param name="X">横轴数据</param>
        /// <param name="Y">纵轴数据</param>
        /// <param name="dataType">纵轴数据类型</param>
        /// <param name="dataLen">数据长度</param>
        /// <param name="isAsync">异步</param>
        public bool PlotDataWithCoclor(string lineName, double[] X, string dataType, double[] Y, int dataLen,System.Windows.Media.Color LineCoclor, bool isAsync = true)
        {
            // Works like the array PlotData, but a newly created curve is drawn in LineCoclor
            // instead of an indexed colour. An existing curve keeps the colour it was created
            // with.
            if (X.Length != Y.Length)
            {
                return false;
            }

            //如果不存在曲线则新增一条曲线，没来新增失败则退出
            FastLineRenderableSeries lineSeries = GetLineWithColor(lineName, dataType, LineCoclor);

            if (lineSeries == null)
            {
                return false;
            }

            XyDataSeries<double, double> series = (XyDataSeries<double, double>)lineSeries.DataSeries;

            if (series != null)
            {
                int dataLen2 = Math.Min(dataLen, X.Length);
                dataLen2 = Math.Min(dataLen2, Y.Length);
                for (int i = 0; i < dataLen2; i++)
                {
                    series.Append(X[i], Y[i]);
                }

                if (dataLen2 > 0)
                {
                    series.SeriesName = lineName + " [" + Y[dataLen2 - 1].ToString("f2") + "]";
                }
            }

            return true;
        }
        /// <summary>
        ///     绘制曲线
        /// </summary>
        /// <param name="lineName">线条名称</param>
        /// <param name="dateTime">日期时间数据</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="data">数据</param>
        /// <param name="dataLen">数据长度</param>
        /// <param name="isAsync">异步</param>
        public bool PlotData(string lineName, DateTime[] dateTime, string dataType, double[] data, int dataLen, bool isAsync = true)
        {
            if (dateTime.Length != data.Length)
            {
                return false;
            }

            //如果不存在曲线则新增一条曲线，没来新增失败则退出
            FastLineRenderableSeries lineSeries = GetLine(lineName, dataType);

            if (lineSeries == null)
            {
                return false;
            }

            XyDataSeries<double, double> series = (XyDataSeries<double, double>)lineSeries.DataSeries;

            if (series != null)
            {
                // The lengths were checked equal above, so bounding by dateTime.Length also bounds
                // data.
                int dataLen2 = Math.Min(dataLen, dateTime.Length);
                for (int i = 0; i < dataLen2; i++)
                {
                    series.Append(dateTime[i].ToOADate(), data[i]);
                }

                series.SeriesName = lineName + " [" + data[dataLen2 - 1].ToString("f2") + "]";
            }

            return true;
        }

        /// <summary>
        ///     清理曲线数据，但保留曲线列表
        /// </summary>
        /// <param name="lineName">曲线名称</param>
        public bool ClearLine(string lineName)
        {
            // Empties the points but keeps the curve, its axis and its name mappings, so the next
            // PlotData appends to the same series with the same colour.
            if (mLineSeriesList.ContainsKey(lineName))
            {
                var series = mLineSeriesList[lineName];

                if (series == null)
                {
                    return true;
                }

                ((XyDataSeries<double, double>)series.DataSeries).Clear(false);
            }

            return true;
        }


        /// <summary>
        ///     绘制竖线
        /// </summary>
        /// <param name="lineName">竖线名称</param>
        /// <param name="x">X轴</param>
        /// <param name="dataType">Y轴数据类型</param>
        /// <param name="dataMin">最小</param>
        /// <param name="dataMax">最大</param>
        /// <param name="isAsync">是否同步</param>
        public bool SetVerticalLine(string lineName, double x, string dataType, double dataMin, double dataMax, bool isAsync = true)
        {
            // The marker is an ordinary curve. It is created like any other line, appears in the
            // legend, and is included in UpdateRange's minimum and maximum scan for its data type.
            FastLineRenderableSeries lineSeries = GetLine(lineName, dataType);
            if (lineSeries == null)
            {
                return false;
            }

            XyDataSeries<double, double> series = (XyDataSeries<double, double>)lineSeries.DataSeries;

            if (series != null)
            {
                // Clearing first makes each call move the line rather than add to it. Two points
                // at the same x, from dataMin to dataMax, draw one vertical segment; for example x
                // 5 with 0 and 10 draws from (5,0) to (5,10).
                series.Clear(false);
                series.Append(x, dataMin);
                series.Append(x, dataMax);
                // Plain name with no value in brackets, unlike the labels PlotData writes.
                series.SeriesName = lineName;
            }

            return true;
        }

        #endregion

        #region 线条操作
        /// <summary>
        /// 用户设置线条是否显示
        /// </summary>
        /// <param name="lineName"></param>
        /// <param name="Visible"></param>
        public void SetLineVisible(string lineName, bool Visible)
        {
            // The constructor sets this public field, so the null test only matters if a caller
            // has replaced it.
            if (this.mLineSeriesList == null)
            {
                return;            
            }
            if (mLineSeriesList.ContainsKey(lineName))
            {
                // UpdateRange skips hidden curves, so hiding one can narrow its axis range on the
                // next call.
                mLineSeriesList[lineName].IsVisible = Visible;
            }
        }
        
        /// <summary>
        ///     重置曲线的显示范围
        /// </summary>
        public void UpdateRange()
        {
            // With Y auto-ranging off, the axes keep whatever range the user panned or zoomed to,
            // or a preset range.
            if (mIsYAutoFlag==false)
            {
                return;
            }
            // 锁定集合对象，确保线程安全
            lock (_lockObj)
            {
                // 遍历所有数据类型及其对应的曲线名称列表
                foreach (var dataTypeNamePair in mYtoAllLineSeriesList)
                {
                    // For each data type, collects the minimum and maximum of every visible curve
                    // on that type's axis.
                    List<double> mins = new List<double>();
                    List<double> maxs = new List<double>();

                    // 遍历当前数据类型下的所有曲线名称
                    foreach (var lineName in dataTypeNamePair.Value)
                    {
                        // The names come from AddLine. This list's keys are the same data-type
                        // strings used in mLineSeriesDataTypeYAxisList, which the indexer at the
                        // end of the loop relies on.
                        var lineSeries = mLineSeriesList.ContainsKey(lineName) ? mLineSeriesList[lineName] : null;
                        if (lineSeries != null && lineSeries.IsVisible)
                        {
                            // Series of another point type fail the as-cast and are left out of
                            // the range.
                            var series = lineSeries.DataSeries as XyDataSeries<double, double>;
                            if (series != null && series.Count > 0)
                            {
                                // 添加当前曲线的最大值和最小值到对应的列表中
                                maxs.Add(series.YValues.Max());
                                mins.Add(series.YValues.Min());
                            }
                        }
                    }

                    // 检查是否有有效的数据列表
                    if (mins.Count > 0 && maxs.Count > 0)
                    {
                        // Overall span across the curves. For example, curves spanning 2..6 and
                        // 4..10 give min 2 and max 10.
                        double min = mins.Min();
                        double max = maxs.Max();

                        // 如果最大值和最小值相等，手动调整范围以避免除零错误
                        if (min == max)
                        {
                            // A flat span would give a zero-height range. Widening by one each way
                            // turns 5..5 into 4..6.
                            max++; // 增加最大值
                            min--; // 减少最小值
                        }

                        // 计算边距，并稍微增加这个边距以确保所有数据点都可以完全显示
                        double margin = (max - min) / 4;
                        // Adds a quarter of the span on each side. The range 2..10 becomes 0..12,
                        // and the widened flat case 4..6 becomes 3.5..6.5.
                        DoubleRange doubleRange = new DoubleRange(min - margin, max + margin);

                        // 更新对应Y轴的可视范围
                        mLineSeriesDataTypeYAxisList[dataTypeNamePair.Key].VisibleRange = doubleRange;
                    }
                }
            }



        }

        /// <summary>
        ///     是否存在曲线名称
        /// </summary>
        /// <param name="name">曲线名称</param>
        /// <returns></returns>
        protected bool IsHasLine(string name)
        {
            // Checks the caller's name, not the generated identifier.
            return (mLineSeriesList.ContainsKey(name));
        }

        /// <summary>
        ///     增加曲线
        /// </summary>
        /// <param name="name">曲线名称</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="axisTitle">轴标题</param>
        /// <returns></returns>
        private bool AddLine(string name, string dataType, string axisTitle = "")
        {
            // Any exception returns false. GetLine turns that into null, and PlotData into false.
            try
            {
                //转换曲线的名称永久保存
                string aname;
                // Reuses the generated identifier if the caller's name was mapped before;
                // otherwise it builds LINE_ followed by the 32 uppercase hex digits of a new GUID.
                // The generated form goes where WPF needs a valid element name, while the caller's
                // name stays the dictionary key.
                if (mNameForwardDictionary.ContainsKey(name))
                {
                    aname = mNameForwardDictionary[name];
                }
                else
                {
                    aname = "LINE_" + Guid.NewGuid().ToString("N").ToUpper();
                    mNameForwardDictionary.Add(name, aname);
                    mNameReverseDictionary.Add(aname, name);
                }

                //转换数据类型
                string adataType;
                // Each distinct data type gets one DT_ identifier, which becomes both the Y axis
                // Name and its Id. Curves find their axis through YAxisId, and the drag modifier
                // finds it through AxisId.
                if (mDataTypeForwardDictionary.ContainsKey(dataType))
                {
                    adataType = mDataTypeForwardDictionary[dataType];
                }
                else
                {
                    adataType = "DT_" + Guid.NewGuid().ToString("N").ToUpper();
                    mDataTypeForwardDictionary.Add(dataType, adataType);
                    mDataTypeReverseDictionary.Add(adataType, dataType);
                }

                //创建渲染曲线
                FastLineRenderableSeries lineSeries = new FastLineRenderableSeries
                {
                    Name = aname,
                    Stroke = ColorHelper.CreateColorByIndex(mLineSeriesTotalCount),
                    StrokeThickness = Math.Max(1, (int)mLineSize),
                    AntiAliasing = true,
                };

                //检查当前数据类型是否已经存在，数据类型绑定到Y轴
                NumericAxis y2Axis = null;
                // The first curve of a data type creates that type's axis and drag modifier; later
                // curves of the same type share them. AddLineWithColor uses the same table, so
                // coloured and indexed curves of one type sit on one axis.
                if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
                {
                    y2Axis = mLineSeriesDataTypeYAxisList[dataType];
                }
                else
                {
                    //增加轴线标题
                    if (axisTitle == "")
                    {
                        // The axis title falls back to the data-type text. axisTitle only matters
                        // for the curve that creates the axis.
                        axisTitle = dataType;
                    }

                    //创建纵轴
                    y2Axis = new NumericAxis
                            {
                                Name = adataType,
                                AxisTitle = axisTitle,
                                Id = adataType,
                                AutoRange = AutoRange.Never,
                            };
                    // Looks up a preset range under the caller's data-type text. When none is
                    // stored, the axis keeps its default range until
                    // UpdateRange or the user changes it.
                    DoubleRange YVisibleRange;
                    if (GetYAxisVisibleRange(dataType, out YVisibleRange) && YVisibleRange!=null)
                    {
                        y2Axis.AutoRange= AutoRange.Never;
                        y2Axis.VisibleRange = YVisibleRange;
                    }
                    // Tick text and the axis border follow the ButtonText resource through dynamic
                    // references, so they change together with the theme.
                    y2Axis.SetResourceReference(AxisCore.TickTextBrushProperty, "ButtonText");
                    // Grid and tick styles come from the vertical legend resource file, loaded
                    // anew for every new axis.
                    ResourceDictionary resource1 = new ResourceDictionary();
                    resource1.Source = new Uri("cyvaTro;component/LegendResourcesRealTime.xaml", UriKind.RelativeOrAbsolute);
                    y2Axis.MajorTickLineStyle = (System.Windows.Style)resource1["MajorTickLineStyleEx"];
                    y2Axis.MajorGridLineStyle = (System.Windows.Style)resource1["MajorGridLineStyleEx"];
                    y2Axis.MinorGridLineStyle = (System.Windows.Style)resource1["MinorGridLineStyleEx"];
                    y2Axis.DrawMajorBands = false;

                    //创建YAxix拖动操作
                    YAxisDragModifier y2DragModifier = new YAxisDragModifier
                                                        {
                                                            Name = "SciChartYAxisDragModifier" + adataType,
                                                            AxisId = y2Axis.Id,
                                                            DragMode = AxisDragModes.Pan,
                                                        };
                    // Each axis gets its own drag modifier targeting its Id. It always starts in
                    // Pan mode, whatever the drag choice in the menu currently is.
                    if (mModifierGroup!=null)
                    {
                        mModifierGroup.ChildModifiers.Add(y2DragModifier);
                    }

                    // All data-type axes stack on the left, each with a 2-pixel right border
                    // separating it from the plot or the next axis.
                    y2Axis.AxisAlignment = AxisAlignment.Left;
                    y2Axis.BorderThickness = new Thickness(0, 0, 2, 0);
                    y2Axis.SetResourceReference(Control.BorderBrushProperty, "ButtonText");
                    //渲染到曲线Scope上
                    if (mScope!=null)
                    {
                        mScope.YAxes.Add(y2Axis);
                    }                    

                    //如果不存在Y轴的数据类型，则增加数据类型Y轴
                    mLineSeriesDataTypeYAxisList.Add(dataType, y2Axis);
                    //曲线的Y轴拖动事件
                    mLineSeriesDataTypeYAxisDragModifierList.Add(dataType, y2DragModifier);
                }

                // One of the branches above always sets y2Axis, so this only returns false if a
                // stored axis entry is null.
                if (y2Axis == null)
                {
                    return false;
                }

                // All curves share the single X axis from LoadAxis. Before Init, mAxisH and mScope
                // are null, so the curve is kept in the dictionaries but not attached to any
                // chart.
                lineSeries.XAxis = mAxisH;
                lineSeries.YAxisId = adataType;
                //增加数据源
                XyDataSeries<double, double> dataSeries;
                // SeriesName starts as the caller's name until PlotData writes its labelled form.
                dataSeries = new XyDataSeries<double, double> {SeriesName = name};
                if (mFifoCapacity > 0)
                {
                    dataSeries.FifoCapacity = mFifoCapacity;
                }
                lineSeries.DataSeries = dataSeries;

                //渲染到曲线Scope上
                if (mScope!=null)
                {
                    mScope.RenderableSeries.Add(lineSeries);
                }                
                //保存                
                mLineSeriesList.Add(name, lineSeries);
                // Incremented after each creation and never reset by DelLine or DelAllLine. A
                // recreated curve therefore takes the next colour index rather than its old one.
                mLineSeriesTotalCount++;

                //更新图示
                if (mLegendControl!=null)
                {
                    // Shows the legend again after DelAllLine hid it.
                    mLegendControl.Visibility = Visibility.Visible;
                }

                //以数据类型保存的曲线集合
                if (!mYtoAllLineSeriesList.ContainsKey(dataType))
                {
                    // Registers the curve under its data type for UpdateRange's per-axis scan.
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
        ///     增加曲线
        /// </summary>
        /// <param name="name">曲线名称</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="axisTitle">轴标题</param>
        /// <returns></returns>
        private bool AddLineWithColor(string name, string dataType, Color lineColor, string axisTitle = "")
        {
            // Follows the same steps as AddLine, except that the stroke is lineColor. The running
            // count still advances, so the indexed colours of later curves skip one slot.
            try
            {
                //转换曲线的名称永久保存
                string aname;
                if (mNameForwardDictionary.ContainsKey(name))
                {
                    aname = mNameForwardDictionary[name];
                }
                else
                {
                    aname = "LINE_" + Guid.NewGuid().ToString("N").ToUpper();
                    mNameForwardDictionary.Add(name, aname);
                    mNameReverseDictionary.Add(aname, name);
                }

                //转换数据类型
                string adataType;
                if (mDataTypeForwardDictionary.ContainsKey(dataType))
                {
                    adataType = mDataTypeForwardDictionary[dataType];
                }
                else
                {
                    adataType = "DT_" + Guid.NewGuid().ToString("N").ToUpper();
                    mDataTypeForwardDictionary.Add(dataType, adataType);
                    mDataTypeReverseDictionary.Add(adataType, dataType);
                }

                //创建渲染曲线
                FastLineRenderableSeries lineSeries = new FastLineRenderableSeries
                {
                    Name = aname,
                    Stroke = lineColor,
                    StrokeThickness = Math.Max(1, (int)mLineSize),
                    AntiAliasing = true,
                };

                //检查当前数据类型是否已经存在，数据类型绑定到Y轴
                NumericAxis y2Axis = null;
                if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
                {
                    y2Axis = mLineSeriesDataTypeYAxisList[dataType];
                }
                else
                {
                    //增加轴线标题
                    if (axisTitle == "")
                    {
                        axisTitle = dataType;
                    }

                    //创建纵轴
                    y2Axis = new NumericAxis
                                {
                                    Name = adataType,
                                    AxisTitle = axisTitle,
                                    Id = adataType,
                                    AutoRange = AutoRange.Never,
                                };
                    DoubleRange YVisibleRange;
                    if (GetYAxisVisibleRange(dataType, out YVisibleRange) && YVisibleRange != null)
                    {
                        y2Axis.AutoRange=AutoRange.Never;
                        y2Axis.VisibleRange = YVisibleRange;
                    }
                    y2Axis.SetResourceReference(AxisCore.TickTextBrushProperty, "ButtonText");
                    ResourceDictionary resource1 = new ResourceDictionary();
                    resource1.Source = new Uri("cyvaTro;component/LegendResourcesRealTime.xaml", UriKind.RelativeOrAbsolute);
                    y2Axis.MajorTickLineStyle = (System.Windows.Style)resource1["MajorTickLineStyleEx"];
                    y2Axis.MajorGridLineStyle = (System.Windows.Style)resource1["MajorGridLineStyleEx"];
                    y2Axis.MinorGridLineStyle = (System.Windows.Style)resource1["MinorGridLineStyleEx"];
                    y2Axis.DrawMajorBands = false;
                    //创建YAxix拖动操作
                    YAxisDragModifier y2DragModifier = new YAxisDragModifier
                                                        {
                                                            Name = "SciChartYAxisDragModifier" + adataType,
                                                            AxisId = y2Axis.Id,
                                                            DragMode = AxisDragModes.Pan,
                                                        };
                    if (mModifierGroup != null)
                    {
                        mModifierGroup.ChildModifiers.Add(y2DragModifier);
                    }

                    y2Axis.AxisAlignment = AxisAlignment.Left;
                    y2Axis.BorderThickness = new Thickness(0, 0, 2, 0);
                    y2Axis.SetResourceReference(Control.BorderBrushProperty, "ButtonText");
                    //渲染到曲线Scope上
                    if (mScope!=null)
                    {
                        mScope.YAxes.Add(y2Axis);
                    }                    

                    //如果不存在Y轴的数据类型，则增加数据类型Y轴
                    mLineSeriesDataTypeYAxisList.Add(dataType, y2Axis);
                    //曲线的Y轴拖动事件
                    mLineSeriesDataTypeYAxisDragModifierList.Add(dataType, y2DragModifier);
                }

                if (y2Axis == null)
                {
                    return false;
                }

                lineSeries.XAxis = mAxisH;
                lineSeries.YAxisId = adataType;
                //增加数据源
                XyDataSeries<double, double> dataSeries;
                dataSeries = new XyDataSeries<double, double> {SeriesName = name};
                if (mFifoCapacity > 0)
                {
                    dataSeries.FifoCapacity = mFifoCapacity;
                }
                lineSeries.DataSeries = dataSeries;

                //渲染到曲线Scope上
                if (mScope != null)
                {
                    mScope.RenderableSeries.Add(lineSeries);
                }                
                //保存                
                mLineSeriesList.Add(name, lineSeries);
                mLineSeriesTotalCount++;

                //更新图示
                if (mLegendControl!=null)
                {
                    mLegendControl.Visibility = Visibility.Visible;
                }

                //以数据类型保存的曲线集合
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
        ///     获取Line,不存在则自动增加
        /// </summary>
        /// <param name="name">曲线名称</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="axisTitle"></param>
        /// <returns></returns>
        private FastLineRenderableSeries GetLine(string name, string dataType, string axisTitle = "")
        {
            //存在则返回结果
            if (mLineSeriesList.ContainsKey(name))
            {
                // An existing curve is returned unchanged. dataType and axisTitle only take effect
                // when the name is new.
                return mLineSeriesList[name];
            }

            //不存在则新增
            if (AddLine(name, dataType, axisTitle))
            {
                if (mLineSeriesList.ContainsKey(name))
                {
                    return mLineSeriesList[name];
                }
            }

            //新增失败，返回空的结果
            return null;
        }
        /// <summary>
        ///     获取Line,不存在则自动增加
        /// </summary>
        /// <param name="name">曲线名称</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="axisTitle"></param>
        /// <returns></returns>
        private FastLineRenderableSeries GetLineWithColor(string name, string dataType, Color lineColor, string axisTitle = "")
        {
            //存在则返回结果
            if (mLineSeriesList.ContainsKey(name))
            {
                return mLineSeriesList[name];
            }

            //不存在则新增
            if (AddLineWithColor(name, dataType, lineColor,axisTitle))
            {
                if (mLineSeriesList.ContainsKey(name))
                {
                    return mLineSeriesList[name];
                }
            }

            //新增失败，返回空的结果
            return null;
        }

        /// <summary>
        ///     删除线条
        /// </summary>
        /// <param name="name">线条名称</param>
        public bool DelLine(string name)
        {
            // Removes the curve from the chart and its name mapping. The data-type axis and its
            // drag modifier stay, even if this was the last curve on that axis.
            if (mLineSeriesList.ContainsKey(name))
            {
                FastLineRenderableSeries fl = mLineSeriesList[name];

                if (mScope != null)
                {
                    mScope.RenderableSeries.Remove(fl);
                }

                mLineSeriesList.Remove(name);
            }

            //删除名称转换
            if (mNameForwardDictionary.ContainsKey(name))
            {
                // Both directions of the mapping go, so a later curve with the same name gets a
                // fresh generated identifier.
                string nname = mNameForwardDictionary[name];
                mNameForwardDictionary.Remove(name);
                mNameReverseDictionary.Remove(nname);
            }

            // Reports true even when no such curve existed.
            return true;
        }

        /// <summary>
        ///     删除所有线条
        /// </summary>
        private bool DelAllLine()
        {
            //曲线
            foreach (var fl in mLineSeriesList.Values)
            {
                if (mScope != null)
                {
                    mScope.RenderableSeries.Remove(fl);
                }
            }
            mLineSeriesList.Clear();

            //Y轴
            foreach (var y2axis in mLineSeriesDataTypeYAxisList.Values)
            {
                if (mScope != null)
                {
                    mScope.YAxes.Remove(y2axis);
                }
            }
            // Axes go together with the curves, so the next AddLine for any data type builds a new
            // axis and drag modifier.
            mLineSeriesDataTypeYAxisList.Clear();

            //更新显示状态状态图
            if (mLegendControl!=null)
            {
                // The legend is hidden while the chart has no curves; AddLine makes it visible
                // again.
                mLegendControl.Visibility = Visibility.Hidden;                
            }
            
            //Y轴拖动事件
            foreach (var y2modifier in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                if (mModifierGroup!=null)
                {
                    mModifierGroup.ChildModifiers.Remove(y2modifier);
                }
            }
            mLineSeriesDataTypeYAxisDragModifierList.Clear();

            //命名映射
            mNameForwardDictionary.Clear();
            // With the maps cleared, every name and data type gets new generated identifiers from
            // here on.
            mNameReverseDictionary.Clear();
            //数据类型映射
            mDataTypeForwardDictionary.Clear();
            mDataTypeReverseDictionary.Clear();

            //按数值类型保存的曲线集合清空
            mYtoAllLineSeriesList.Clear();

            return true;
        }
        #endregion

        #region 标注线操作
        /// <summary>
        ///     点标注用圆
        /// </summary>
        /// <param name="X"></param>
        /// <param name="annotationName"></param>
        /// <param name="dataType"></param>
        /// <param name="Y"></param>
        /// <param name="R"></param>
        public bool PlotAnnotation(string annotationName, double X, string dataType, double Y, int R)
        {
            if (mScope == null)
            {
                return false;
            }

            if (mAxisH == null)
            {
                return false;
            }
            //判断是否已存在，则删除
            if (IsAnnotation(annotationName))
            {
                // Plotting again under an existing name replaces the earlier annotation instead of
                // adding a second one.
                DelAnnotation(annotationName);
            }

            // Anchored at (X, Y) in data coordinates on the shared X axis. Its content is a path
            // drawn around that anchor in the accent colour.
            CustomAnnotation pointAnnotation = new CustomAnnotation
            {
                BorderBrush = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                Background = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                BorderThickness = new Thickness(1),
                X1 = X,
                Y1 = Y,
                IsEditable= false,
                XAxisId = mAxisH.Id,
            };

            PathGeometry pathGc = new PathGeometry();
            // Two strokes through the origin, one vertical and one horizontal, each 2R long. R 5
            // gives a cross 10 units wide, drawn with 3-unit strokes.
            pathGc.AddGeometry(new LineGeometry(new System.Windows.Point(0, R), new System.Windows.Point(0, -R)));
            pathGc.AddGeometry(new LineGeometry(new System.Windows.Point(R, 0), new System.Windows.Point(-R, 0)));

            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path
            {
                Fill = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                Stroke = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                StrokeThickness = 3,
                Data = pathGc,
            };
            pointAnnotation.Content = path;

            // With an unknown data type, no YAxisId is assigned here.
            if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
            {
                pointAnnotation.YAxisId = mLineSeriesDataTypeYAxisList[dataType].Id;
            }
            mScope.Annotations.Add(pointAnnotation);
            // Any earlier entry under this name was removed above, so this Add never meets a
            // duplicate key.
            mAnnotationsList.Add(annotationName, pointAnnotation);

            return true;

        }

        /// <summary>
        ///     点标注用圆
        /// </summary>
        /// <param name="annotationName">标注名称</param>
        /// <param name="dataType">数据类型：在指定的轴线上绘制</param>
        /// <param name="Y"></param>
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

            //判断是否已存在，则删除
            if (IsAnnotation(annotationName))
            {
                DelAnnotation(annotationName);
            }

            // A full-width horizontal line at Y on the data type's axis. Its value label sits at
            // the top left, and the user cannot drag it.
            HorizontalLineAnnotation hLine = new HorizontalLineAnnotation
            {
                Stroke = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                StrokeThickness = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                LabelPlacement = LabelPlacement.TopLeft,
                ShowLabel = true,
                Y1 = Y,
                IsEditable = false,
                XAxisId = mAxisH.Id,
            };

            if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
            {
                hLine.YAxisId = mLineSeriesDataTypeYAxisList[dataType].Id;
            }

            mScope.Annotations.Add(hLine);
            mAnnotationsList.Add(annotationName, hLine);
            return true;
        }

        /// <summary>
        /// Vertical counterpart: a full-height line at X on the shared X axis, with its label at
        /// the top left. dataType only picks the Y axis the line is registered against, and an
        /// earlier annotation with the same name is replaced.
        /// </summary>
        public bool PlotVerticalLineAnnotation(string annotationName, string dataType, double X)
        {
            if (mScope == null)
            {
                return false;
            }

            if (mAxisH == null)
            {
                return false;
            }

            //判断是否已存在，则删除
            if (IsAnnotation(annotationName))
            {
                DelAnnotation(annotationName);
            }

            VerticalLineAnnotation vLine = new VerticalLineAnnotation
            {
                Stroke = new SolidColorBrush(AppearanceManager.Current.AccentColor),
                StrokeThickness = 2,
                VerticalAlignment = VerticalAlignment.Stretch,
                LabelPlacement = LabelPlacement.TopLeft,
                ShowLabel = true,
                X1 = X,
                IsEditable = false,
                XAxisId = mAxisH.Id,
            };

            if (mLineSeriesDataTypeYAxisList.ContainsKey(dataType))
            {
                vLine.YAxisId = mLineSeriesDataTypeYAxisList[dataType].Id;
            }

            mScope.Annotations.Add(vLine);
            mAnnotationsList.Add(annotationName, vLine);
            return true;
        }
        /// <summary>
        ///     是否存在标注
        /// </summary>
        /// <param name="name">标注名称</param>
        protected bool IsAnnotation(string name)
        {
            return (mAnnotationsList.ContainsKey(name));
        }
        /// <summary>
        ///     删除标注
        /// </summary>
        /// <param name="name">标注名称</param>
        public bool DelAnnotation(string name)
        {
            // Without a surface nothing is removed, not even the dictionary entry.
            if (mScope == null)
            {
                return false;
            }

            // Finds the chart object by its stored name, then drops the dictionary entry. An
            // unknown name changes nothing and still returns true.
            foreach (var annotationsPair in mAnnotationsList)
            {
                if (annotationsPair.Key == name)
                {
                    mScope.Annotations.Remove(annotationsPair.Value);
                    break;
                }
            }
            //Annotation不管显示是否删除都需要删除save保存的Annotation内容
            if (mAnnotationsList.ContainsKey(name))
            {
                mAnnotationsList.Remove(name);
            }
            return true;
        }
        /// <summary>
        ///     删除所有标注
        /// </summary>
        private bool DelAllAnnotation()
        {
            if (mScope != null)
            {
                // Clears every annotation on the surface, including any that were not added
                // through this class.
                mScope.Annotations.Clear();
            }

            mAnnotationsList.Clear();

            return true;
        }
        #endregion

        #region 语言变化事件

        public void OnInitLanguage()
        {
            LanguageManager languageManager = AppearanceManager.Current.GetLanguageManager();
            // Without a language manager there is no subscription, and the menus keep the language
            // they were built in.
            if (languageManager == null)
            {
                return;
            }
            // Init calls this once. Because this is a C# event, each further call adds another
            // subscription, and each language change would then rebuild the menu once per
            // subscription.
            languageManager.OnChangeLanguage += OnChangeLanguage;
        }

        public bool OnChangeLanguage(SYSTEM_LANGUAGE language)
        {
            // Invoke runs the rebuild on the application's UI thread and waits for it to finish,
            // since the menu items are WPF objects.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                OnSetMenuLanguage();
            }));
            return true;
        }


        public bool OnSetMenuLanguage()
        {
            // Rebuilding replaces the whole ContextMenu, so the item fields point at the new items
            // afterwards.
            LoadContextMenu();
            return true;
        }

        #endregion

        /// <summary>
        ///     加载轴
        /// </summary>
        /// <returns></returns>
        private bool LoadAxis()
        {
            // Builds the single X axis shared by every curve and annotation.
            mAxisH = new NumericAxis();
            mAxisH.SetResourceReference(AxisCore.TickTextBrushProperty, "ButtonText");

            mAxisH.DrawMajorGridLines = true;
            mAxisH.DrawMinorGridLines = true;
            mAxisH.DrawMajorTicks = true;
            mAxisH.DrawMajorBands = false;

            // X tick and grid styles come from the horizontal resource file; Y axes use the
            // vertical one.
            ResourceDictionary resource1 = new ResourceDictionary();
            resource1.Source = new Uri("cyvaTro;component/LegendResourcesRealTimeH.xaml", UriKind.RelativeOrAbsolute);
            mAxisH.MajorTickLineStyle = (System.Windows.Style)resource1["MajorTickLineStyleEx"];
            mAxisH.MajorGridLineStyle = (System.Windows.Style)resource1["MajorGridLineStyleEx"];
            mAxisH.MinorGridLineStyle = (System.Windows.Style)resource1["MinorGridLineStyleEx"];

            //横轴区分线用粗体线
            mAxisH.BorderThickness = new Thickness(0, 2, 0, 0);
            // The border runs along the top only, separating the plot from the X labels. AutoRange
            // Once fits the first data and then leaves the range alone until the menu or
            // SetAutoRange changes the mode.
            mAxisH.SetResourceReference(Control.BorderBrushProperty, "ButtonText");

            //横轴自适应范围
            mAxisH.AutoRange = AutoRange.Once;

            //横轴标记静态（右侧自动增加空白）
            mAxisH.IsStaticAxis = true;

            // If the surface does not exist yet, the axis is built but not attached.
            mScope?.XAxes.Add(mAxisH);

            // The preset Y range table only exists from this point on, so SetYDataRangeDefine
            // called before Init stores nothing.
            mYAxisVisibleRangeList = new Dictionary<string, DoubleRange>();
            return true;
        }

        /// <summary>
        ///     曲线悬浮指示器
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="modifierGroup"></param>
        private bool LoadRolloverModifier(SciChartSurface scope, ModifierGroup modifierGroup)
        {
            if (scope == null)
            {
                return false;
            }

            if (modifierGroup == null)
            {
                return false;
            }

            // Shows interpolated values of the curves under the mouse pointer, without labels on
            // the axes.
            mRolloverModifier = new RolloverModifier
            {
                Name = "RolloverModifier",
                ShowAxisLabels = false,
                UseInterpolation = true,
                ShowTooltipOn = ShowTooltipOptions.MouseOver,
            };
            modifierGroup.ChildModifiers.Add(mRolloverModifier);

            return true;
        }

        /// <summary>
        ///     曲线显示状态图
        /// </summary>
        /// <param name="scopeGrid"></param>
        /// <param name="scope"></param>
        /// <param name="modifierGroup"></param>
        private bool LoadLegender(Grid scopeGrid, SciChartSurface scope, ModifierGroup modifierGroup)
        {
            if (scope == null)
            {
                return false;
            }

            if (modifierGroup == null)
            {
                return false;
            }

            // The modifier only collects legend data for all series. ShowLegend false stops it
            // drawing its own legend; the SciChartLegend built below displays that data instead.
            LegendModifier legendModifier = new LegendModifier
            {
                Name = mName + "SciChartLegendModifier",
                GetLegendDataFor = SourceMode.AllSeries,
                ShowLegend = false,
            };
            modifierGroup.ChildModifiers.Add(legendModifier);

            // The group is attached to the surface here. LoadZoomer and AddLine add later
            // modifiers to this same group.
            scope.ChartModifier = modifierGroup;

            //状态显示浮动窗口
            mLegendControl = new SciChartLegend
            {
                Name = mName + "SciChartLegendControl",
                LegendData = legendModifier.LegendData,
                //这些值会影响legend的显示位置
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = System.Windows.Controls.Orientation.Vertical,
            };

            ResourceDictionary resource1 = new ResourceDictionary();
            resource1.Source = new Uri("cyvaTro;component/LegendResourcesRealTime.xaml", UriKind.RelativeOrAbsolute);
            mLegendControl.Style = (Style)resource1["SciChartLegendStyle"];
            // The legend checkboxes let the user hide curves, and UpdateRange then leaves hidden
            // curves out of its scan.
            mLegendControl.ShowVisibilityCheckboxes = true;
            mLegendControl.Visibility = Visibility.Visible;
            mLegendControl.Background = new SolidColorBrush(Colors.Transparent);

            // The legend is a sibling of the surface in the same Grid, so it overlays the chart
            // rather than sitting inside it.
            scopeGrid.Children.Add(mLegendControl);

            return true;
        }

        /// <summary>
        ///     鼠标缩放及拖动缩放事件
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="modifierGroup"></param>
        private bool LoadZoomer(SciChartSurface scope, ModifierGroup modifierGroup)
        {
            if (scope == null)
            {
                return false;
            }

            if (modifierGroup == null)
            {
                return false;
            }


            {
                //矩形缩放
                RubberBandXyZoomModifier rubberBandXyZoomModifier = new RubberBandXyZoomModifier
                {
                    Name = "SciChartRubberBandXyZoomModifier",
                    IsEnabled = true,
                    IsXAxisOnly = false,
                    ZoomExtentsY = false,
                    IsAnimated = true,
                };
                // Rubber-band dragging zooms X and Y together, because IsXAxisOnly is false, and
                // the zoom is animated.
                mRubberBandXyZoomModifier = rubberBandXyZoomModifier;
                modifierGroup.ChildModifiers.Add(mRubberBandXyZoomModifier);

                //鼠标滚轮缩放
                MouseWheelZoomModifier mouseWheelZoomModifier = new MouseWheelZoomModifier
                {
                    Name = "SciChartMouseWheelZoomModifier",
                    XyDirection = XyDirection.XYDirection,
                };
                // Wheel zoom starts in both directions, matching the checked synchronous item in
                // the menu.
                mMouseWheelZoomModifier = mouseWheelZoomModifier;
                modifierGroup.ChildModifiers.Add(mMouseWheelZoomModifier);

                //横轴拖动
                XAxisDragModifier xAxisDragModifier = new XAxisDragModifier
                {
                    IsEnabled = true,
                    ClipModeX = ClipMode.None,
                    Name = "SciChartXAxisDragModifier",
                    DragMode = AxisDragModes.Pan,
                };
                // X-axis dragging starts in Pan mode with no clipping, so the view can be dragged
                // past the ends of the data.
                mXAxisDragModifier = xAxisDragModifier;
                modifierGroup.ChildModifiers.Add(mXAxisDragModifier);

                //全景拉伸图表
                ZoomExtentsModifier zoomExtentsModifier = new ZoomExtentsModifier
                {
                    Name = "SciChartZoomExtentsModifier",
                    ExecuteOn = ExecuteOn.MouseDoubleClick,
                };
                // A double-click zooms to the full extents of the data.
                modifierGroup.ChildModifiers.Add(zoomExtentsModifier);

                scope.ZoomExtents();
            }


            return true;
        }

        /// <summary>
        ///     加载右键菜单
        /// </summary>
        /// <returns></returns>
        private bool LoadContextMenu()
        {
            // Needs the surface and appearance manager that Init sets. Every call replaces the
            // whole menu with newly built items.
            if (mScope == null)
            {
                return false;
            }

            if (mAppearanceManager == null)
            {
                return false;
            }

            LanguageManager languageManager = AppearanceManager.Current.GetLanguageManager();
            Color iconColor = mAppearanceManager.AccentColor;
            // Icons use the inverse of the accent colour: each channel becomes 255 minus its
            // value. An accent of (0,120,215) gives (255,135,40), so the icons contrast with
            // accent-coloured elements.
            iconColor = Color.FromArgb(255, (byte)(255 - iconColor.R), (byte)(255 - iconColor.G), (byte)(255 - iconColor.B));     
            ImageSource saveIcon = LoadIconByGeometry("appbar.save", iconColor);
            ImageSource refreshIcon = LoadIconByGeometry("appbar.refresh", iconColor);
            ImageSource closeIcon = LoadIconByGeometry("appbar.close", iconColor);
            ImageSource addIcon = LoadIconByGeometry("appbar.add", iconColor);
            ImageSource deleteIcon = LoadIconByGeometry("appbar.delete", iconColor);
            ImageSource magnifyIcon = LoadIconByGeometry("appbar.magnify", iconColor);
            ImageSource cursorMoveIcon = LoadIconByGeometry("appbar.cursor.move", iconColor);
            ImageSource axisxIcon = LoadIconByGeometry("appbar.axis.x", iconColor);

            mScope.ContextMenu = new ContextMenu();

            //鼠标滚轮
            MenuItem menuItemMouseWheel = new MenuItem()
            {
                Header = "鼠标滚轮",
                Icon = new Image
                {
                    Source = magnifyIcon,
                    Width = 18,
                    Height = 18
                },
                IsEnabled = true
            };
            // Headers are built in Chinese and switched to English only when the language manager
            // reports EN_US. Any other language, or no manager at all, keeps Chinese. Every item
            // below follows the same pattern.
            if (languageManager!=null && languageManager.mLanguage==SYSTEM_LANGUAGE.EN_US)
            {
                menuItemMouseWheel.Header= "Mouse Wheel";
            }
            //Zoom X
            mMouseWheelZoomXItem = new MenuItem()
            {
                Header = "缩放X方向",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mMouseWheelZoomXItem.Header = "Zoom X Direction";
            }
            mMouseWheelZoomXItem.Click += OnClickMenuMouseWheelZoomSwitchX;
            mMouseWheelZoomXItem.IsCheckable = true;
            mMouseWheelZoomXItem.IsChecked = mMouseWheelZoomModifier != null && mMouseWheelZoomModifier.XyDirection == XyDirection.XDirection;
            menuItemMouseWheel.Items.Add(mMouseWheelZoomXItem);
            //Zoom Y
            mMouseWheelZoomYItem = new MenuItem()
            {
                Header = "缩放Y方向",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mMouseWheelZoomYItem.Header = "Zoom Y Direction";
            }
            mMouseWheelZoomYItem.Click += OnClickMenuMouseWheelZoomSwitchY;
            mMouseWheelZoomYItem.IsCheckable = true;
            mMouseWheelZoomYItem.IsChecked = mMouseWheelZoomModifier != null && mMouseWheelZoomModifier.XyDirection == XyDirection.YDirection;
            menuItemMouseWheel.Items.Add(mMouseWheelZoomYItem);
            //Zoom XY
            mMouseWheelZoomXYItem = new MenuItem()
            {
                Header = "同步缩放",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mMouseWheelZoomXYItem.Header = "Zoom Synchronous";
            }
            mMouseWheelZoomXYItem.Click += OnClickMenuMouseWheelZoomSwitchXY;
            mMouseWheelZoomXYItem.IsCheckable = true;
            // The checks follow the current modifier and axis states, which start as wheel zoom in
            // both directions, axis dragging in Pan mode, static X axis, and X and Y auto-range on.
            mMouseWheelZoomXYItem.IsChecked = mMouseWheelZoomModifier == null || mMouseWheelZoomModifier.XyDirection == XyDirection.XYDirection;
            menuItemMouseWheel.Items.Add(mMouseWheelZoomXYItem);
            mScope.ContextMenu.Items.Add(menuItemMouseWheel);

            //爪向缩放
            MenuItem menuItemDragZoom = new MenuItem()
            {
                Header = "轴线拖动",
                Icon = new Image
                {
                    Source = cursorMoveIcon,
                    Width = 18,
                    Height = 18
                },
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                menuItemDragZoom.Header = "Axis Dragging";
            }
            //Zoom Pan
            mDragZoomAxisPanItem = new MenuItem()
            {
                Header = "拖动平移",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mDragZoomAxisPanItem.Header = "Drag Pan";
            }
            mDragZoomAxisPanItem.Click += OnClickMenuDragZoomAxisPan;
            mDragZoomAxisPanItem.IsCheckable = true;
            mDragZoomAxisPanItem.IsChecked = mXAxisDragModifier == null || mXAxisDragModifier.DragMode == AxisDragModes.Pan;
            menuItemDragZoom.Items.Add(mDragZoomAxisPanItem);
            //Zoom Scale
            mDragZoomAxisScaleItem = new MenuItem()
            {
                Header = "拖动缩放",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mDragZoomAxisScaleItem.Header = "Drag Zoom";
            }
            mDragZoomAxisScaleItem.Click += OnClickMenuDragZoomAxisScale;
            mDragZoomAxisScaleItem.IsCheckable = true;
            mDragZoomAxisScaleItem.IsChecked = !mDragZoomAxisPanItem.IsChecked;
            menuItemDragZoom.Items.Add(mDragZoomAxisScaleItem);
            mScope.ContextMenu.Items.Add(menuItemDragZoom);

            //轴线缩放
            MenuItem menuItemAxisLine = new MenuItem()
            {
                Header = "轴线范围",
                Icon = new Image
                {
                    Source = axisxIcon,
                    Width = 18,
                    Height = 18
                },
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                menuItemAxisLine.Header = "Axis Range";
            }
            //轴线Static
            mZoomAxisStaticItem = new MenuItem()
            {
                Header = "固定X轴文字",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mZoomAxisStaticItem.Header = "Fixed X-Axis Text";
            }
            mZoomAxisStaticItem.Click += OnClickMenuZoomAxisStatic;
            mZoomAxisStaticItem.IsCheckable = true;
            mZoomAxisStaticItem.IsChecked = mAxisH == null || mAxisH.IsStaticAxis;
            menuItemAxisLine.Items.Add(mZoomAxisStaticItem);
            //轴线Scroll
            mZoomAxisScrollItem = new MenuItem()
            {
                Header = "滚动X轴文字",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mZoomAxisScrollItem.Header = "Scroll X-Axis Text";
            }
            mZoomAxisScrollItem.Click += OnClickMenuZoomAxisScroll;
            mZoomAxisScrollItem.IsCheckable = true;
            mZoomAxisScrollItem.IsChecked = !mZoomAxisStaticItem.IsChecked;
            menuItemAxisLine.Items.Add(mZoomAxisScrollItem);

            //轴线X自动范围ON
            mZoomXAxisAutoRangeONItem = new MenuItem()
            {
                Header = "启动X轴自适应",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mZoomXAxisAutoRangeONItem.Header = "X-Axis Adaptation ON";
            }
            mZoomXAxisAutoRangeONItem.Click += OnClickMenuZoomXAxisAutoRangeON;
            mZoomXAxisAutoRangeONItem.IsCheckable = true;
            mZoomXAxisAutoRangeONItem.IsChecked = mAxisH == null || mAxisH.AutoRange != AutoRange.Never;
            menuItemAxisLine.Items.Add(mZoomXAxisAutoRangeONItem);
            //轴线X自动范围OFF
            mZoomXAxisAutoRangeOFFItem = new MenuItem()
            {
                Header = "关闭X轴自适应",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mZoomXAxisAutoRangeOFFItem.Header = "X-Axis Adaptation OFF";
            }
            mZoomXAxisAutoRangeOFFItem.Click += OnClickMenuZoomXAxisAutoRangeOFF;
            mZoomXAxisAutoRangeOFFItem.IsCheckable = true;
            mZoomXAxisAutoRangeOFFItem.IsChecked = !mZoomXAxisAutoRangeONItem.IsChecked;
            menuItemAxisLine.Items.Add(mZoomXAxisAutoRangeOFFItem);

            //轴线Y自动范围ON
            mZoomYAxisAutoRangeONItem = new MenuItem()
            {
                Header = "启动Y轴自适应",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mZoomYAxisAutoRangeONItem.Header = "Y-Axis Adaptation ON";
            }
            mZoomYAxisAutoRangeONItem.Click += OnClickMenuZoomYAxisAutoRangeON;
            mZoomYAxisAutoRangeONItem.IsCheckable = true;
            mZoomYAxisAutoRangeONItem.IsChecked = mIsYAutoFlag;
            menuItemAxisLine.Items.Add(mZoomYAxisAutoRangeONItem);
            //轴线Y自动范围OFF
            mZoomYAxisAutoRangeOFFItem = new MenuItem()
            {
                Header = "关闭Y轴自适应",
                IsEnabled = true,
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mZoomYAxisAutoRangeOFFItem.Header = "Y-Axis Adaptation OFF";
            }
            mZoomYAxisAutoRangeOFFItem.Click += OnClickMenuZoomYAxisAutoRangeOFF;
            mZoomYAxisAutoRangeOFFItem.IsCheckable = true;
            mZoomYAxisAutoRangeOFFItem.IsChecked = !mIsYAutoFlag;
            menuItemAxisLine.Items.Add(mZoomYAxisAutoRangeOFFItem);
            //轴线Y平移
            mZoomYAxisMoveIsPan = new MenuItem()
            {
                Header = "Y轴平移",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mZoomYAxisMoveIsPan.Header = "Y-Axis Pan";
            }
            mZoomYAxisMoveIsPan.Click += OnClickMenuZoomYAxisMoveIsPan;
            // The Y pan and Y zoom choices are disabled while Y auto-ranging is on. The Y
            // auto-range handlers and SetAutoRange enable them only while Y auto-ranging is off.
            mZoomYAxisMoveIsPan.IsEnabled = !mIsYAutoFlag;
            mZoomYAxisMoveIsPan.IsCheckable = true;
            mZoomYAxisMoveIsPan.IsChecked = mLineSeriesDataTypeYAxisDragModifierList.Values.All(m => m.DragMode == AxisDragModes.Pan);
            menuItemAxisLine.Items.Add(mZoomYAxisMoveIsPan);
            //轴线Y缩放
            mZoomYAxisMoveIsZoom = new MenuItem()
            {
                Header = "Y轴缩放",
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                mZoomYAxisMoveIsZoom.Header = "Y-Axis Zoom";
            }
            mZoomYAxisMoveIsZoom.Click += OnClickMenuZoomYAxisMoveIsZoom;
            mZoomYAxisMoveIsZoom.IsEnabled = !mIsYAutoFlag;
            mZoomYAxisMoveIsZoom.IsCheckable = true;
            mZoomYAxisMoveIsZoom.IsChecked = !mZoomYAxisMoveIsPan.IsChecked;
            menuItemAxisLine.Items.Add(mZoomYAxisMoveIsZoom);

            mScope.ContextMenu.Items.Add(menuItemAxisLine);

            MenuItem menuItemOnOffAutoRange = new MenuItem()
            {
                Header = "打开关闭自适应",
                Icon = new Image
                {
                    Source = refreshIcon,
                    Width = 18,
                    Height = 18
                },
                IsEnabled = true
            };
            if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
            {
                menuItemOnOffAutoRange.Header = "Adaptive ON/OFF";
            }
            // One item that toggles X and Y auto-ranging together through SetAutoRange.
            menuItemOnOffAutoRange.Click += OnClickMenuOnOffAutoRange;
            mScope.ContextMenu.Items.Add(menuItemOnOffAutoRange);

            return true;
        }

        /// <summary>
        ///     加载图标
        /// </summary>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        private DrawingImage LoadIconByGeometry(string name, Color color)
        {
            try
            {
                // Reads a XAML icon from the Image folder of the cyvaTro assembly, selected by
                // name.
                string UriStr = "pack://application:,,,/cyvaTro;component/Image/" + name + ".xaml";
                Uri uri = new Uri(UriStr, UriKind.RelativeOrAbsolute);
                if (uri == null)
                {
                    return null;
                }

                StreamResourceInfo resourceinfo = Application.GetResourceStream(uri);
                if (resourceinfo == null)
                {
                    return null;
                }

                XmlDocument xamlDoc = new XmlDocument();
                xamlDoc.Load(resourceinfo.Stream);

                #region

                if (xamlDoc.ChildNodes == null)
                {
                    return null;
                }

                // Accepts only a document with exactly two top-level nodes, taking the second as
                // the root. That root must have exactly one child element with a Data attribute;
                // any other shape gives no icon.
                if (xamlDoc.ChildNodes.Count != 2)
                {
                    return null;
                }

                XmlNode node = xamlDoc.ChildNodes[1];
                if (node == null)
                {
                    return null;
                }

                if (node.ChildNodes == null)
                {
                    return null;
                }

                if (node.ChildNodes.Count != 1)
                {
                    return null;
                }
                XmlNode cnode = node.ChildNodes[0];
                if (cnode == null)
                {
                    return null;
                }

                XmlElement cElement = (XmlElement)cnode;
                if (!cElement.HasAttribute("Data"))
                {
                    return null;
                }

                // Only that child element is parsed, as a Path, to take its geometry.
                System.Windows.Shapes.Path path = (System.Windows.Shapes.Path)XamlReader.Parse(cElement.OuterXml);

                if (path == null)
                {
                    return null;
                }

                #endregion

                SolidColorBrush brush = new SolidColorBrush(color);
                Pen pen = new Pen(brush, 0.1);
                // Fills the geometry with the given colour and outlines it with a 0.1-wide pen of
                // the same brush.
                GeometryDrawing draw = new GeometryDrawing(brush, pen, path.Data);

                return new DrawingImage(draw);
            }
            catch
            {
                // Any failure, such as a missing resource or malformed XAML, yields null. The menu
                // item then has an Image without a source.
                return null;
            }
        }
        private BitmapImage LoadIcon(string name)
        {
            try
            {
                string UriStr = "pack://application:,,,/cyvaTro;component/Image/" + name + ".png";
                Uri uri = new Uri(UriStr, UriKind.RelativeOrAbsolute);
                BitmapImage logoimage = new BitmapImage(uri);
                return logoimage;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///     导出数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuExportData(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = @"数据文件|*.csv",
                DefaultExt = "csv",
            };
            // Export runs only when the dialog returns true; cancelling returns false.
            bool? result = dlg.ShowDialog();
            if (result != null && (bool)result)
            {
                // Save document 
                string fileName = dlg.FileName;
                OnExportNumericData(fileName);
            }

        }
        /// <summary>
        ///     显示和隐藏Legend
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuShowHideLegend(object sender, EventArgs e)
        {
            if (mLegendControl == null)
            {
                return;
            }

            // Toggles between Visible and Hidden. Hidden keeps the legend's layout space in the
            // Grid.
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
        ///     显示所有线条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuShowAllLines(object sender, EventArgs e)
        {
            if (mLineSeriesList == null)
            {
                return;
            }

            foreach (var line in mLineSeriesList.Values)
            {
                line.IsVisible = true;
            }
        }

        /// <summary>
        ///     隐藏所有线条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuHideAllLines(object sender, EventArgs e)
        {
            if (mLineSeriesList == null)
            {
                return;
            }

            foreach (var line in mLineSeriesList.Values)
            {
                line.IsVisible = false;
            }
        }

        /// <summary>
        ///     删除所有数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuDelAllLines(object sender, EventArgs e)
        {
            // Returns before changing anything unless every object it touches exists.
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

            // Clears the chart objects and the curve, axis and drag-modifier tables. The name and
            // data-type mappings and the annotations are kept.
            foreach (var line in mLineSeriesList.Values)
            {
                mScope.RenderableSeries.Remove(line);
            }

            mLineSeriesList.Clear();

            foreach (var y2axis in mLineSeriesDataTypeYAxisList.Values)
            {
                mScope.YAxes.Remove(y2axis);
            }

            mLineSeriesDataTypeYAxisList.Clear();
            mLegendControl.Visibility = Visibility.Hidden;

            foreach (var y2modifier in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                mModifierGroup.ChildModifiers.Remove(y2modifier);
            }

            mLineSeriesDataTypeYAxisDragModifierList.Clear();
        }

        /// <summary>
        ///     启动鼠标滚轮X向缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuMouseWheelZoomSwitchX(object sender, EventArgs e)
        {
            // WPF toggles a checkable item before raising Click. Setting all three checks here
            // therefore keeps exactly one checked, even when the user clicks the item that is
            // already checked.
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
        /// <summary>
        ///     启动鼠标滚轮Y向缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuMouseWheelZoomSwitchY(object sender, EventArgs e)
        {
            // Limits wheel zoom to the Y direction and leaves only the Y item checked.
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
        /// <summary>
        ///     启动鼠标滚轮XY两向同步缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuMouseWheelZoomSwitchXY(object sender, EventArgs e)
        {
            // Restores the starting two-direction wheel zoom.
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
        ///     启动拖动平移
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuDragZoomAxisPan(object sender, EventArgs e)
        {
            // Applies to the X drag modifier and to every Y drag modifier that exists now. Axes
            // created later still start in Pan mode.
            if (mXAxisDragModifier != null)
            {
                mXAxisDragModifier.DragMode = AxisDragModes.Pan;
            }
            foreach (var y2modifier in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                y2modifier.DragMode = AxisDragModes.Pan;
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
        /// <summary>
        ///     启动拖动缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuDragZoomAxisScale(object sender, EventArgs e)
        {
            // Scale mode stretches or shrinks an axis range while dragging, instead of shifting
            // it. Like Pan, it only reaches the Y drag modifiers created so far.
            if (mXAxisDragModifier != null)
            {
                mXAxisDragModifier.DragMode = AxisDragModes.Scale;
            }
            foreach (var y2modifier in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                y2modifier.DragMode = AxisDragModes.Scale;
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
        ///     启动轴固定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuZoomAxisStatic(object sender, EventArgs e)
        {
            // IsStaticAxis keeps the X labels fixed while the data scrolls beneath them. The
            // scroll handler below turns it off so the labels move with the data.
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
        /// <summary>
        ///     启动轴滚动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuZoomAxisScroll(object sender, EventArgs e)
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
        ///     启动X轴自适应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuZoomXAxisAutoRangeON(object sender, EventArgs e)
        {
            // Always makes the X axis refit to the data on every redraw.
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
        /// <summary>
        ///     启动X轴不自适应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuZoomXAxisAutoRangeOFF(object sender, EventArgs e)
        {
            // Never leaves the X range where it is, or wherever the user zooms or pans it next.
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

        /// <summary>
        ///     启动Y轴自适应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuZoomYAxisAutoRangeON(object sender, EventArgs e)
        {
            // Turns the flag on so that UpdateRange follows the data again.
            this.mIsYAutoFlag = true;

            // Y axes stay at Never because, while the flag is on, UpdateRange sets their ranges
            // itself.
            foreach (var y2axis in mLineSeriesDataTypeYAxisList.Values)
            {
                y2axis.AutoRange = AutoRange.Never;
            }
            if (mZoomYAxisAutoRangeONItem != null)
            {
                mZoomYAxisAutoRangeONItem.IsChecked = true;
            }
            if (mZoomYAxisAutoRangeOFFItem != null)
            {
                mZoomYAxisAutoRangeOFFItem.IsChecked = false;
            }
            // The manual Y pan and zoom choices are disabled while Y follows the data.
            if (mZoomYAxisMoveIsPan != null)
            {
                mZoomYAxisMoveIsPan.IsEnabled = false;
            }
            if (mZoomYAxisMoveIsZoom != null)
            {
                mZoomYAxisMoveIsZoom.IsEnabled = false;
            }
        }

        /// <summary>
        ///     启动Y轴非自适应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickMenuZoomYAxisAutoRangeOFF(object sender, EventArgs e)
        {
            // Mirrors the ON handler: the flag is cleared.
            this.mIsYAutoFlag = false;

            foreach (var (dataType, y2axis) in mLineSeriesDataTypeYAxisList)
            {
                y2axis.AutoRange = AutoRange.Never;
                // Each axis gets the preset range stored under its data type, if there is one;
                // otherwise it keeps its current range.
                DoubleRange YVisibleRange;
                if (GetYAxisVisibleRange(dataType, out YVisibleRange) && YVisibleRange != null)
                {
                    y2axis.VisibleRange = YVisibleRange;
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
        ///     获取指定Y轴的显示范围
        /// </summary>
        /// <param name="name"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        private bool GetYAxisVisibleRange(string name, out DoubleRange range)
        {
            // Always returns true. Callers must test range for null, which means no preset is
            // stored under that key.
            range = null;
            if (this.mYAxisVisibleRangeList != null)
            {
                if (this.mYAxisVisibleRangeList.ContainsKey(name))
                {
                    range = mYAxisVisibleRangeList[name];
                }
            }

            return true;
        }
        /// <summary>
        /// 设置指定Y轴的范围（曲线必须提前存在，只通过传入的标题定位
        /// </summary>
        /// <param name="dataRangesStr"></param>
        /// <returns></returns>
        public bool SetYDataRangeDefine(string dataRangesStr)
        {
            // Parses entries such as Temp=[0,100];Pressure=[-5,5]. The text is split on
            // semicolons, each entry on the equals sign, brackets are stripped and the value is
            // split on the comma. Temp=[0,100] stores the key Temp with the range 0 to 100. The
            // method only stores ranges; axes read them through GetYAxisVisibleRange when they are
            // created or when Y auto-ranging is switched off.
            string[] defines = dataRangesStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var define in defines)
            {
                string[] defSplitStr = define.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                // An entry is skipped unless it yields exactly two non-empty parts around the
                // equals sign, and then exactly two bounds.
                if (defSplitStr != null && defSplitStr.Length == 2)
                {
                    //数据类型名称：通过此名称定位显示的曲线
                    string dataTypeName = defSplitStr[0];
                    //限制Y轴显示范围
                    string[] valueSplitStr = defSplitStr[1].Replace("[", "").Replace("]", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (valueSplitStr != null && valueSplitStr.Length == 2)
                    {
                        //最小值
                        string minValueStr = valueSplitStr[0];
                        //最大值
                        string maxValueStr = valueSplitStr[1];

                        //解析范围
                        double minValue;
                        double maxValue;
                        // Both bounds must parse as doubles, or the entry is skipped.
                        if (double.TryParse(minValueStr, out minValue) && double.TryParse(maxValueStr, out maxValue))
                        {
                            // Nothing is stored before Init creates the table in LoadAxis.
                            if (this.mYAxisVisibleRangeList != null)
                            {
                                // A repeated key overwrites its earlier range.
                                if (this.mYAxisVisibleRangeList.ContainsKey(dataTypeName))
                                {
                                    this.mYAxisVisibleRangeList[dataTypeName] = new DoubleRange(minValue, maxValue);
                                }
                                else
                                {
                                    this.mYAxisVisibleRangeList.Add(dataTypeName, new DoubleRange(minValue, maxValue));
                                }
                            }
                        }
                    }
                }
            }

            // Always true; skipped entries are not reported.
            return true;
        }

        private void OnClickMenuZoomYAxisMoveIsPan(object sender, EventArgs e)
        {
            // Ignored while Y auto-ranging is checked on, which matches the disabled state of the
            // item.
            if (mZoomYAxisAutoRangeONItem!=null && mZoomYAxisAutoRangeONItem.IsChecked==true)
            {
                return;
            }

            foreach (var y2modifier in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                y2modifier.DragMode = AxisDragModes.Pan;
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
        /// <summary>
        /// Uses the same guard as the pan handler, then sets every existing Y drag modifier to
        /// Scale mode.
        /// </summary>
        private void OnClickMenuZoomYAxisMoveIsZoom(object sender, EventArgs e)
        {
            if (mZoomYAxisAutoRangeONItem != null && mZoomYAxisAutoRangeONItem.IsChecked == true)
            {
                return;
            }
            foreach (var y2modifier in mLineSeriesDataTypeYAxisDragModifierList.Values)
            {
                y2modifier.DragMode = AxisDragModes.Scale;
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
        /// Toggles on the X axis mode. LoadAxis starts it at Once, so the first click switches
        /// everything on, and later clicks alternate between on and off.
        /// </summary>
        private void OnClickMenuOnOffAutoRange(object sender, EventArgs e)
        {
            if (mAxisH == null)
            {
                return;
            }
            if (this.mAxisH.AutoRange==AutoRange.Always)
            {
                SetAutoRange(false);
            }
            else
            {
                SetAutoRange(true);
            }

        }
        /// <summary>
        ///     打开或关闭自适应
        /// </summary>
        /// <param name="isON"></param>
        /// <returns></returns>
        public bool SetAutoRange(bool isON)
        {
            // ON: X refits on every redraw, Y ranges come from UpdateRange, and the manual Y pan
            // and zoom items are disabled.
            if (isON)
            {
                this.mIsYAutoFlag = true;
                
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


                //开启Y自适应，关闭Y手工控制
                foreach (var y2axis in mLineSeriesDataTypeYAxisList.Values)
                {
                    // Y axes stay at Never in both branches; only mIsYAutoFlag decides whether
                    // UpdateRange adjusts them.
                    y2axis.AutoRange = AutoRange.Never;
                }
                if (mZoomYAxisAutoRangeONItem != null)
                {
                    mZoomYAxisAutoRangeONItem.IsChecked = true;
                }
                if (mZoomYAxisAutoRangeOFFItem != null)
                {
                    mZoomYAxisAutoRangeOFFItem.IsChecked = false;
                }
                if (mZoomYAxisMoveIsPan != null)
                {
                    mZoomYAxisMoveIsPan.IsEnabled = false;
                }
                if (mZoomYAxisMoveIsZoom != null)
                {
                    mZoomYAxisMoveIsZoom.IsEnabled = false;
                }
            }
            else
            {
                // OFF: both directions keep their current ranges, and the manual Y pan and zoom
                // items become available.
                this.mIsYAutoFlag = false;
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

                //开启Y手工控制，关闭Y自适应
                foreach (var y2axis in mLineSeriesDataTypeYAxisList.Values)
                {
                    // The lock makes this change wait for any UpdateRange scan that is running.
                    lock (_lockObj)
                    {
                        y2axis.AutoRange = AutoRange.Never;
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

            return true;
        }
        /// <summary>
        ///     导出数据
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool OnExportNumericData(string fileName)
        {
            try
            {
                // Keys and values of an unchanged Dictionary enumerate in matching order, so
                // aname[i] names the curve in flrs[i].
                string[] aname = mLineSeriesList.Keys.ToArray();
                FastLineRenderableSeries[] flrs = mLineSeriesList.Values.ToArray();
                int linecount = aname.Count();
                XyDataSeries<double, double>[] xyds = new XyDataSeries<double, double>[linecount];
                int maxlen = 0;
                for (int i = 0; i < linecount; i++)
                {
                    // Expects every curve to hold an XyDataSeries<double,double>, which is what
                    // AddLine builds.
                    xyds[i] = (XyDataSeries<double, double>)flrs[i].DataSeries;
                    // maxlen is the point count of the longest curve. A curve capped by
                    // FifoCapacity holds at most that many points.
                    maxlen = Math.Max(maxlen, xyds[i].Count);
                }

                //导出到CSV文件（XY划分）
                string sw = "";
                LanguageManager languageManager;
                using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
                {
                    //写入标题
                    sw = "编号, ";
                    for (int i = 0; i < linecount; i++)
                    {
                        sw += " , X, " + aname[i] + ", ";
                    }

                    languageManager = AppearanceManager.Current.GetLanguageManager();
                    if (languageManager != null && languageManager.mLanguage == SYSTEM_LANGUAGE.EN_US)
                    {
                        // The English header is NO followed by an X column and a name column for
                        // each curve, for example NO, X, T1, X, T2.
                        sw = "NO, ";
                        for (int i = 0; i < linecount; i++)
                        {
                            sw += "X, " + aname[i] + ", ";
                        }
                    }
                    writer.WriteLine(sw);
                    //写入数据
                    for (int n = 0; n < maxlen; n++)
                    {
                        // Each row holds the point index, then x and y for every curve at that
                        // index. Curves with fewer points get empty cells, so later rows still
                        // cover the longer curves.
                        sw = n.ToString() + ", ";
                        for (int i = 0; i < linecount; i++)
                        {
                            if (xyds[i].XValues.Count > n)
                            {
                                sw += xyds[i].XValues[n].ToString() + ", ";
                                sw += xyds[i].YValues[n].ToString() + ", ";
                            }
                            else
                            {
                                sw += " , , , ";
                            }
                        }

                        writer.WriteLine(sw);
                    }
                }

                //导出结果标识窗口
                ModernUIMessageDialog msgWin = new ModernUIMessageDialog();
                // The confirmation text is Chinese, unless the manager reports a language other
                // than ZH_CN.
                if (languageManager != null)
                {
                    if (languageManager.mLanguage == SYSTEM_LANGUAGE.ZH_CN)
                    {
                        msgWin.ShowDialog("导出数据到文件：\r\n" + fileName, "成功", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        msgWin.ShowDialog("Export data to file: \r\n" + fileName, "DONE", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    msgWin.ShowDialog("导出数据到文件：\r\n" + fileName, "成功", MessageBoxButton.OK, MessageBoxImage.Information);

                }

            }
            catch
            {
                // Any failure, whether from the writer or the dialog, returns false without
                // showing a message.
                return false;
            }

            return true;
        }
    }
}
