/*
 * Pins the stable hash functions to fixed values, so any change in their output fails here.
 */
using System;
using Lorlaren;
using Xunit;

namespace GaldaRia.Tests
{
    public class HashingTests
    {
        [Fact]
        public void StringHashIsStableAndStopsAtTheFirstZero()
        {
            Assert.Equal(841900978, "X4YF012345".GetStableHashCode());
            Assert.Equal(1093630535, "ab".GetStableHashCode());
            // Characters after an embedded zero are ignored, so both strings hash the same.
            Assert.Equal("ab".GetStableHashCode(), "ab\0cd".GetStableHashCode());
        }

        [Fact]
        public void CombinedHashLowersStringsAndShiftsForNull()
        {
            Assert.Equal(1117013921, Hashing.CreateStableHashCode(new object[] { 1, "ABC", null, true }));
            // A null array gives 0, an empty one gives 17, and an element of a type the function
            // cannot cast throws InvalidCastException.
            Assert.Equal(0, Hashing.CreateStableHashCode(null));
            Assert.Equal(17, Hashing.CreateStableHashCode(new object[0]));
            Assert.Throws<InvalidCastException>(() => Hashing.CreateStableHashCode(new object[] { new object() }));
        }
    }
}
