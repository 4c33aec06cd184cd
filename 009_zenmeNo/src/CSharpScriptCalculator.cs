/*
 * Evaluates an expression that is already in postfix order, stored as a chain of items linked by
 * NextItem, and returns one double. SuffixCal clones the chain, empties the value stack and passes
 * the clone to SuffixCalculator, which walks the chain recursively one item at a time. Before an
 * item is handled, each of its sub-expressions is evaluated by a fresh calculator, and the results
 * are stored in that item's SubItemsValue list. Operand items get their number from GetItemValue,
 * which covers groups, preset values, literals and named functions through GetItemValueByFunction.
 * Operator items combine the top two stack values.
 */
using System;
using System.Collections.Generic;

namespace zenmeNo
{
    // 脚本计算器
    public class CSharpScriptCalculator
    {
        // 后缀表达式的计算栈
        private Stack<double> mSuffixItemStack;

        public CSharpScriptCalculator()
        {
            // Intermediate values live here for the duration of one SuffixCal call, and SuffixCal
            // clears the stack first. Sub-expressions use their own calculator instance, so their
            // pushes never mix with this stack.
            mSuffixItemStack = new Stack<double>();
        }

        /// <summary>
        /// Returns true and the single value left on the stack. Returns false with value 0 if any
        /// step fails, or if the walk leaves zero values or more than one. Working on a clone lets
        /// cached values and sub-results be written into items without touching the caller's chain.
        /// </summary>
        public bool SuffixCal(CSharpScriptItem item, out double value)
        {
            value = 0;
            // 克隆，避免影响到输入的后缀表达式单元项
            CSharpScriptItem itemSuffix = CSharpScriptItem.Clone(item);
            // 清空栈
            mSuffixItemStack.Clear();
            // 后缀表达式计算
            if (!SuffixCalculator(itemSuffix))
            {
                return false;
            }
            // 如果无误，则结果置于栈内
            if(mSuffixItemStack.Count!= 1)
            {
                // Example: the chain 3 4 + 2 leaves [7, 2] on the stack, so it fails here, while 3
                // 4 + 2 * leaves [14] and succeeds.
                return false;
            }
            value = mSuffixItemStack.Pop();
            return true;
        }

