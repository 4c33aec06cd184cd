/*
 * Converts an infix expression chain into a postfix chain with the shunting-yard method, so that
 * the calculator can evaluate it with a single stack. InfixToSuffix clones the input and sets up
 * the shared state: a cursor on the infix chain, a cursor on the tail of the growing output chain,
 * and an operator stack. InfixToSuffixTranslator then takes one infix node per recursive call,
 * copying operands straight to the output and moving operators through the stack by priority.
 * Afterwards the leftover operators are appended, and CSharpScriptOrder numbers the result.
 */
using System;
using System.Collections.Generic;

namespace zenmeNo
{
    // 脚本翻译类
    public class CSharpScriptTranslator
    {
        // 中缀表达式转后缀表达式操作符栈
        private Stack<CSharpScriptItem> mInfixToSuffixOpStack;

        // 缀表达式转后缀表达式输出或后缀表达式输入
        private CSharpScriptItem? mOutputItemSuffix;
        // 当前中缀表达式项
        private CSharpScriptItem? mCurrentItemInfix;
        // 当前后缀表达式项
        private CSharpScriptItem? mCurrentItemSuffix;

        /// <summary>
        /// The conversion keeps its working state in fields, so every nested sub-expression is
        /// converted by its own new translator.
        /// </summary>
        public CSharpScriptTranslator()
        {
            mInfixToSuffixOpStack = new Stack<CSharpScriptItem>();
        }

        // 中缀表达式转换成后缀表达式
        public bool InfixToSuffix(CSharpScriptItem item, out CSharpScriptItem itemSuffix)
        {
            // 克隆，避免影响到输入的中缀表达式单元项
            mCurrentItemInfix = CSharpScriptItem.Clone(item);
            // 输入的是中缀表达式
            itemSuffix = new CSharpScriptItem();
            // 输出的是后缀表达式
            mOutputItemSuffix = itemSuffix;
            // The output starts as one empty node with a null OpStr, which the first operand or
            // popped operator fills.
            mCurrentItemSuffix = itemSuffix;
            // 清空栈
            mInfixToSuffixOpStack.Clear();
            // 进行转换
            if (!InfixToSuffixTranslator())
            {
                return false;
            }
            // 转换后，仍然还有操作符在栈中
            while (mInfixToSuffixOpStack.Count > 0)
            {
                // 取出此操作符
                CSharpScriptItem itemOp = mInfixToSuffixOpStack.Pop();
                // Leftover operators leave from the top of the stack. After 1 + 2 * 3 the output 1
                // 2 3 gets * and then +, giving 1 2 3 * +.
                mCurrentItemSuffix.NextItem = itemOp;
                mCurrentItemSuffix = mCurrentItemSuffix.NextItem;
            }
            // Numbering runs last so that the positions describe the finished chain.
            CSharpScriptOrder order = new CSharpScriptOrder();
            if (!order.Order(ref itemSuffix))
            {
                return false;
            }
            return true;
        }

