/*
 * Hands out one Random per thread and shuffles arrays in place with Fisher–Yates.
 */
using System;
using System.Threading;

namespace Dratavo.Common.Extensions
{
    public static class RandomEx
    {
        private static int _seed = Environment.TickCount; //Get a semi-random value to start with
        /// <summary>
        /// Each thread's seed comes from an atomic increment, so Randoms created at the same moment
        /// still differ.
        /// </summary>
        private static readonly ThreadLocal<Random> _random = new ThreadLocal<Random>( () => new Random( Interlocked.Increment( ref _seed ) ) );

        public static Random GetThreadRandom() => _random.Value;

        public static void Shuffle<T>( this Random random, T[] array ) {
            //?https://stackoverflow.com/questions/273313/randomize-a-listt
            for ( int n = array.Length - 1; n > 0; n-- ) {
                // k ranges from 0 to n inclusive, so an element may stay in place.
                int k = random.Next( n + 1 );
                T value = array[n];
                array[n] = array[k];
                array[k] = value;
            }
        }
    }
}
