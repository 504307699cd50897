/*
 * Dictionary whose indexer getter first inserts generator() for a missing key, so reads never
 * throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

namespace Content.VITS.MoeGoe.Scritps
{
    public class ExDictionary <TKey, TValue> : Dictionary<TKey, TValue>
    {
        private readonly Func<TValue> generator;
        public ExDictionary (Func<TValue> generator)
        {
            this.generator = generator;
        }

        /// <summary>
        /// The indexer uses `new`, so it applies only through an ExDictionary-typed reference. It
        /// has no setter, so assignment through that type does not compile.
        /// </summary>
        public new TValue this [TKey key]
        {
            get
            {
                if (!ContainsKey(key))
                {
                    Add(key, generator());
                }
                return base[key];
            }
        }
    }
}
