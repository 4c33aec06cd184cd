/*
 * Parses a compact expression script into a tree of CSharpScriptItem nodes and writes that tree
 * back out, either as a plain string or as coloured runs in a WPF Paragraph. Tokens start with a
 * marker character: '(' for a bracket, '$' for a parameter, '#' for a constant, '@' for a function
 * call, or one of + - * / % ^ for an operator. Parsing recurses on the remaining text, so each
 * node holds one token and links the rest through NextItem. Bracket contents and function
 * arguments are stored as separate chains in SubItems. The string output and the Paragraph output
 * walk the same tree with the same dispatch on OpStr, emitting each node's text before its
 * NextItem, so tokens come out in the order they were parsed.
 */
using zenmeNo;
using System;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// C#表达式脚本语法分析器类。用于将一个预定义的数学表达式转换为一个运算树，以及再输出到复文本框（RichTextBox）上的工具类。
/// 表达式脚本语法是以分号";"为结束符的，所以可以在输入完一行结束之前时解析输出到复文本框（RichTextBox）
/// </summary>
namespace zenmeNo
{
    /// <summary>
    /// C#表达式脚本语法分析器类。用于将一个预定义的C#数学表达式转换为一个运算树，命令的前缀表达式，以及再输出到复文本框（RichTextBox）上的工具类。
    /// 表达式脚本语法是以分号";"为结束符的，所以可以在输入完一行结束之前时解析输出到复文本框（RichTextBox）
    /// </summary>
    public class CSharpScriptAnalyzer
    {
        /// <summary>
        /// C#表达式脚本语法分析器类。用于将一个预定义的C#数学表达式转换为一个运算树，命令的前缀表达式，以及再输出到复文本框（RichTextBox）上的工具类。
        /// 表达式脚本语法是以分号";"为结束符的，所以可以在输入完一行结束之前时解析输出到复文本框（RichTextBox）
        /// </summary>
        public CSharpScriptAnalyzer()
        {

        }

        /// <summary>
        /// 将表达式分析为语法树。
        /// </summary>
        /// <param name="script">计算机语法文本。</param>
        /// <param name="scriptItem">计算机语法语句。</param>
        /// <returns>操作是否成功</returns>
        public bool OnAnalyse(string script, out CSharpScriptItem scriptItem)//将传入的字符串分析到scriptItem类中
        {
            // The item is created before parsing so the out parameter is always set; on a false
            // result it holds whatever part of the tree was filled before the failure.
            scriptItem = new CSharpScriptItem();
            // The parser consumes its string through ref, so a local copy is passed and the
            // caller's string is left unchanged.
            string scriptStr = script;
            if (!SplitScriptStr(ref scriptItem, ref scriptStr)) return false;
            return true;
        }

        /// <summary>
        /// 表达式计算脚本字符串分析成的命令。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本命令项字符串。</param>
        /// <param name="scriptStr">表达式计算脚本字符串。</param>
        /// <returns>是否解析成功。</returns>
        private bool SplitScriptStr(ref CSharpScriptItem scriptItem, ref string scriptStr)
        {
            // Each handler parses one token, hands the remaining text to a new NextItem by
            // recursion and leaves scriptStr empty on success, so the loop ends on its second
            // pass. Recursion depth grows with the number of tokens.
            while (true)
            {
                // This is the only place the method returns true, so success always means the
                // whole string was consumed; empty input succeeds and leaves the item as created.
                if (scriptStr == "") return true;

                // Dispatch is on the first character only: any other leading character, such as a
                // space, a digit, a comma or ')', fails the whole parse.
                if (scriptStr[0] == '(')
                {
                    if (SplitScriptStr_Brackets(ref scriptItem, ref scriptStr)) continue;
                    return false;
                }
                else if (scriptStr[0] == '$')
                {
                    if (SplitScriptStr_Param(ref scriptItem, ref scriptStr)) continue;
                    return false;
                }
                else if (scriptStr[0] == '#')
                {
                    if (SplitScriptStr_Constant(ref scriptItem, ref scriptStr)) continue;
                    return false;
                }
                else if (scriptStr[0] == '@')
                {
                    if (SplitScriptStr_Function(ref scriptItem, ref scriptStr)) continue;
                    return false;
                }
                else if (scriptStr[0] == '+' || scriptStr[0] == '-' || scriptStr[0] == '*' || scriptStr[0] == '/' || scriptStr[0] == '%' || scriptStr[0] == '^')
                {
                    if (SplitScriptStr_Arithmetic(ref scriptItem, ref scriptStr)) continue;
                    return false;
                }
                else return false;
            }
        }

