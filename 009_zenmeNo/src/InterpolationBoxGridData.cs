/*
 * Builds a dense grid of values from a 2-D array of box samples: each available box is expanded
 * into a square block of (2·gridScaleHalf+1) grid points per side around its center. Each grid
 * point is filled by linear interpolation inside triangles formed from the box and its up to eight
 * available neighbors. InterpParallel drives the work row by row, with the columns of a row
 * processed in parallel. GetNeighborBoxStatic gathers neighbors under ring keys 0–7, and
 * InterpolationWithNeighborStatic averages two triangulation schemes, A and B, which differ in
 * which corner neighbors form separate triangles. The InterpolationWithNeighborIndexStatic
 * overloads build one triangle each and pass it to InterpolationInTriangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace zenmeNo
{
    /// <summary>
    /// Has no fields, so InterpParallel's result depends only on its arguments; every helper except
    /// GetNearestNeighbor is static.
    /// </summary>
    public class InterpolationBoxGridData
    {
        public InterpolationBoxGridData()
        {
        }

        /// <summary>
        /// Fills gridDataArray and returns true, or sets it to null and returns false if anything
        /// throws, including an index error when the availability, sample-position or
        /// center-position arrays are smaller than boxSampleDataArray. True does not mean every
        /// cell was filled: cells of unavailable boxes, of boxes with no available neighbor, and of
        /// grid points no triangle can serve keep the default 0. gridSize sets the spacing of grid
        /// points in the same units as the box positions.
        /// </summary>
        public bool InterpParallel(
            double[,] boxSampleDataArray, // box資料陣列: 儲存box的資料
            bool[,] boxSampleDataIsAvailableArray, // box資料陣列: 儲存box是否可用
            Point[,] boxSamplePosArray, // box位置陣列: 儲存box在arch上的位置
            Point[,] boxCenterPosArray, // box中心位置陣列: 儲存box的中心位置
            double boxSize, // box大小參數
            double gridSize, // grid大小參數: 越小形成的插值量越多, 影響插值後的表面形狀
            int gridScaleHalf, // grid大小比例參數: 大box仍是採用小box資料所演算得到, 但grid越多可以讓曲面更加平滑
            out double[,] gridDataArray) // 輸出的grid數據陣列
        {
            // Parallel.For rethrows worker exceptions wrapped in an AggregateException, so a
            // failure in any column also lands in this catch.
            try
            {
                // Box Count
                int boxRowCount = boxSampleDataArray.GetLength(0);
                int boxColCount = boxSampleDataArray.GetLength(1);

                // declear Array Memory and Value
                gridDataArray = new double[boxRowCount * (gridScaleHalf * 2 + 1), boxColCount * (gridScaleHalf * 2 + 1)];
                // The lambda writes into this local because C# does not allow an out parameter to
                // be captured by a lambda; its reference is handed to gridDataArray once all rows
                // are done. Cells never written stay 0.
                var gridDataArrayParallel = new double[boxRowCount * (gridScaleHalf * 2 + 1), boxColCount * (gridScaleHalf * 2 + 1)];
                // Rows run one after another and only the columns of a row run in parallel;
                // Parallel.For returns only after every column finishes. Each box writes just its
                // own S by S block, so no two iterations touch the same cell.
                for (int boxRow = 0; boxRow < boxRowCount; boxRow++)
                {
                    // 並行迴圈: 迴圈下去會平行運算一條線
                    Parallel.For(0, boxColCount, (int boxCol) =>
                    {
                        int newBoxCol = boxCol;

                        // Skip the box whose sample data is not available.
                        if (!boxSampleDataIsAvailableArray[boxRow, newBoxCol]) return;

                        // Whether the box do not have neighbor
                        // Use "isExtrapolationEnable" to extend the value,
                        // but ensure that the value are the same as the boundary box.
                        bool isExtrapolationEnable = false;
                        // Only boxes in the first or last row or column may extrapolate; in an
                        // interior box a grid point lying outside every triangle gets no value and
                        // stays 0.
                        if (boxRow == 0 || boxRow == boxRowCount - 1 || boxCol == 0 || boxCol == (boxColCount - 1))
                        {
                            isExtrapolationEnable = true;
                        }

                        // Get current box data
                        var boxSampleData = boxSampleDataArray[boxRow, newBoxCol];
                        var boxSamplePos = boxSamplePosArray[boxRow, newBoxCol];
                        var boxCenterPos = boxCenterPosArray[boxRow, newBoxCol];

                        // Find 8 neighbors.
                        Dictionary<int, double> neighborBoxSampleDataArray;
                        Dictionary<int, Point> neighborBoxSamplePosArray;
                        // With no available neighbor this returns false and the whole block stays
                        // 0.
                        if (GetNeighborBoxStatic(
                            boxSampleDataArray, // box資料陣列: 儲存box的資料
                            boxSampleDataIsAvailableArray, // box資料陣列: 儲存box是否可用
                            boxSamplePosArray, // box位置陣列: 儲存box在arch上的位置
                            boxRow, // entry box的Row參數
                            boxCol, // entry box的Col參數
                            boxRowCount, // box陣列的Row總數
                            boxColCount, // box陣列的Col總數
                            out neighborBoxSampleDataArray, // 輸出: 8-box資料陣列
                            out neighborBoxSamplePosArray)) // 輸出: 8-box位置資料陣列
                        {
                            // 歷遍每個grid
                            for (int gridRow = -gridScaleHalf; gridRow <= gridScaleHalf; gridRow++)
                            {
                                // Box rows are stacked bottom-up in the output: with 3 box rows
                                // and S = 5, box row 0 takes output rows 10 to 14 and box row 2
                                // rows 0 to 4, while inside a block gridRow −2..2 maps to offsets
                                // 0..4.
                                int gridRowOut =
                                    ((boxRowCount - boxRow - 1) * (gridScaleHalf * 2 + 1)
                                    + gridRow + gridScaleHalf);

                                // Grid points step by gridSize from the box center: center (10,
                                // 20), gridSize 0.5, gridCol −2 and gridRow 1 give P = (9, 20.5).
                                for (int gridCol = -gridScaleHalf; gridCol <= gridScaleHalf; gridCol++)
                                {
                                    // Columns keep their order: with S = 5, box column 1 covers
                                    // output columns 5 to 9.
                                    int gridColOut =
                                        boxCol * (gridScaleHalf * 2 + 1)
                                        + gridCol + gridScaleHalf;

                                    {
                                        // 根據row/col計算介於兩個box之間的grid真實位置座標.
                                        Point P = new Point()
                                        {
                                            X = boxCenterPos.X + gridSize * gridCol,
                                            Y = boxCenterPos.Y + gridSize * gridRow
                                        };

                                        // 進行三角形內插法的計算.
                                        double interpValue;
                                        // A cell is written only if at least one triangulation
                                        // scheme yields a value; otherwise it keeps 0.
                                        if (neighborBoxSamplePosArray != null && neighborBoxSampleDataArray != null
                                            && InterpolationWithNeighborStatic(
                                            boxSamplePos,  // box在內插系統的位置
                                            boxSampleData, // box的數值
                                            neighborBoxSamplePosArray, // 8-neighbors在內插系統的位置
                                            neighborBoxSampleDataArray, // 8-neighbors的數值
                                            P, // grid的位置
                                            out interpValue, // 輸出座標(Row、Col)對至的數值.
                                            isExtrapolationEnable)) // 允許外插
                                        {
                                            gridDataArrayParallel[gridRowOut, gridColOut] = interpValue;

                                        }
                                    }
                                }
                            }
                        }
                    });
                }

                // Replaces the array allocated above with the one the lambdas filled.
                gridDataArray = gridDataArrayParallel;
                return true;
            }
            catch
            {
                // Any exception discards partial results, so the caller gets null rather than a
                // partly filled grid.
                gridDataArray = null;
                return false;
            }
        }

        /// <summary>
        /// Collects the available neighbors of box (boxRow, boxCol) under fixed ring keys that walk
        /// around it: 0 (row−1, col), 1 (row−1, col+1), 2 (row, col+1), 3 (row+1, col+1), 4 (row+1,
        /// col), 5 (row+1, col−1), 6 (row, col−1), 7 (row−1, col−1). A neighbor outside the array
        /// or flagged unavailable is simply absent, so callers test keys with ContainsKey. Both
        /// triangulation schemes depend on this numbering.
        /// </summary>
        private static bool GetNeighborBoxStatic(
            double[,] boxSampleDataArray, // box資料陣列: 儲存box的資料
            bool[,] boxSampleDataIsAvailableArray, // box資料陣列: 儲存box是否可用
            Point[,] boxSamplePosArray, // box位置陣列: 儲存box在arch上的位置
            int boxRow, // entry box的Row參數
            int boxCol, // entry box的Col參數
            int boxRowCount, // box陣列的Row總數
            int boxColCount, // box陣列的Col總數
            out Dictionary<int, double> neighborBoxSampleDataArray, // 輸出: 8-box資料陣列
            out Dictionary<int, Point> neighborBoxSamplePosArray) // 輸出: 8-box位置資料陣列
        {
            try
            {
                // New dictionaries per call keep parallel columns from sharing neighbor data.
                neighborBoxSampleDataArray = new Dictionary<int, double>();
                neighborBoxSamplePosArray = new Dictionary<int, Point>();

                // [U: Up]
                if ((boxRow - 1 >= 0) && boxSampleDataIsAvailableArray[boxRow - 1, boxCol])
                {
                    neighborBoxSampleDataArray.Add(0, boxSampleDataArray[boxRow - 1, boxCol]);
                    neighborBoxSamplePosArray.Add(0, boxSamplePosArray[boxRow - 1, boxCol]);
                }
                // [R: Right]
                if ((boxRow - 1 >= 0 && boxCol + 1 < boxColCount)
                    && boxSampleDataIsAvailableArray[boxRow - 1, (boxCol + 1)])
                {
                    neighborBoxSampleDataArray.Add(1, boxSampleDataArray[boxRow - 1, (boxCol + 1)]);
                    neighborBoxSamplePosArray.Add(1, boxSamplePosArray[boxRow - 1, (boxCol + 1)]);
                }
                if ((boxCol + 1 < boxColCount) && boxSampleDataIsAvailableArray[boxRow, (boxCol + 1)])
                {
                    neighborBoxSampleDataArray.Add(2, boxSampleDataArray[boxRow, (boxCol + 1)]);
                    neighborBoxSamplePosArray.Add(2, boxSamplePosArray[boxRow, (boxCol + 1)]);
                }
                // [D: Down]
                if ((boxRow + 1 < boxRowCount && boxCol + 1 < boxColCount)
                    && boxSampleDataIsAvailableArray[(boxRow + 1), (boxCol + 1)])
                {
                    neighborBoxSampleDataArray.Add(3, boxSampleDataArray[(boxRow + 1), (boxCol + 1)]);
                    neighborBoxSamplePosArray.Add(3, boxSamplePosArray[(boxRow + 1), (boxCol + 1)]);
                }
                if ((boxRow + 1 < boxRowCount) && boxSampleDataIsAvailableArray[(boxRow + 1), boxCol])
                {
                    neighborBoxSampleDataArray.Add(4, boxSampleDataArray[(boxRow + 1), boxCol]);
                    neighborBoxSamplePosArray.Add(4, boxSamplePosArray[(boxRow + 1), boxCol]);
                }
                // [L: Left]
                if ((boxRow + 1 < boxRowCount && boxCol - 1 >= 0)
                    && boxSampleDataIsAvailableArray[(boxRow + 1), (boxCol - 1)])
                {
                    neighborBoxSampleDataArray.Add(5, boxSampleDataArray[(boxRow + 1), (boxCol - 1)]);
                    neighborBoxSamplePosArray.Add(5, boxSamplePosArray[(boxRow + 1), (boxCol - 1)]);
                }
                if ((boxCol - 1 >= 0) && boxSampleDataIsAvailableArray[boxRow, (boxCol - 1)])
                {
                    neighborBoxSampleDataArray.Add(6, boxSampleDataArray[boxRow, (boxCol - 1)]);
                    neighborBoxSamplePosArray.Add(6, boxSamplePosArray[boxRow, (boxCol - 1)]);
                }
                if ((boxRow - 1 >= 0 && boxCol - 1 >= 0)
                    && boxSampleDataIsAvailableArray[boxRow - 1, (boxCol - 1)])
                {
                    neighborBoxSampleDataArray.Add(7, boxSampleDataArray[boxRow - 1, (boxCol - 1)]);
                    neighborBoxSamplePosArray.Add(7, boxSamplePosArray[boxRow - 1, (boxCol - 1)]);
                }


                // Both dictionaries always receive the same keys, so their counts match; false
                // means the box has no usable neighbor.
                if (neighborBoxSampleDataArray.Count <= 0) return false;
                if (neighborBoxSamplePosArray.Count <= 0) return false;

                return true;
            }
            catch
            {
                // On an exception both outputs are null and the result is false, so InterpParallel
                // skips the box.
                neighborBoxSampleDataArray = null;
                neighborBoxSamplePosArray = null;

                return false;
            }
        }

        /// <summary>
        /// Runs both triangulations of the neighborhood and averages whichever succeed: A = 2.0 and
        /// B = 4.0 give 3.0, while A = 2.0 with B failing gives 2.0. Returns false, with
        /// interpValue 0, only if neither scheme produces a value.
        /// </summary>
        private static bool InterpolationWithNeighborStatic(
            Point boxSamplePosInGrid,
            double boxSampleData,
            Dictionary<int, Point> neighborBoxSamplePosArray,
            Dictionary<int, double> neighborBoxSampleDataArray,
            Point P, out double interpValue,
            bool isEnableExtrapolation = false)
        {
            // Declear
            interpValue = 0;
            double tempValue;
            int validInterpCount = 0;

            if (InterpolationWithNeighborA(
            boxSamplePosInGrid,
            boxSampleData,
            neighborBoxSamplePosArray,
            neighborBoxSampleDataArray,
            P, out tempValue,
            isEnableExtrapolation))
            {
                interpValue += tempValue;
                validInterpCount++;
            }

            if (InterpolationWithNeighborB(
            boxSamplePosInGrid,
            boxSampleData,
            neighborBoxSamplePosArray,
            neighborBoxSampleDataArray,
            P, out tempValue,
            isEnableExtrapolation))
            {
                interpValue += tempValue;
                validInterpCount++;
            }

            if (validInterpCount == 0) return false;

            interpValue = interpValue / validInterpCount;

            return true;
        }

        /// <summary>
        /// Scheme A uses a fan of six triangles from the box to neighbor pairs (0,1), (1,2), (2,4),
        /// (4,5), (5,6) and (6,0), plus corner triangles (2,3,4) and (0,6,7) made of neighbors
        /// only, so corners 3 and 7 form their own triangles.
        /// </summary>
        private static bool InterpolationWithNeighborA(
            Point boxSamplePosInGrid,
            double boxSampleData,
            Dictionary<int, Point> neighborBoxSamplePosArray,
            Dictionary<int, double> neighborBoxSampleDataArray,
            Point P, out double interpValue,
            bool isEnableExtrapolation = false)
        {
            // Declear
            interpValue = 0;
            bool isExtrapolation;
            int feasibleInterpCount = 0;
            double feasibleSubInterpValue = 0;
            int extrapolationInterpCount = 0;
            double extrapolationSubInterpValue = 0;

            // Every triangle here needs at least two neighbors, so with fewer there is nothing to
            // try.
            if (neighborBoxSamplePosArray.Count < 2) return false;

            for (int neighborCount = 0; neighborCount < 8; neighborCount++)
            {

                // Corners 3 and 7 are skipped in the fan and covered by the neighbor-only
                // triangles below.
                if (neighborCount == 3 || neighborCount == 7) continue;


                int endPoint =
                    ((neighborCount + 1) % 8);

                // From 2 and 6 the edge jumps over the skipped corner, to 4 and to (6+2)%8 = 0;
                // other starts pair with the next key, so 5 pairs with 6.
                if (neighborCount == 2 || neighborCount == 6)
                {
                    endPoint =
                        ((neighborCount + 2) % 8);
                }

                double interpValueTemp;
                if (InterpolationWithNeighborIndexStatic(
                    boxSamplePosInGrid,
                    boxSampleData,
                    neighborCount, endPoint,
                    neighborBoxSamplePosArray,
                    neighborBoxSampleDataArray,
                    P, out interpValueTemp, out isExtrapolation,
                    isEnableExtrapolation))
                {
                    // Results inside the triangle and extrapolated ones are summed apart, so
                    // extrapolation cannot dilute a real interpolation.
                    if (isExtrapolation == false)
                    {
                        feasibleSubInterpValue += interpValueTemp;
                        feasibleInterpCount++;
                    }
                    else
                    {
                        extrapolationSubInterpValue += interpValueTemp;
                        extrapolationInterpCount++;
                    }
                }
            }

            // The out value is reused as scratch here; it is overwritten before any true return.
            if (InterpolationWithNeighborIndexStatic(
                2,
                3,
                4,
                neighborBoxSamplePosArray,
                neighborBoxSampleDataArray,
                P, out interpValue, out isExtrapolation,
                isEnableExtrapolation))
            {
                if (isExtrapolation == false)
                {
                    feasibleSubInterpValue += interpValue;
                    feasibleInterpCount++;
                }
                else
                {
                    extrapolationSubInterpValue += interpValue;
                    extrapolationInterpCount++;
                }
            }

            if (InterpolationWithNeighborIndexStatic(
                0,
                6,
                7,
                neighborBoxSamplePosArray,
                neighborBoxSampleDataArray,
                P, out interpValue, out isExtrapolation,
                isEnableExtrapolation))
            {
                if (isExtrapolation == false)
                {
                    feasibleSubInterpValue += interpValue;
                    feasibleInterpCount++;
                }
                else
                {
                    extrapolationSubInterpValue += interpValue;
                    extrapolationInterpCount++;
                }
            }

            // If P lies in several triangles, for example on a shared edge, their values are
            // averaged, so 1.0 and 3.0 give 2.0. Extrapolated values are used only when no
            // triangle contains P.
            if (feasibleInterpCount > 0)
            {
                interpValue = feasibleSubInterpValue / feasibleInterpCount;
                return true;
            }

            if (extrapolationInterpCount > 0)
            {
                interpValue = extrapolationSubInterpValue / extrapolationInterpCount;
                return true;
            }

            // Reaching here, the last triangle call has reset interpValue to 0.
            return false;
        }

        /// <summary>
        /// Same procedure as scheme A with the other corners: fan pairs (0,2), (2,3), (3,4), (4,6),
        /// (6,7) and (7,0), and corner triangles (0,1,2) and (4,5,6).
        /// </summary>
        private static bool InterpolationWithNeighborB(
            Point boxSamplePosInGrid,
            double boxSampleData,
            Dictionary<int, Point> neighborBoxSamplePosArray,
            Dictionary<int, double> neighborBoxSampleDataArray,
            Point P, out double interpValue,
            bool isEnableExtrapolation = false)
        {
            // Declear
            interpValue = 0;
            bool isExtrapolation;
            int feasibleInterpCount = 0;
            double feasibleSubInterpValue = 0;
            int extrapolationInterpCount = 0;
            double extrapolationSubInterpValue = 0;

            if (neighborBoxSamplePosArray.Count < 2) return false;

            for (int neighborCount = 0; neighborCount < 8; neighborCount++)
            {

                // Corners 1 and 5 are left to the neighbor-only triangles; starts 0 and 4 jump to
                // 2 and 6, and 7 wraps to (7+1)%8 = 0.
                if (neighborCount == 1 || neighborCount == 5) continue;


                int endPoint =
                    ((neighborCount + 1) % 8);

                if (neighborCount == 0 || neighborCount == 4)
                {
                    endPoint =
                        ((neighborCount + 2) % 8);
                }

                double interpValueTemp;
                if (InterpolationWithNeighborIndexStatic(
                    boxSamplePosInGrid,
                    boxSampleData,
                    neighborCount, endPoint,
                    neighborBoxSamplePosArray,
                    neighborBoxSampleDataArray,
                    P, out interpValueTemp, out isExtrapolation,
                    isEnableExtrapolation))
                {
                    if (isExtrapolation == false)
                    {
                        feasibleSubInterpValue += interpValueTemp;
                        feasibleInterpCount++;
                    }
                    else
                    {
                        extrapolationSubInterpValue += interpValueTemp;
                        extrapolationInterpCount++;
                    }
                }
            }

            if (InterpolationWithNeighborIndexStatic(
                0,
                1,
                2,
                neighborBoxSamplePosArray,
                neighborBoxSampleDataArray,
                P, out interpValue, out isExtrapolation,
                isEnableExtrapolation))
            {
                if (isExtrapolation == false)
                {
                    feasibleSubInterpValue += interpValue;
                    feasibleInterpCount++;
                }
                else
                {
                    extrapolationSubInterpValue += interpValue;
                    extrapolationInterpCount++;
                }
            }

            if (InterpolationWithNeighborIndexStatic(
                4,
                5,
                6,
                neighborBoxSamplePosArray,
                neighborBoxSampleDataArray,
                P, out interpValue, out isExtrapolation,
                isEnableExtrapolation))
            {
                if (isExtrapolation == false)
                {
                    feasibleSubInterpValue += interpValue;
                    feasibleInterpCount++;
                }
                else
                {
                    extrapolationSubInterpValue += interpValue;
                    extrapolationInterpCount++;
                }
            }

            if (feasibleInterpCount > 0)
            {
                interpValue = feasibleSubInterpValue / feasibleInterpCount;
                return true;
            }

            if (extrapolationInterpCount > 0)
            {
                interpValue = extrapolationSubInterpValue / extrapolationInterpCount;
                return true;
            }

            return false;
        }

        // 使用給定的兩索引值計算內插值的核心函數.
        private static bool InterpolationWithNeighborIndexStatic(
            Point boxSamplePosInGrid, double boxSampleData,
            int b, int c,
            Dictionary<int, Point> neighborBoxSamplePosArray,
            Dictionary<int, double> neighborBoxSampleDataArray,
            Point P, out double interpValue, out bool isExtrapolation,
            bool isEnableExtrapolation = false)
        // [Update: Try-catch]
        {
            // Reset
            interpValue = 0;
            isExtrapolation = false;

            try
            {
                // Both neighbor keys must be present; the data dictionary is filled alongside the
                // position one, so its lookups then succeed.
                if (neighborBoxSamplePosArray.ContainsKey(b) && neighborBoxSamplePosArray.ContainsKey(c))
                {
                    // Vertex A is the box's own sample, so every triangle from this overload has
                    // the box as a corner.
                    var A = boxSamplePosInGrid;
                    var B = neighborBoxSamplePosArray[b];
                    var C = neighborBoxSamplePosArray[c];
                    var valueA = boxSampleData;
                    var valueB = neighborBoxSampleDataArray[b];
                    var valueC = neighborBoxSampleDataArray[c];

                    // Interpolation in Triangle.
                    InterpolationInTriangle inTri =
                        new InterpolationInTriangle(A, B, C,
                        valueA, valueB, valueC);

                    // On false, meaning P is outside and extrapolation is off, interpValue stays
                    // 0.
                    if (inTri.Interp(P
                        , out double interpValueTemp
                        , out isExtrapolation
                        , isEnableExtrapolation))
                    {
                        interpValue = interpValueTemp;

                        return true;
                    }
                }

                return false;
            }
            catch
            {
                // Any exception counts as no value for this triangle, leaving the other triangles
                // to decide.
                return false;
            }
        }

        /// <summary>
        /// Builds the triangle from three neighbors only, without the box's own sample; schemes A
        /// and B use it for their corner triangles.
        /// </summary>
        private static bool InterpolationWithNeighborIndexStatic(
            int a, int b, int c,
            Dictionary<int, Point> neighborBoxSamplePosArray,
            Dictionary<int, double> neighborBoxSampleDataArray,
            Point P, out double interpValue, out bool isExtrapolation,
            bool isEnableExtrapolation = false)
        // [Update: Try-catch]
        {
            // Reset
            interpValue = 0;
            isExtrapolation = false;

            try
            {
                if (neighborBoxSamplePosArray.ContainsKey(a)
                    && neighborBoxSamplePosArray.ContainsKey(b)
                    && neighborBoxSamplePosArray.ContainsKey(c))
                {
                    var A = neighborBoxSamplePosArray[a];
                    var B = neighborBoxSamplePosArray[b];
                    var C = neighborBoxSamplePosArray[c];
                    var valueA = neighborBoxSampleDataArray[a];
                    var valueB = neighborBoxSampleDataArray[b];
                    var valueC = neighborBoxSampleDataArray[c];

                    // Interpolation in Triangle.
                    InterpolationInTriangle inTri =
                        new InterpolationInTriangle(A, B, C,
                        valueA, valueB, valueC);

                    if (inTri.Interp(P
                        , out double interpValueTemp
                        , out isExtrapolation
                        , isEnableExtrapolation))
                    {
                        interpValue = interpValueTemp;

                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Ranks the neighbor list indices by squared distance to point through OrderBy and returns
        /// the keys of the resulting dictionary; it always returns true, and an empty list gives an
        /// empty result.
        /// </summary>
        private bool GetNearestNeighbor(
            Point point, // 給定的點(Row、Col)
            List<Point> neighborBoxSamplePosArray, // 由相鄰的8個Box位置.
            out List<int> sortedIndex) // 輸出: 排序後的8個Box的index值.
        {
            sortedIndex = new List<int>();

            // 1. 先求出兩兩之間點至的距離
            // 1.1 距離越近的點所取的數值越重要(會最後輸出先排序距離後的集合)
            Dictionary<int, double> neighborDistanceArray = new Dictionary<int, double>();

            for (int i = 0; i < neighborBoxSamplePosArray.Count; i++)
            {
                var U = neighborBoxSamplePosArray[i];
                // Squared distance keeps the ranking of true distance without a square root: point
                // (0,0) with neighbors (3,4) and (1,1) gives 25 and 2, so index 1 ranks first.
                var d = (U.X - point.X) * (U.X - point.X) + (U.Y - point.Y) * (U.Y - point.Y);

                neighborDistanceArray.Add(i, d);
            }

            // 1.2 依照距離由小到大排序.
            neighborDistanceArray = neighborDistanceArray
                .OrderBy((o) => o.Value)
                .ToDictionary(p => p.Key, o => o.Value);

            // 1.3 取多少個Box
            sortedIndex = neighborDistanceArray.Keys.ToList();

            return true;
        }

    }
}
