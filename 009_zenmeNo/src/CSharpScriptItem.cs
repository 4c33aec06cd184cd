/*
 * Holds one node of an expression: its kind in OpStr, its text in ItemStr, nested sub-expressions
 * in SubItems and the following node in NextItem, so a whole expression is a linked chain of these
 * nodes. The translator builds such chains in postfix order, the calculator caches computed
 * numbers in the value fields, and CSharpScriptOrder fills the position fields. Clone deep-copies
 * a chain so that callers can work on a copy.
 */
using System.Collections.Generic;

namespace zenmeNo
{
    // 脚本单元项
    public class CSharpScriptItem{
        // 表达式单元所在的层级（是子项，还是下一项表达式）
        public int ItemLevel;
        // 表达式单元所在的子元素索引
        public int ItemSubIndex;
        // 表达式单元所在的索引
        public int ItemIndex;
        // 表达式单元路径
        public List<int> ItemPath;

        // 表达式操作符
        public string OpStr;
        // 表达式字符串
        public string ItemStr;

        // 表达式子项
        public List<CSharpScriptItem> SubItems;
        // 表达式子项计算结果
        public List<bool>? IsCalSubItemsValue;
        /// <summary>
        /// Parallel to SubItems by index: entry i holds the result of sub-expression i, and the
        /// flag list above marks that entry as computed.
        /// </summary>
        public List<double>? SubItemsValue;

        // 表达式下一项，如 a、b、c、 d、e 项，第一项是 a ，第二项是 b，以此类推
        public CSharpScriptItem? NextItem;

        // 表达式单元计算结果
        public bool IsCalItemValue;
        public double ItemValue;

        /// <summary>
        /// Every list starts empty rather than null, and OpStr stays null until it is set; the
        /// translator treats a null OpStr as an unfilled output slot.
        /// </summary>
        public CSharpScriptItem()
        {
            ItemPath = new List<int>();
            SubItems = new List<CSharpScriptItem>();
            IsCalSubItemsValue = new List<bool>();
            SubItemsValue = new List<double>(); 
        }

        /// <summary>
        /// Recursively copies kind, text, cached value, sub-expressions, their stored results and
        /// the rest of the chain. The position fields ItemLevel, ItemSubIndex, ItemIndex and
        /// ItemPath are not copied and keep their defaults. Null entries in SubItems are dropped.
        /// </summary>
        public static CSharpScriptItem Clone(CSharpScriptItem itemSrc)
        {
            CSharpScriptItem item = new CSharpScriptItem();
            item.OpStr = itemSrc.OpStr;
            item.ItemStr = itemSrc.ItemStr;
            item.IsCalItemValue = itemSrc.IsCalItemValue;
            item.ItemValue = itemSrc.ItemValue;
            if (itemSrc.SubItems == null)
            {
                return item;
            }
            if(item.SubItems == null)
            {
                return item;
            }
            // 克隆子项
            item.SubItems.Clear();
            foreach(CSharpScriptItem? subItem in itemSrc.SubItems)
            {
                // 克隆子项
                if(subItem != null)
                {
                    item.SubItems.Add(CSharpScriptItem.Clone(subItem));
                }
            }
            // 克隆子项计算情况
            if(itemSrc.IsCalSubItemsValue != null)
            {
                foreach (bool isCalSubItemValue in itemSrc.IsCalSubItemsValue)
                {
                    if(item.IsCalSubItemsValue != null)
                    {
                        item.IsCalSubItemsValue.Add(isCalSubItemValue);
                    }
                }
            }
            // 克隆子项计算结果
            if (itemSrc.SubItemsValue != null)
            {
                foreach(double subItemValue in itemSrc.SubItemsValue)
                {
                    if(item.SubItemsValue != null)
                    {
                        item.SubItemsValue.Add(subItemValue);
                    }
                }
            }
            // 克隆下一项
            if(itemSrc.NextItem != null)
            {
                item.NextItem = CSharpScriptItem.Clone(itemSrc.NextItem);
            }
            return item;
        }
    }
}
