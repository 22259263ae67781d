/*
 * Memoizes string conversions. A caller-supplied function maps each key to a hash, and a second
 * function builds the string for that hash once; the string is then reused from a dictionary on
 * later lookups. The generic base builds strings lazily through its indexer. The sealed subclasses
 * for int, uint, ulong, double and double-to-int keys also fill the table up front by walking a
 * min-to-max range with a fixed step. Keys that share a hash share one cached string, so the hash
 * function decides how coarse the cache is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Utilities
{
    public class CacheStrings<KEY, HASH>
    {
        /// <summary>
        /// Keyed by hash rather than by key; the subclasses write to it directly during prefill.
        /// </summary>
        protected Dictionary<HASH, string> _table;
        protected Func<HASH, string> _hashToString;
        protected Func<KEY, HASH> _hashFunction;

        /// <summary>
        /// Starts the dictionary with room for 100 entries.
        /// </summary>
        public CacheStrings(Func<KEY, HASH> hashFunction, Func<HASH, string> hashToString)
            : this(hashFunction, hashToString, 100)
        { }

        public CacheStrings(Func<KEY, HASH> hashFunction, Func<HASH, string> hashToString, int initialDictCapacity)
        {
            _table = new Dictionary<HASH, string>(initialDictCapacity);
            _hashFunction = hashFunction;
            _hashToString = hashToString;
        }

        //  accessor to acquire the cached string for a key
        public string this[KEY key]
        {
            get
            {
                string str;
                // The hash function runs on every lookup; only the string conversion is skipped on
                // a hit.
                HASH hash = _hashFunction(key);
                // On a miss the string is built once and stored, so every later key with the same
                // hash returns the identical string instance.
                if (!_table.TryGetValue(hash, out str))
                {
                    str = _hashToString(hash);
                    _table.Add(hash, str);
                }
                return str;
            }
        }
    }

    public sealed class CacheIntString : CacheStrings<int, int>
    {
        /// <summary>
        /// Capacity is the number of steps in the range. For example, initMin 0, initMax 100 and
        /// initStep 10 give capacity 10, while the loop below visits 0, 10, ..., 100 and stores 11
        /// entries. A step of 0 gives capacity 0 and skips prefill, so every string is built
        /// lazily.
        /// </summary>
        public CacheIntString(Func<int, int> hashFunction, Func<int, string> hashToString, int initMin, int initMax, int initStep)
            : base(hashFunction, hashToString, initStep != 0 ? (initMax - initMin) / initStep : 0)
        {
            if (initStep != 0)
            {
                // Both ends are inclusive; initMax itself is visited only when it lies on the step
                // grid.
                for (int k = initMin; k <= initMax; k += initStep)
                {
                    int hash = hashFunction(k);
                    string str = hashToString(hash);
                    // When two keys in the range share a hash, the first key's string is kept and
                    // each later one only logs a warning.
                    if (!_table.ContainsKey(hash))
                    {
                        _table.Add(hash, str);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Redundant key: {0}, where hash: {1}", k, hash));
                    }
                }
            }
        }
    }

    public sealed class CacheUIntString : CacheStrings<uint, uint>
    {
        /// <summary>
        /// Convert.ToInt32 throws OverflowException when the step count exceeds int.MaxValue, so a
        /// very wide range with a small step fails at construction.
        /// </summary>
        public CacheUIntString(Func<uint, uint> hashFunction, Func<uint, string> hashToString, uint initMin, uint initMax, uint initStep)
            : base(hashFunction, hashToString, Convert.ToInt32(initStep != 0 ? (initMax - initMin) / initStep : 0))
        {
            if (initStep != 0)
            {
                for (uint k = initMin; k <= initMax; k += initStep)
                {
                    uint hash = hashFunction(k);
                    string str = hashToString(hash);
                    if (!_table.ContainsKey(hash))
                    {
                        _table.Add(hash, str);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Redundant key: {0}, where hash: {1}", k, hash));
                    }
                }
            }
        }
    }

    public sealed class CacheULongString : CacheStrings<ulong, ulong>
    {
        /// <summary>
        /// The same capacity rule applies with ulong arithmetic, and it throws if the step count
        /// does not fit in an int.
        /// </summary>
        public CacheULongString(Func<ulong, ulong> hashFunction, Func<ulong, string> hashToString, ulong initMin, ulong initMax, ulong initStep)
            : base(hashFunction, hashToString, Convert.ToInt32(initStep != 0 ? (initMax - initMin) / initStep : 0))
        {
            if (initStep != 0)
            {
                for (ulong k = initMin; k <= initMax; k += initStep)
                {
                    ulong hash = hashFunction(k);
                    string str = hashToString(hash);
                    if (!_table.ContainsKey(hash))
                    {
                        _table.Add(hash, str);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Redundant key: {0}, where hash: {1}", k, hash));
                    }
                }
            }
        }
    }

    public sealed class CacheDoubleString : CacheStrings<double, double>
    {
        /// <summary>
        /// The step count is a double here, and Convert.ToInt32 rounds it to the nearest integer;
        /// for example (1.0 - 0.0) / 0.3 is about 3.33 and gives capacity 3.
        /// </summary>
        public CacheDoubleString(Func<double, double> hashFunction, Func<double, string> hashToString, double initMin, double initMax, double initStep)
            : base(hashFunction, hashToString, Convert.ToInt32(initStep != 0 ? (initMax - initMin) / initStep : 0))
        {
            if (initStep != 0)
            {
                for (double k = initMin; k <= initMax; k += initStep)
                {
                    double hash = hashFunction(k);
                    string str = hashToString(hash);
                    if (!_table.ContainsKey(hash))
                    {
                        _table.Add(hash, str);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Redundant key: {0}, where hash: {1}", k, hash));
                    }
                }
            }
        }
    }

    public sealed class CacheDoubleIntString : CacheStrings<double, int>
    {
        /// <summary>
        /// The hash function maps doubles onto int buckets, so several sampled keys can collapse
        /// into one entry; each collision after the first logs a warning.
        /// </summary>
        public CacheDoubleIntString(Func<double, int> hashFunction, Func<int, string> hashToString, double initMin, double initMax, double initStep)
            : base(hashFunction, hashToString, Convert.ToInt32(initStep != 0 ? (initMax - initMin) / initStep : 0))
        {
            if (initStep != 0)
            {
                for (double k = initMin; k <= initMax; k += initStep)
                {
                    int hash = hashFunction(k);
                    string str = hashToString(hash);
                    if (!_table.ContainsKey(hash))
                    {
                        _table.Add(hash, str);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Redundant key: {0}, where hash: {1}", k, hash));
                    }
                }
            }
        }
    }
}
