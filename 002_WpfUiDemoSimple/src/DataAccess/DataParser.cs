/*
 * Parses two strings of parenthesised number groups into jagged matrices and checks that the
 * second one reproduces the first. ParseAndCompare parses the original data, then the read data,
 * then validates the pair. Any parse exception becomes an invalid result with a message, so no
 * exception escapes to the caller. Validation requires equal row counts and matching values within
 * an absolute tolerance. Read rows may carry extra trailing columns, but only if those columns are
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Wpf.Ui.Demo.Simple.DataAccess
{
    public class DataParser
    {
        /// <summary>
        /// Result of one comparison. Both matrices default to empty lists, so a failed parse leaves
        /// them empty rather than null. ErrorMessage stays empty when IsValid is true.
        /// </summary>
        public class ParseResult
        {
            public bool IsValid { get; set; }
            public List<double[]> OriginalMatrix { get; set; } = new List<double[]>();
            public List<double[]> ReadMatrix { get; set; } = new List<double[]>();
            public string ErrorMessage { get; set; } = string.Empty;
        }
        /// <summary>
        /// Largest absolute difference allowed between matching values. It is also the bound an
        /// extra read column must stay within to count as zero. For example, 1.00000000001 matches
        /// 1 because the difference is 1e-11.
        /// </summary>
        private const double Tolerance = 1e-10;
        public ParseResult ParseAndCompare(string originalData, string readData)
        {
            ParseResult result = new ParseResult();
            try
            {
                // 解析原始数据
                result.OriginalMatrix = ParseDataString(originalData, "原始数据");
                // 解析读取数据
                result.ReadMatrix = ParseDataString(readData, "读取数据");
                // 验证两个矩阵的一致性
                result.IsValid = ValidateMatrices(result.OriginalMatrix, result.ReadMatrix, out string errorMessage);
                result.ErrorMessage = errorMessage;
            }
            catch (Exception ex)
            {
                result.IsValid = false;
                result.ErrorMessage = "解析过程中发生错误: " + ex.Message;
            }
            return result;
        }

        private List<double[]> ParseDataString(string dataString, string dataType)
        {
            if (string.IsNullOrEmpty(dataString))
                throw new ArgumentException($"{dataType}字符串不能为空");
            // Only the span from the first '(' to the last ')' is kept, so any text before or
            // after it is ignored.
            int start = dataString.IndexOf('(');
            int end = dataString.LastIndexOf(')');
            if (start == -1 || end == -1 || start >= end)
                throw new ArgumentException($"{dataType}格式错误: 未找到有效数据");
            string content = dataString.Substring(start, end - start + 1);
            List<double[]> matrix = new List<double[]>();
            int ptr = 0;
            // Each '(' starts a row that ends at the next ')', and characters between groups, such
            // as commas, are skipped. Example: the content "(1,2),(3,4)" gives rowEnd 4 for the
            // first group, then ptr moves to 5, and the rows come out as [1,2] and [3,4].
            while (ptr < content.Length)
            {
                int rowStart = content.IndexOf('(', ptr);
                if (rowStart == -1) break;
                int rowEnd = content.IndexOf(')', rowStart);
                if (rowEnd == -1) throw new ArgumentException($"{dataType}格式错误: 括号不匹配");
                string rowContent = content.Substring(rowStart + 1, rowEnd - rowStart - 1);
                string[] rowItems = rowContent.Split(',');
                // Blank items are dropped, so "(1,,2)" gives [1,2] and "()" gives an empty row.
                // Numbers are read with the invariant culture, so '.' is the decimal separator. A
                // single bad item aborts the whole parse.
                double[] row = rowItems.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s =>
                {
                    if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double result))
                        return result;
                    throw new FormatException($"{dataType}包含无效数字: '{s}'");
                }).ToArray();
                matrix.Add(row);
                ptr = rowEnd + 1;
            }
            if (matrix.Count == 0)
                throw new ArgumentException($"{dataType}未包含有效数据");
            return matrix;
        }

        private bool ValidateMatrices(List<double[]> original, List<double[]> read, out string errorMessage)
        {
            errorMessage = string.Empty;
            // Row counts must match exactly, because only column counts are allowed to differ.
            if (original.Count != read.Count)
            {
                errorMessage = $"行数不匹配: 原始数据{original.Count}行, 读取数据{read.Count}行";
                return false;
            }
            for (int i = 0; i < original.Count; i++)
            {
                double[] origRow = original[i];
                double[] readRow = read[i];
                // A read row may be longer than its original but not shorter. For example,
                // original (1,2) against read (1,2,0) passes this check, while read (1) fails
                // here.
                if (readRow.Length < origRow.Length)
                {
                    errorMessage = $"第{i + 1}行列数不满足条件: 原始数据{origRow.Length}列, 读取数据{readRow.Length}列";
                    return false;
                }
                for (int j = 0; j < origRow.Length; j++)
                {
                    if (Math.Abs(origRow[j] - readRow[j]) > Tolerance)
                    {
                        errorMessage = $"第{i + 1}行第{j + 1}列值不匹配: 原始值={origRow[j]}, 读取值={readRow[j]}";
                        return false;
                    }
                }
                // Extra read columns must be zero within Tolerance, so read (1,2,0.5) against
                // original (1,2) fails at column 3. Reported row and column positions are 1-based.
                for (int j = origRow.Length; j < readRow.Length; j++)
                {
                    if (Math.Abs(readRow[j]) > Tolerance)
                    {
                        errorMessage = $"第{i + 1}行第{j + 1}列(多出列)不为0: 值={readRow[j]}";
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