        /// <summary>
        /// 表达式计算脚本扩号字符串分析成的命令。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本命令项字符串。</param>
        /// <param name="scriptStr">表达式计算脚本字符串。</param>
        /// <returns>是否解析成功。</returns>
        private bool SplitScriptStr_Brackets(ref CSharpScriptItem scriptItem, ref string scriptStr)
        {
            //Brackets匹配
            int headLoc = -1;
            // The dispatcher calls this only when the string starts with '(', so headLoc ends up
            // 0, and the Substring(1, ...) below depends on that.
            for (int i = 0; i < scriptStr.Length; i++)
            {
                if (scriptStr[i] == '(')
                {
                    headLoc = i;
                    break;
                }
            }
            if (headLoc == -1) return false;

            int endLoc = -1;
            // innerLevel counts nested '(' still open, and the first ')' seen at level 0 closes
            // the opening bracket. For "($x+(#2))*$y", the '(' at 4 raises the level to 1, the ')'
            // at 7 lowers it to 0, and the ')' at 8 gives endLoc = 8.
            int innerLevel = 0;
            for (int i = headLoc + 1; i < scriptStr.Length; i++)
            {
                if (scriptStr[i] == '(') innerLevel++;
                if (scriptStr[i] == ')')
                {
                    if (innerLevel == 0)
                    {
                        endLoc = i;
                        break;
                    }
                    innerLevel--;
                }
            }
            // An opening bracket with no matching ')' fails the parse.
            if (endLoc == -1) return false;
            //Brackets匹配完毕

            scriptItem.OpStr = "()";//保存类型
            // Takes the text between the brackets: in the example, Substring(1, 7) gives
            // "$x+(#2)".
            string itemStr = scriptStr.Substring(1, endLoc - 1);//获取其中的文本
            // For "()" no sub-item is created, so the node has only its OpStr.
            if (itemStr != "")
            {
                CSharpScriptItem item = new CSharpScriptItem();
                // The inner text is parsed as its own chain rooted at item, and that chain becomes
                // the single sub-item of the bracket node.
                if (!SplitScriptStr(ref item, ref itemStr)) return false;
                if (scriptItem.SubItems != null) scriptItem.SubItems.Add(item);//添加结果
            }
            // endLoc is always below the length, so this branch always runs; the text after ')'
            // ("*$y" in the example) becomes NextItem.
            if (endLoc + 1 <= scriptStr.Length)
            {
                string nextStr = scriptStr.Substring(endLoc + 1);
                // The string is cleared before recursing so the caller's loop sees it empty and
                // stops.
                scriptStr = "";
                if (nextStr != "")
                {
                    scriptItem.NextItem = new CSharpScriptItem();
                    if (!SplitScriptStr(ref scriptItem.NextItem, ref nextStr)) return false;//递归
                }
            }
            else scriptStr = "";
            return true;
        }

