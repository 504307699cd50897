/*
 * Most-recent-first list with a wrapping cursor over its first range items. Add moves an item to
 * the front, removing an earlier equal entry. Next and Previous step Index, which wraps within
 * min(range, Count).
 */
using System.Collections.Generic;

namespace Content.VITS.MoeGoe.Scritps
{
    public class ExList<T> {
        private int index = -1;
        private readonly int range;

        private readonly List<T> list;

        public int Index {
            get => index;
            set {
                // Example: with range 5 and Count 3, selRange is 3, so setting 3 gives 0 and
                // setting -1 gives 2. On an empty list selRange is 0, and list[Index] then throws.
                var selRange = range < list.Count ? range : list.Count;
                if (value < 0) {
                    index = selRange - 1;
                    return;
                }
                if (value >= selRange) {
                    index = 0;
                    return;
                }
                index = value;
            }
        }
        public ExList(int range) {
            this.range = range;
            list = new List<T>();
        }

        public ExList(IEnumerable<T> collection, int range) {
            this.range = range;
            list = new List<T>(collection);
        }

        public void Add(T item) {
            // Remove drops the first equal entry, so the list holds no duplicates of an item added
            // this way.
            list.Remove(item);
            // Add leaves index unchanged, so the cursor's position now points at a shifted item.
            list.Insert(0, item);
        }

        public T Next() {
            Index++;
            return list[Index];
        }
        public T Previous() {
            Index--;
            return list[Index];
        }

        // 实现ToString方法
        public override string ToString() {
            // Joins at most range items with "|", e.g. "a|b|c".
            var selRange = range < list.Count ? range : list.Count;
            return string.Join("|", list.GetRange(0, selRange));
        }
    }
}
