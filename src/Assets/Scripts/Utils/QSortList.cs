/*
 * Keeps a list of items that is sorted on demand by the comparison given at construction and then
 * drained from the end. Add appends without ordering, Sort reorders the whole list in place with a
 * quicksort that keeps pending ranges on an explicit stack instead of recursing, and Pop removes
 * the last item. After Sort, items therefore come out in descending comparison order. Ranges
 * shorter than four are finished by direct compare-and-swap steps.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public sealed class QSortList<T>
    {
        [NotNull]
        private readonly List<T> _elements;

        [NotNull]
        private readonly Comparison<T> _comparison;

        /// <summary>
        /// Pending ranges, pushed and popped by Partition, with _stkptr as the next free slot; its
        /// 33 slots are fixed at construction.
        /// </summary>
        [NotNull]
        private LoHiValue[] _stk;

        private int _stkptr;

        public QSortList(Comparison<T> comparison)
        {
            _elements = new List<T>();
            _comparison = comparison;
            _stk = new LoHiValue[33];
            _stkptr = 0;
        }

        public void Add(T element)
        {
            _elements.Add(element);
        }

        /// <summary>
        /// Returns and removes the last element, or default(T) when the list is empty, so an empty
        /// list and a stored default value look alike to the caller.
        /// </summary>
        public T Pop()
        {
            var element = default(T);
            if (_elements.Count > 0)
            {
                var index = _elements.Count - 1;
                element = _elements[index];
                _elements.RemoveAt(index);
            }
            return element;
        }

        public void Sort()
        {
            // Zero or one element is already sorted. The stack pointer is reset because the
            // previous run leaves it at -1.
            if (_elements.Count > 1) 
            {
                _stkptr = 0;
                Partition(0, _elements.Count - 1);
            }
        }

        public int Count
        {
            get { return _elements.Count; }
        }

        private void Partition(int lo, int hi)
        {
            // lo and hi are inclusive bounds. Every goto returns here with a new range instead of
            // recursing.
            start:
            var len = hi - lo + 1;

            if (len < 4)
            {
                switch (len)
                {
                    // Three elements are sorted with at most three compare-swaps. For example,
                    // 3,1,2 swaps to 1,3,2, then to 1,2,3, and the last check leaves it.
                    case 3:
                        if (Compare(lo, lo + 1) > 0)
                        {
                            Swap(lo, lo + 1);
                            
                            if (Compare(lo + 1, lo + 2) > 0)
                            {
                                Swap(lo + 1, lo + 2);
                                
                                if (Compare(lo, lo + 1) > 0)
                                {
                                    Swap(lo, lo + 1);
                                }
                            }
                        }
                        else 
                        {
                            if (Compare(lo + 1, lo + 2) > 0)
                            {
                                Swap(lo + 1, lo + 2);
                                
                                if (Compare(lo, lo + 1) > 0)
                                {
                                    Swap(lo, lo + 1);
                                }
                            }
                        }
                        break;
                    case 2:
                        if (Compare(lo, lo + 1) > 0)
                        {
                            Swap(lo, lo + 1);
                        }
                        break;
                }
            }
            else 
            {
                // The middle element becomes the pivot and is parked at lo; for lo 0 and hi 9, len
                // is 10 and mid is 5.
                var mid = lo + len / 2;
                Swap(mid, lo);
                var i = lo;
                var j = hi + 1;

                while (true)
                {
                    // i skips items not greater than the pivot and j skips items not less than it.
                    // The i <= hi and j > lo bounds stop the scans at the range ends.
                    do
                    {
                        i++;
                    } 
                    while (i <= hi && Compare(i, lo) <= 0); 
                    
                    do
                    {
                        j--;
                    } 
                    while (j > lo && Compare(j, lo) >= 0);
                    
                    // Once the scans cross, any slots between j and i were passed by both and so
                    // equal the pivot. They stay out of both subranges.
                    if (j < i) 
                    {
                        break;
                    }
                    
                    Swap(i, j);
                }
                
                // The pivot moves to j, its final place, leaving lo..j-1 and i..hi to sort.
                Swap(lo, j);

                // The larger side is pushed and the smaller one is sorted next, which keeps fewer
                // ranges pending at once. A side of one element or less is neither pushed nor
                // revisited.
                if (j - 1 - lo >= hi - i)
                {
                    if (lo + 1 < j)
                    {
                        _stk[_stkptr].lo = lo;
                        _stk[_stkptr].hi = j - 1;
                        _stkptr++;
                    }
                    
                    if (i < hi)
                    {
                        lo = i;
                        // Jumps back to the start, so each step replaces the
                        // previous one rather than nesting work.
                        goto start;
                    }
                }
                else
                {
                    if (i < hi)
                    {
                        _stk[_stkptr].lo = i;
                        _stk[_stkptr].hi = hi;
                        _stkptr++;
                    }
                    
                    if (lo + 1 < j)
                    {
                        hi = j - 1;
                        goto start;
                    }
                }
            }
            
            // Pops the next pending range. When the stack is empty the pointer drops to -1 and
            // sorting ends.
            if ((_stkptr = _stkptr - 1) >= 0)
            {
                lo = _stk[_stkptr].lo;
                hi = _stk[_stkptr].hi;
                goto start;
            }
        }

        private void Swap(int a, int b)
        {
            var temp = _elements[a];
            _elements[a] = _elements[b];
            _elements[b] = temp;
        }

        private int Compare(int a, int b)
        {
            return _comparison.Invoke(_elements[a], _elements[b]);
        }

        private struct LoHiValue
        {
            public int lo;
            public int hi;
        }
    }
}