        // 后缀表达式计算
        private bool SuffixCalculator(CSharpScriptItem itemSuffix)
        {
            if (itemSuffix == null)
            {
                return true;
            }

            // 如果子项不为空，则先计算各个子项
            if (itemSuffix.SubItems != null && itemSuffix.SubItems.Count > 0)
            {
                // Old results are cleared first so that index i lines up with sub-expression i
                // below; a cloned item may carry lists copied from its source.
                if(itemSuffix.SubItemsValue != null)
                {
                    itemSuffix.SubItemsValue.Clear();
                }
                if(itemSuffix.IsCalSubItemsValue != null)
                {
                    itemSuffix.IsCalSubItemsValue.Clear();
                }
                foreach(CSharpScriptItem subItem in itemSuffix.SubItems)
                {
                    // Each sub-expression is a complete postfix chain of its own, so it gets a
                    // separate calculator with its own stack. If any one of them fails, the whole
                    // item fails.
                    CSharpScriptCalculator calculator = new CSharpScriptCalculator();
                    if(!calculator.SuffixCal(subItem,out double value))
                    {
                        return false;
                    }
                    // 将子项的结果加入到子项计算结果中以备后续使用
                    if (itemSuffix.SubItemsValue != null)
                    {
                        itemSuffix.SubItemsValue.Add(value);
                    }
                    if (itemSuffix.IsCalSubItemsValue != null)
                    {
                        // A true entry marks result i as computed; GetItemValue checks entry 0
                        // before it uses a group's value.
                        itemSuffix.IsCalSubItemsValue.Add(true);
                    }
                }
            }

            // 操作数，压栈
            if (itemSuffix.OpStr == "()" || itemSuffix.OpStr == "$"
                || itemSuffix.OpStr == "#" || itemSuffix.OpStr == "@")
            {
                // 尚未计算时，先获取操作数的数值
                if (!itemSuffix.IsCalItemValue)
                {
                    // "()", "#" and "@" items are computed here once and cached on the clone. A
                    // "$" item reaches this point only when it has no preset value, and
                    // GetItemValue then fails, so "$" items must arrive with IsCalItemValue
                    // already true.
                    if (!GetItemValue(itemSuffix, out double value))
                    {
                        return false;
                    }
                    itemSuffix.ItemValue = value;
                    itemSuffix.IsCalItemValue = true;
                }
                // 遇到后缀表达式的操作数，则直接压栈
                mSuffixItemStack.Push(itemSuffix.ItemValue);
            }
            // 操作符
            else if (itemSuffix.OpStr == "+" || itemSuffix.OpStr == "-"
                || itemSuffix.OpStr == "*" || itemSuffix.OpStr == "/"
                || itemSuffix.OpStr == "%" || itemSuffix.OpStr == "^")
            {
                // An operator needs two operands already on the stack, so a chain such as 3 +
                // fails here.
                if (mSuffixItemStack.Count < 2)
                {
                    return false;
                }
                // The top value is the right operand, which matters for -, /, % and ^. Example:
                // the chain 8 2 - gives 8 - 2 = 6, not -6.
                double right = mSuffixItemStack.Pop();
                double left = mSuffixItemStack.Pop();
                double result = 0;
                if (itemSuffix.OpStr == "+")
                {
                    result = left + right;
                }
                else if (itemSuffix.OpStr == "-")
                {
                    result = left - right;
                }
                else if (itemSuffix.OpStr == "*")
                {
                    result = left * right;
                }
                else if (itemSuffix.OpStr == "/")
                {
                    // Double arithmetic does not throw here. Dividing by zero gives positive or
                    // negative infinity, or NaN for 0 / 0, and the result carries on into later
                    // steps; % by zero gives NaN.
                    result = left / right;
                }
                else if (itemSuffix.OpStr == "%")
                {
                    result = left % right;
                }
                else if (itemSuffix.OpStr == "^")
                {
                    result = Math.Pow(left, right);
                }
                // 运算结果，压栈
                mSuffixItemStack.Push(result);
            }

            // 如果还有下一项
            if (itemSuffix.NextItem != null)
            {
                // An item whose OpStr is neither an operand nor an operator, such as null, pushes
                // nothing, and the walk simply moves on. Each step down the chain adds one level
                // of recursion.
                if (!SuffixCalculator(itemSuffix.NextItem))
                {
                    return false;
                }
            }
            return true;
        }