        /// <summary>
        /// 表达式计算脚本形参字符串分析成的命令。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本命令项字符串。</param>
        /// <param name="scriptStr">表达式计算脚本字符串。</param>
        /// <returns>是否解析成功。</returns>
        private bool SplitScriptStr_Param(ref CSharpScriptItem scriptItem, ref string scriptStr)
        {
            //分离识别头和后继
            int endLoc = -1;
            // Scanning starts at index 1, past the '$', and the name ends at the first operator,
            // bracket or marker. Commas and spaces are not delimiters, so they stay part of the
            // name.
            for (int i = 1; i < scriptStr.Length; i++)
            {
                if (scriptStr[i] == '(' || scriptStr[i] == ')' || scriptStr[i] == '+' || scriptStr[i] == '-' || scriptStr[i] == '*' || scriptStr[i] == '/' || scriptStr[i] == '%' || scriptStr[i] == '^' || scriptStr[i] == '$' || scriptStr[i] == '#' || scriptStr[i] == '@')
                {
                    endLoc = i;
                    break;
                }
            }
            // With no delimiter, the whole remainder after '$' is the name and nothing follows.
            if (endLoc == -1)
            {
                scriptItem.OpStr = "$";//保存类型
                scriptItem.ItemStr = scriptStr.Substring(1);//获取其中的文本
                scriptStr = "";
                return true;
            }
            //分离识别头和后继完毕

            scriptItem.OpStr = "$";//保存类型
            // For "$x+#2", endLoc is 2, the name is "x" and the rest is "+#2".
            string itemStr = scriptStr.Substring(1, endLoc - 1);//获取其中的文本
            // A '$' followed directly by a delimiter leaves ItemStr as the new item had it,
            // whereas the constant handler stores an empty string.
            if (itemStr != "") scriptItem.ItemStr = itemStr;
            //继续分析字符串后面的部分
            string nextStr = scriptStr.Substring(endLoc);
            if (nextStr != "")
            {
                scriptItem.NextItem = new CSharpScriptItem();
                if (!SplitScriptStr(ref scriptItem.NextItem, ref nextStr)) return false;
                // After a successful recursive call nextStr is empty, so this also empties
                // scriptStr and ends the caller's loop.
                scriptStr = nextStr;
            }
            return true;
        }

        /// <summary>
        /// 表达式计算脚本常量字符串分析成的命令。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本命令项字符串。</param>
        /// <param name="scriptStr">表达式计算脚本字符串。</param>
        /// <returns>是否解析成功。</returns>
        private bool SplitScriptStr_Constant(ref CSharpScriptItem scriptItem, ref string scriptStr)
        {
            //分离识别头和后继
            int endLoc = -1;
            // Uses the same delimiter set as a parameter name, so "#3.5*$r" yields the constant
            // text "3.5".
            for (int i = 1; i < scriptStr.Length; i++)
            {
                if (scriptStr[i] == '(' || scriptStr[i] == ')' || scriptStr[i] == '+' || scriptStr[i] == '-' || scriptStr[i] == '*' || scriptStr[i] == '/' || scriptStr[i] == '%' || scriptStr[i] == '^' || scriptStr[i] == '$' || scriptStr[i] == '#' || scriptStr[i] == '@')
                {
                    endLoc = i;
                    break;
                }
            }
            if (endLoc == -1)
            {
                scriptItem.OpStr = "#";//保存类型
                scriptItem.ItemStr = scriptStr.Substring(1);//获取其中的文本
                scriptStr = "";
                return true;
            }
            //分离识别头和后继完毕

            scriptItem.OpStr = "#";//保存类型
            // Unlike a parameter, ItemStr is set even when empty, as in "#+".
            scriptItem.ItemStr = scriptStr.Substring(1, endLoc - 1);//获取其中的文本
            //继续分析字符串后面的部分
            string nextStr = scriptStr.Substring(endLoc);
            // Cleared before recursing so the caller's loop ends once this call returns true.
            scriptStr = "";
            if (nextStr != "")
            {
                scriptItem.NextItem = new CSharpScriptItem();
                if (!SplitScriptStr(ref scriptItem.NextItem, ref nextStr)) return false;
            }
            return true;
        }

