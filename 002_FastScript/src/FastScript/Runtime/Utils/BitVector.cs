using System;

namespace FastScript.Runtime.Utils
{
    /// <summary>
    /// A fixed number of bits. Copies of the struct share the bits: use <see cref="Clone"/> for an independent copy.
    /// </summary>
    public readonly struct BitVector
    {
        private readonly ulong[] _words;

        /// <summary>
        /// Number of bits
        /// </summary>
        public int Capacity { get; }

        private BitVector(int capacity, ulong fill)
        {
            if (capacity < 0)
                throw new ArgumentOutOfRangeException(nameof(capacity));
            Capacity = capacity;
            // This rounds up: 100 bits take 2 words, and 0 bits take none.
            _words = new ulong[(capacity + 63) / 64];
            if (fill != 0)
            {
                Array.Fill(_words, fill);
                // Bits past Capacity in the last word stay clear. For 100 bits, 100 % 64 = 36, so
                // the fill is shifted right by 28 and keeps its 36 low bits.
                if (capacity % 64 != 0)
                    _words[_words.Length - 1] = fill >> (64 - capacity % 64);
            }
        }

        private BitVector(int capacity, ulong[] words)
        {
            Capacity = capacity;
            _words = words;
        }

        /// <summary>
        /// Creates a vector of the specified number of bits, all clear
        /// </summary>
        /// <param name="capacity">Number of bits</param>
        public static BitVector Create(int capacity) => new BitVector(capacity, 0UL);

        /// <summary>
        /// Creates a vector of the specified number of bits, all set
        /// </summary>
        /// <param name="capacity">Number of bits</param>
        public static BitVector AllSet(int capacity) => new BitVector(capacity, ulong.MaxValue);

        /// <summary>
        /// Gets or sets the bit at the specified index
        /// </summary>
        /// <param name="index">Index from 0 to <see cref="Capacity"/> - 1</param>
        /// <exception cref="ArgumentOutOfRangeException">The index is out of range</exception>
        public bool this[int index]
        {
            get
            {
                CheckIndex(index);
                // A ulong shift uses only the low 6 bits of the count, so 1UL << index picks the
                // bit within the word: index 70 is word 1, bit 6.
                return (_words[index >> 6] & (1UL << index)) != 0;
            }
            set
            {
                CheckIndex(index);
                if (value)
                    _words[index >> 6] |= 1UL << index;
                else
                    _words[index >> 6] &= ~(1UL << index);
            }
        }

        /// <summary>
        /// Creates an independent copy of the bits
        /// </summary>
        /// <returns>The copy</returns>
        public BitVector Clone() => new BitVector(Capacity, (ulong[])_words?.Clone());

        /// <summary>
        /// Clears every bit that is clear in the other vector (bits beyond the other's capacity get cleared)
        /// </summary>
        /// <param name="other">Other vector</param>
        public void IntersectWith(in BitVector other)
        {
            // A default(BitVector) has no words and a Capacity of 0.
            if (_words == null)
                return;
            for (int i = 0; i < _words.Length; i++)
                _words[i] &= other._words != null && i < other._words.Length ? other._words[i] : 0UL;
        }

        private void CheckIndex(int index)
        {
            // The uint cast turns a negative index into a large one, so one comparison rejects
            // both ends.
            if ((uint)index >= (uint)Capacity)
                throw new ArgumentOutOfRangeException(nameof(index));
        }
    }
}
