using System.Collections;
using System.Collections.Generic;

namespace NSDataContainer
{
    /// <summary>
    /// Items kept in lists, one list for each index path.
    /// </summary>
    public interface IDataContainer
    {
        int CindexCount { get; }

        IList this[int position] { get; }

        string GetCindex(int position);
    }

    public class DataContainer<T> : IDataContainer
    {
        private readonly List<string> cindexes = new List<string>();
        private readonly List<List<T>> items = new List<List<T>>();

        public int CindexCount => cindexes.Count;

        public IList this[int position] => items[position];

        /// <summary>
        /// The index path at a position, written as {0;1}.
        /// </summary>
        public string GetCindex(int position)
        {
            return cindexes[position];
        }

        /// <summary>
        /// Puts an item under an index path; a new path takes the next position.
        /// </summary>
        public void Add(T item, params int[] cindex)
        {
            string path = "{" + string.Join(";", cindex) + "}";
            int position = cindexes.IndexOf(path);
            if (position < 0)
            {
                cindexes.Add(path);
                items.Add(new List<T>());
                position = cindexes.Count - 1;
            }
            items[position].Add(item);
        }
    }
}