        // 中缀表达式转后缀表达式
        public bool InfixToSuffixTranslator()
        {
            // Both cursors are set by InfixToSuffix, so calling this public method directly on a
            // new instance fails here.
            if (mCurrentItemInfix == null)
            {
                return false;
            }
            if (mCurrentItemSuffix == null)
            {
                return false;
            }
            if(mCurrentItemSuffix.SubItems == null)
            {
                return false;
            }

            if(mCurrentItemInfix.OpStr == "()" || mCurrentItemInfix.OpStr == "$"
                || mCurrentItemInfix.OpStr == "#" || mCurrentItemInfix.OpStr == "@")
            {
                // 把操作数输入到输出的后缀表达式中
                mCurrentItemSuffix.OpStr = mCurrentItemInfix.OpStr;
                mCurrentItemSuffix.ItemStr = mCurrentItemInfix.ItemStr;
                // Each sub-expression, such as a group's contents or a function argument, is
                // translated as a separate infix expression, so operator priority never reaches
                // across a group boundary.
                if (mCurrentItemInfix.SubItems != null)
                {
                    // 转换所有的表达式，将其转换成后缀表达式
                    mCurrentItemSuffix.SubItems.Clear();
                    foreach(CSharpScriptItem subItem in mCurrentItemInfix.SubItems)
                    {
                        CSharpScriptTranslator translator = new CSharpScriptTranslator();
                        if (!translator.InfixToSuffix(subItem, out CSharpScriptItem subItemSuffix))
                        {
                            return false;
                        }
                        // 将转换后的后续表达式项添加到输入的后缀表达式中
                        mCurrentItemSuffix.SubItems.Add(subItemSuffix);
                    }
                }
                
                // 处理下一项中缀表达式
                if (mCurrentItemInfix.NextItem != null)
                {
                    mCurrentItemInfix = mCurrentItemInfix.NextItem;
                    // 输出项不为空，创建下一项后缀表达式项
                    if(mCurrentItemSuffix.OpStr != null)
                    {
                        // A new empty output node is added only when the tail is already filled. A
                        // step that produced no output therefore leaves its slot free for the next
                        // operand.
                        mCurrentItemSuffix.NextItem = new CSharpScriptItem();
                        mCurrentItemSuffix = mCurrentItemSuffix.NextItem;
                    }
                    // 递归执行此过程
                    if (!InfixToSuffixTranslator())
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else if(mCurrentItemInfix.OpStr == "+" || mCurrentItemInfix.OpStr == "-"
                || mCurrentItemInfix.OpStr == "*" || mCurrentItemInfix.OpStr == "/"
                || mCurrentItemInfix.OpStr == "%" || mCurrentItemInfix.OpStr == "^")
            {
                // 如果栈空，直接压栈
                while (true)
                {
                    // Operators on the stack whose priority is greater than or equal to the
                    // incoming one are popped to the output, then a copy of the incoming operator
                    // is pushed. Equal priority also pops, so operators of one level group left to
                    // right: 8 - 3 - 2 becomes 8 3 - 2 -, and 2 ^ 3 ^ 2 becomes 2 3 ^ 2 ^.
                    if (mInfixToSuffixOpStack.Count <= 0)
                    {
                        CSharpScriptItem itemCopyOp = new CSharpScriptItem();
                        itemCopyOp.OpStr = mCurrentItemInfix.OpStr;
                        itemCopyOp.ItemStr = mCurrentItemInfix.ItemStr;
                        mInfixToSuffixOpStack.Push(itemCopyOp);
                        break;
                    }

                    // 获取此操作符的优先级
                    int priority = GetOperationPriority(mCurrentItemInfix.OpStr);
                    // 取出栈里的操作符
                    CSharpScriptItem itemOpPoped = mInfixToSuffixOpStack.Pop();
                    if(itemOpPoped.OpStr == null)
                    {
                        break;
                    }
                    // 获取栈中此操作符的优先级
                    int priorityStack = GetOperationPriority(itemOpPoped.OpStr);
                    // 如果比栈中此操作符优先级高，压栈
                    if (priority > priorityStack)
                    {
                        // Higher priority: the popped operator goes back under the new one, as *
                        // goes on top of + in 1 + 2 * 3.
                        mInfixToSuffixOpStack.Push(itemOpPoped);
                        CSharpScriptItem itemCopyOp = new CSharpScriptItem();
                        itemCopyOp.OpStr = mCurrentItemInfix.OpStr;
                        itemCopyOp.ItemStr = mCurrentItemInfix.ItemStr;
                        mInfixToSuffixOpStack.Push(itemCopyOp);
                        break;
                    }
                    else
                    {
                        // 如果比栈中此操作符优先级小或等于，则依次输出从栈顶到第一个优先级小的操作符，剩余的所有操作符依次出栈，出栈后自己再压栈
                        if(mCurrentItemSuffix.OpStr == null)
                        {
                            // The popped operator fills the empty tail node if there is one;
                            // otherwise a new node is appended for it.
                            mCurrentItemSuffix.OpStr = itemOpPoped.OpStr;
                            mCurrentItemSuffix.ItemStr = itemOpPoped.ItemStr;
                        }
                        else
                        {
                            mCurrentItemSuffix.NextItem = new CSharpScriptItem();
                            mCurrentItemSuffix = mCurrentItemSuffix.NextItem;
                            mCurrentItemSuffix.OpStr = itemOpPoped.OpStr;
                            mCurrentItemSuffix.ItemStr = itemOpPoped.ItemStr;
                        }
                    }
                }

                // 处理下一项中缀表达式
                if (mCurrentItemInfix.NextItem != null)
                {
                    mCurrentItemInfix = mCurrentItemInfix.NextItem;
                    if (mCurrentItemSuffix.OpStr != null)
                    {
                        mCurrentItemSuffix.NextItem = new CSharpScriptItem();
                        mCurrentItemSuffix = mCurrentItemSuffix.NextItem;
                    }
                    // 递归执行此过程
                    if (!InfixToSuffixTranslator())
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Any OpStr outside the operand and operator sets fails the whole conversion.
                return false;
            }
            return true;
        }

        // 数学四则运算优先级定义
        public int GetOperationPriority(string op)
        {
            // A higher number binds tighter, and any other string gets 0.
            if(op== "+" || op == "-")
            {
                return 1;
            }
            else if(op == "*" || op == "/" || op == "%")
            {
                return 2;
            }
            else if(op == "^")
            {
                return 3;
            }
            return 0;
        }
    }
}