        // 获取操作数的数值
        private bool GetItemValue(CSharpScriptItem itemSuffix, out double value)
        {
            // Works out one operand's number by its OpStr, and any other OpStr fails. For "()" the
            // value is the result of the group's first sub-expression, which SuffixCalculator has
            // already computed.
            value = 0;
            if (itemSuffix.OpStr == "()")
            {
                if (itemSuffix.IsCalSubItemsValue == null)
                {
                    return false;
                }
                if (itemSuffix.IsCalSubItemsValue.Count <= 0)
                {
                    return false;
                }
                if (!itemSuffix.IsCalSubItemsValue[0])
                {
                    return false;
                }
                // If the value list is null, the group yields 0.
                if (itemSuffix.SubItemsValue != null)
                {
                    value = itemSuffix.SubItemsValue[0];
                }
            }
            else if (itemSuffix.OpStr == "$")
            {
                // A "$" item cannot be computed here; it succeeds only when its value was already
                // set.
                if (!itemSuffix.IsCalItemValue)
                {
                    return false;
                }
                value = itemSuffix.ItemValue;
            }
            else if (itemSuffix.OpStr == "#")
            {
                if (!itemSuffix.IsCalItemValue)
                {
                    // Literals are parsed from ItemStr using the current culture's number format;
                    // text that does not parse fails the item.
                    if (!double.TryParse(itemSuffix.ItemStr, out value))
                    {
                        return false;
                    }
                }
                else
                {
                    value = itemSuffix.ItemValue;
                }
            }
            else if(itemSuffix.OpStr == "@")
            {
                if (!itemSuffix.IsCalItemValue)
                {
                    // A function item takes its arguments from SubItemsValue, one entry for each
                    // sub-expression in order.
                    if(!GetItemValueByFunction(itemSuffix, out value))
                    {
                        return false;
                    }
                }
                else
                {
                    value = itemSuffix.ItemValue;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        // 计算函数的值
        private bool GetItemValueByFunction(CSharpScriptItem itemSuffix, out double value)
        {
            // Maps the name in ItemStr, compared case-sensitively, to a System.Math function, and
            // unknown names fail. One-argument functions need at least one value and ignore any
            // extras. Atan2, Max, Min and Pow need at least two values and use the first two.
            value = 0;
            if(itemSuffix == null)
            {
                return false;
            }
            if(itemSuffix.SubItemsValue == null)
            {
                return false;
            }
            // 求绝对值
            if (itemSuffix.ItemStr == "Abs")
            {
                if(itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Abs(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Acos")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                // Out-of-domain input does not fail: Acos or Asin of 2, or Sqrt of -1, returns NaN
                // together with true.
                value = Math.Acos(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Asin")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Asin(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Atan")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Atan(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Atan2")
            {
                if (itemSuffix.SubItemsValue.Count <= 1)
                {
                    return false;
                }
                // Math.Atan2 takes y first, so the arguments [1, 1] give π/4 and [1, -1] give
                // 3π/4.
                value = Math.Atan2(itemSuffix.SubItemsValue[0], itemSuffix.SubItemsValue[1]);
            }
            else if (itemSuffix.ItemStr == "Ceiling")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Ceiling(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Cos")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Cos(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Cosh")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Cosh(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Exp")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Exp(itemSuffix.SubItemsValue[0]);
            } 
            else if (itemSuffix.ItemStr == "Floor")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Floor(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Max")
            {
                if (itemSuffix.SubItemsValue.Count <= 1)
                {
                    return false;
                }
                // Example: SubItemsValue [3, 7, 9] gives 7, and the third value is ignored.
                value = Math.Max(itemSuffix.SubItemsValue[0], itemSuffix.SubItemsValue[1]);
            }
            else if (itemSuffix.ItemStr == "Min")
            {
                if (itemSuffix.SubItemsValue.Count <= 1)
                {
                    return false;
                }
                value = Math.Min(itemSuffix.SubItemsValue[0], itemSuffix.SubItemsValue[1]);
            }
            else if (itemSuffix.ItemStr == "Pow")
            {
                if (itemSuffix.SubItemsValue.Count <= 1)
                {
                    return false;
                }
                value = Math.Pow(itemSuffix.SubItemsValue[0], itemSuffix.SubItemsValue[1]);
            }
            else if (itemSuffix.ItemStr == "Round")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                // With one argument, Math.Round sends halves to the nearest even number: 2.5 gives
                // 2 and 3.5 gives 4.
                value = Math.Round(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Sin")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Sin(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Sinh")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Sinh(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Sqrt")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Sqrt(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Tan")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Tan(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Tanh")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                value = Math.Tanh(itemSuffix.SubItemsValue[0]);
            }
            else if (itemSuffix.ItemStr == "Truncate")
            {
                if (itemSuffix.SubItemsValue.Count <= 0)
                {
                    return false;
                }
                // Truncate cuts toward zero, so -2.7 gives -2, where Floor would give -3.
                value = Math.Truncate(itemSuffix.SubItemsValue[0]);
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
