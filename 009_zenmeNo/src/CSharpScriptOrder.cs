/*
 * Numbers every node of an expression tree: a walk from the root sets each node's depth, its index
 * within its parent's SubItems and its position along its NextItem chain.
 */
namespace zenmeNo
{
    // 脚本项排序类
    public class CSharpScriptOrder
    {
        public CSharpScriptOrder()
        {
        }

        public bool Order(ref CSharpScriptItem item)
        {
            if (!OrderItem(ref item, 0, 0, 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The root starts at (level 0, subIndex 0, index 0). A sub-expression head gets level + 1,
        /// its position in SubItems and index 0; each next node keeps level and subIndex while
        /// index grows by one. Example: in a → b, where b's second sub-expression starts with c, b
        /// is (0, 0, 1) and c is (1, 1, 0).
        /// </summary>
        private bool OrderItem(ref CSharpScriptItem item, int level, int subIndex, int index)
        {
            if (item == null)
            {
                return false;
            }
            item.ItemLevel = level;
            item.ItemSubIndex = subIndex;
            item.ItemIndex = index;
            // ItemPath holds only these two numbers, not the full route from the root.
            item.ItemPath.Clear();
            item.ItemPath.Add(subIndex);
            item.ItemPath.Add(index);

            // 如果子项不为空，则排序各个子项
            if (item.SubItems != null)
            {
                for (int subItemIndex = 0; subItemIndex < item.SubItems.Count; subItemIndex++)
                {
                    CSharpScriptItem subItem = item.SubItems[subItemIndex];
                    if (!OrderItem(ref subItem, item.ItemLevel + 1, subItemIndex, 0))
                    {
                        return false;
                    }
                }
            }
            // 继续排序下一项表达式
            if (item.NextItem != null)
            {
                CSharpScriptItem nextItem = item.NextItem;
                if (!OrderItem(ref nextItem, item.ItemLevel, item.ItemSubIndex, item.ItemIndex + 1))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