        /// <summary>
        /// 表达式计算脚本函数字符串分析成的命令。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本命令项字符串。</param>
        /// <param name="scriptStr">表达式计算脚本字符串。</param>
        /// <returns>是否解析成功。</returns>
        private bool SplitScriptStr_Function(ref CSharpScriptItem scriptItem, ref string scriptStr)
        {
            //Brackets匹配
            int headLoc = -1;
            // The first '(' ends the function name, and a name with no '(' fails the parse. For
            // "@max($a,@min(#1,#2))+#3", headLoc is 4.
            for (int i = 0; i < scriptStr.Length; i++)
            {
                if (scriptStr[i] == '(')
                {
                    headLoc = i;
                    break;
                }
            }
            if (headLoc == -1) return false;

            int endLoc = -1;
            int innerLevel = 0;
            // Same nesting count as for brackets: in the example, the '(' at 12 and the ')' at 18
            // cancel out, and the ')' at 19 gives endLoc = 19.
            for (int i = headLoc + 1; i < scriptStr.Length; i++)
            {
                if (scriptStr[i] == '(') innerLevel++;
                if (scriptStr[i] == ')')
                {
                    if (innerLevel == 0)
                    {
                        endLoc = i;
                        break;
                    }
                    innerLevel--;
                }
            }
            if (endLoc == -1) return false;
            //Brackets匹配完毕

            scriptItem.OpStr = "@";//保存类型
            // The text between '@' and '(' is the name: Substring(1, 3) gives "max".
            scriptItem.ItemStr = scriptStr.Substring(1, headLoc - 1);//函数名称
            // The argument text is Substring(5, 14) = "$a,@min(#1,#2)", without the outer
            // brackets.
            string itemsStr = scriptStr.Substring(headLoc + 1, endLoc - headLoc - 1);//获取其中的全部数据部分
            if (itemsStr != "")
            {
                List<string> items = new List<string>();//分离出全部子项，嵌套括号里的逗号不分
                int level = 0, start = 0;
                // The loop runs one step past the end to flush the last piece, and only commas at
                // level 0 split. In the example, the comma at 2 gives "$a", the comma at 10 lies
                // inside level 1 and is kept, and the end gives "@min(#1,#2)".
                for (int i = 0; i <= itemsStr.Length; i++)
                {
                    if (i == itemsStr.Length || (itemsStr[i] == ',' && level == 0))
                    {
                        // A piece is added only if it has characters, so "@f(,$a)" yields one
                        // argument and ",," adds none.
                        if (i > start) items.Add(itemsStr.Substring(start, i - start));
                        start = i + 1;
                    }
                    else if (itemsStr[i] == '(') level++;
                    else if (itemsStr[i] == ')') level--;
                }
                // Clearing first means a reused item keeps no earlier arguments.
                if (scriptItem.SubItems != null) scriptItem.SubItems.Clear();//清空数据

                foreach (string itemStr in items)
                {
                    CSharpScriptItem item = new CSharpScriptItem();
                    string itemStr0 = itemStr;
                    // Each argument is parsed as its own chain, and a failure in any argument
                    // fails the whole function token.
                    if (!SplitScriptStr(ref item, ref itemStr0)) return false;
                    if (scriptItem.SubItems != null) scriptItem.SubItems.Add(item);//添加结果
                }
            }
            // Always true because endLoc is below the length; the text after the closing ')'
            // ("+#3" in the example) becomes NextItem.
            if (endLoc + 1 <= scriptStr.Length)//如果括号末尾没到头
            {
                string nextStr = scriptStr.Substring(endLoc + 1);
                scriptStr = "";
                if (nextStr != "")//分析后边
                {
                    scriptItem.NextItem = new CSharpScriptItem();
                    if (!SplitScriptStr(ref scriptItem.NextItem, ref nextStr)) return false;//递归
                }
            }
            else scriptStr = "";
            return true;
        }

        /// <summary>
        /// 表达式计算脚本运算符字符串分析成的命令。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本命令项字符串。</param>
        /// <param name="scriptStr">表达式计算脚本字符串。</param>
        /// <returns>是否解析成功。</returns>
        private bool SplitScriptStr_Arithmetic(ref CSharpScriptItem scriptItem, ref string scriptStr)
        {
            // The dispatcher never passes an empty string here; if it did, the method would return
            // true without setting OpStr.
            if (scriptStr == "") return true;
            scriptItem.OpStr = "";
            // An operator is exactly one character, so "--$a" gives two operator nodes followed by
            // the parameter.
            scriptItem.OpStr += scriptStr[0]; //添加算式
            string nextStr = scriptStr.Substring(1);
            scriptStr = "";
            if (nextStr != "")
            {
                scriptItem.NextItem = new CSharpScriptItem();
                if (!SplitScriptStr(ref scriptItem.NextItem, ref nextStr)) return false;
            }
            return true;
        }

        /// <summary>
        /// 显示计算机语言分析结果（前缀表达式）。脚本表示是以分号";"为结束符。
        /// </summary>
        /// <param name="scriptItem">计算机语法数据项目。</param>
        /// <param name="prefixExpression">表达式计算脚本前缀表达式。</param>
        /// <returns>是否成功。</returns>
        public bool GetPrefixExpression(CSharpScriptItem scriptItem, out string prefixExpression)
        {
            // The result string starts empty and each node appends its text as the tree is walked.
            prefixExpression = "";
            return GetPrefixCombineScript(scriptItem, ref prefixExpression);
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="scriptStr">表达式计算脚本前缀字符串。</param>
        /// <returns>是否成功。</returns>
        private bool GetPrefixCombineScript(CSharpScriptItem scriptItem, ref string scriptStr)
        {
            // Mirrors the parser's markers: each node writes its own text, then the text of its
            // NextItem, so tokens keep their parsed order and no operator is moved ahead of its
            // operands.
            if (scriptItem.OpStr == "()")
            {
                return GetPrefixCombineScript_Brackets(scriptItem, ref scriptStr);
            }
            else if (scriptItem.OpStr == "$")
            {
                return GetPrefixCombineScript_Param(scriptItem, ref scriptStr);
            }
            else if (scriptItem.OpStr == "#")
            {
                return GetPrefixCombineScript_Constant(scriptItem, ref scriptStr);
            }
            else if (scriptItem.OpStr == "@")
            {
                return GetPrefixCombineScript_Function(scriptItem, ref scriptStr);
            }
            else if (scriptItem.OpStr == "+" || scriptItem.OpStr == "-" || scriptItem.OpStr == "*" || scriptItem.OpStr == "/" || scriptItem.OpStr == "%" || scriptItem.OpStr == "^")
            {
                return GetPrefixCombineScript_Arithmetic(scriptItem, ref scriptStr);
            }
            // A node whose OpStr matches no marker adds nothing and still reports success.
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="scriptStr">表达式计算脚本前缀字符串。</param>
        /// <returns>是否成功。</returns>
        private bool GetPrefixCombineScript_Brackets(CSharpScriptItem scriptItem, ref string scriptStr)
        {
            scriptStr += "(";
            if (scriptItem.SubItems != null)
            {
                string subStr = "";
                // Only SubItems[0] is written, which is the one chain the bracket parser adds.
                if (!GetPrefixCombineScript(scriptItem.SubItems[0], ref subStr)) return false;
                scriptStr += subStr;
            }
            scriptStr += ")";
            if (scriptItem.NextItem != null)
            {
                string nextStr = "";
                if (!GetPrefixCombineScript(scriptItem.NextItem, ref nextStr)) return false;
                scriptStr += nextStr;
            }
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="scriptStr">表达式计算脚本前缀字符串。</param>
        /// <returns>是否成功。</returns>
        private bool GetPrefixCombineScript_Param(CSharpScriptItem scriptItem, ref string scriptStr)
        {
            // The '$' marker is put back, so a parsed "$x" is written as "$x".
            scriptStr += "$" + scriptItem.ItemStr;
            if (scriptItem.NextItem != null)
            {
                string nextStr = "";
                if (!GetPrefixCombineScript(scriptItem.NextItem, ref nextStr)) return false;
                scriptStr += nextStr;
            }
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="scriptStr">表达式计算脚本前缀字符串。</param>
        /// <returns>是否成功。</returns>
        private bool GetPrefixCombineScript_Constant(CSharpScriptItem scriptItem, ref string scriptStr)
        {
            // The '#' marker is put back in front of the stored constant text.
            scriptStr += "#" + scriptItem.ItemStr;
            if (scriptItem.NextItem != null)
            {
                string nextStr = "";
                if (!GetPrefixCombineScript(scriptItem.NextItem, ref nextStr)) return false;
                scriptStr += nextStr;
            }
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="scriptStr">表达式计算脚本前缀字符串。</param>
        /// <returns>是否成功。</returns>
        private bool GetPrefixCombineScript_Function(CSharpScriptItem scriptItem, ref string scriptStr)
        {
            // The name is followed by '(' even when there are no arguments, so "@f()" comes back
            // as "@f()".
            scriptStr += "@" + scriptItem.ItemStr;
            scriptStr += "(";
            if (scriptItem.SubItems != null)
            {
                string subStr = "";
                foreach (CSharpScriptItem subItem in scriptItem.SubItems)
                {
                    string subStr0 = "";
                    if (!GetPrefixCombineScript(subItem, ref subStr0)) return false;
                    // Commas are placed only between arguments: "@max($a,#1)" is written back as
                    // "@max($a,#1)".
                    if (subStr == "") subStr = subStr0;
                    else subStr += "," + subStr0;
                }
                scriptStr += subStr;
            }
            scriptStr += ")";
            if (scriptItem.NextItem != null)
            {
                string nextStr = "";
                if (!GetPrefixCombineScript(scriptItem.NextItem, ref nextStr)) return false;
                scriptStr += nextStr;
            }
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="scriptStr">表达式计算脚本前缀字符串。</param>
        /// <returns>是否成功。</returns>
        private bool GetPrefixCombineScript_Arithmetic(CSharpScriptItem scriptItem, ref string scriptStr)
        {
            // The one-character operator is written as stored, followed by the rest of the chain.
            scriptStr += scriptItem.OpStr;
            if (scriptItem.NextItem != null)
            {
                string nextStr = "";
                if (!GetPrefixCombineScript(scriptItem.NextItem, ref nextStr)) return false;
                scriptStr += nextStr;
            }
            return true;
        }

        /// <summary>
        /// 显示计算机语言分析结果（前缀表达式）。脚本表示是以分号";"为结束符。
        /// </summary>
        /// <param name="scriptItem">计算机语法数据项目。</param>
        /// <param name="richTextBoxParagraph">RichTextBox文本框的Paragraph对象。</param>
        /// <returns>是否成功。</returns>
        public bool ShowPrefixExpression(CSharpScriptItem scriptItem, Paragraph richTextBoxParagraph)
        {
            // Existing inlines are removed first, so each call replaces the paragraph's content
            // instead of adding to it.
            richTextBoxParagraph.Inlines.Clear();
            return ShowPrefixCombineScript(scriptItem, richTextBoxParagraph);
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="richTextBoxParagraph">RichTextBox文本框的Paragraph对象。</param>
        /// <returns>是否成功。</returns>
        private bool ShowPrefixCombineScript(CSharpScriptItem scriptItem, Paragraph richTextBoxParagraph)
        {
            // Uses the same dispatch as the string output, but each token is added to the
            // paragraph as a separate coloured Run.
            if (scriptItem.OpStr == "()")
            {
                return ShowPrefixCombineScript_Brackets(scriptItem, richTextBoxParagraph);
            }
            else if (scriptItem.OpStr == "$")
            {
                return ShowPrefixCombineScript_Param(scriptItem, richTextBoxParagraph);
            }
            else if (scriptItem.OpStr == "#")
            {
                return ShowPrefixCombineScript_Constant(scriptItem, richTextBoxParagraph);
            }
            else if (scriptItem.OpStr == "@")
            {
                return ShowPrefixCombineScript_Function(scriptItem, richTextBoxParagraph);
            }
            else if (scriptItem.OpStr == "+" || scriptItem.OpStr == "-" || scriptItem.OpStr == "*" || scriptItem.OpStr == "/" || scriptItem.OpStr == "%" || scriptItem.OpStr == "^")
            {
                return ShowPrefixCombineScript_Arithmetic(scriptItem, richTextBoxParagraph);
            }
            return true;
        }

        /// <summary>
        /// 给RichTextBox控件添加文本。
        /// </summary>
        /// <param name="richTextBoxParagraph">RichTextBox文本框的Paragraph对象。</param>
        /// <param name="infor">要添加到RichTextBox文本框中的文本。</param>
        /// <param name="color">颜色。</param>
        /// <returns>是否成功。</returns>
        private bool AddStrToRichTextBoxParagraph(Paragraph richTextBoxParagraph, string infor, Color color)
        {
            // Each call creates its own brush and Run, and the method always returns true.
            Run run = new Run { Text = infor };
            run.Foreground = new SolidColorBrush(color);
            richTextBoxParagraph.Inlines.Add(run);
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="richTextBoxParagraph">RichTextBox文本框的Paragraph对象。</param>
        /// <returns>是否成功。</returns>
        private bool ShowPrefixCombineScript_Brackets(CSharpScriptItem scriptItem, Paragraph richTextBoxParagraph)
        {
            // Bracket characters are white, and every sub-item is rendered between them.
            AddStrToRichTextBoxParagraph(richTextBoxParagraph, "(", Colors.White);
            if (scriptItem.SubItems != null)
            {
                foreach (CSharpScriptItem subItem in scriptItem.SubItems)
                {
                    if (!ShowPrefixCombineScript(subItem, richTextBoxParagraph)) return false;
                }
            }
            AddStrToRichTextBoxParagraph(richTextBoxParagraph, ")", Colors.White);
            if (scriptItem.NextItem != null)
            {
                if (!ShowPrefixCombineScript(scriptItem.NextItem, richTextBoxParagraph)) return false;
            }
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="richTextBoxParagraph">RichTextBox文本框的Paragraph对象。</param>
        /// <returns>是否成功。</returns>
        private bool ShowPrefixCombineScript_Param(CSharpScriptItem scriptItem, Paragraph richTextBoxParagraph)
        {
            // Parameters are light cyan, written with their '$' marker as a single run.
            AddStrToRichTextBoxParagraph(richTextBoxParagraph, "$" + scriptItem.ItemStr, Colors.LightCyan);
            if (scriptItem.NextItem != null)
            {
                if (!ShowPrefixCombineScript(scriptItem.NextItem, richTextBoxParagraph)) return false;
            }
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="richTextBoxParagraph">RichTextBox文本框的Paragraph对象。</param>
        /// <returns>是否成功。</returns>
        private bool ShowPrefixCombineScript_Constant(CSharpScriptItem scriptItem, Paragraph richTextBoxParagraph)
        {
            // Constants are light gray, written with their '#' marker.
            AddStrToRichTextBoxParagraph(richTextBoxParagraph, "#" + scriptItem.ItemStr, Colors.LightGray);
            if (scriptItem.NextItem != null)
            {
                if (!ShowPrefixCombineScript(scriptItem.NextItem, richTextBoxParagraph)) return false;
            }
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="richTextBoxParagraph">RichTextBox文本框的Paragraph对象。</param>
        /// <returns>是否成功。</returns>
        private bool ShowPrefixCombineScript_Function(CSharpScriptItem scriptItem, Paragraph richTextBoxParagraph)
        {
            // The function name, its brackets and the commas between arguments are all green; the
            // arguments themselves take their own colours.
            AddStrToRichTextBoxParagraph(richTextBoxParagraph, "@" + scriptItem.ItemStr, Colors.Green);
            AddStrToRichTextBoxParagraph(richTextBoxParagraph, "(", Colors.Green);
            if (scriptItem.SubItems != null)
            {
                for (int i = 0; i < scriptItem.SubItems.Count; i++)
                {
                    // A comma goes before every argument except the first, as in the string
                    // output.
                    if (i != 0) AddStrToRichTextBoxParagraph(richTextBoxParagraph, ",", Colors.Green);
                    CSharpScriptItem subItem = scriptItem.SubItems[i];
                    if (!ShowPrefixCombineScript(subItem, richTextBoxParagraph)) return false;
                }
            }
            AddStrToRichTextBoxParagraph(richTextBoxParagraph, ")", Colors.Green);
            if (scriptItem.NextItem != null)
            {
                if (!ShowPrefixCombineScript(scriptItem.NextItem, richTextBoxParagraph)) return false;
            }
            return true;
        }

        /// <summary>
        /// 根据命令生成前缀表达式。
        /// </summary>
        /// <param name="scriptItem">表达式计算脚本链表根对象。</param>
        /// <param name="richTextBoxParagraph">RichTextBox文本框的Paragraph对象。</param>
        /// <returns>是否成功。</returns>
        private bool ShowPrefixCombineScript_Arithmetic(CSharpScriptItem scriptItem, Paragraph richTextBoxParagraph)
        {
            // Operators are red; an OpStr of null makes rendering fail.
            if (scriptItem.OpStr != null) AddStrToRichTextBoxParagraph(richTextBoxParagraph, scriptItem.OpStr, Colors.Red);
            else return false;
            if (scriptItem.NextItem != null)
            {
                if (!ShowPrefixCombineScript(scriptItem.NextItem, richTextBoxParagraph)) return false;
            }
            return true;
        }
    }
}
