/*
 * Checks how ParameterCollection pairs names with values, either from one comma-separated string
 * or from two arrays. Pairs keep the given order, and NameValueMismatchException is thrown when
 * the counts differ.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MicroDal.Tests
{
    public class ParameterCollectionTests
    {
        [Fact]
        public void NamesStringAndArraysHoldValuesInOrder()
        {
            // "id, name" yields the names id and name with the space trimmed, paired with 7 and
            // "Ada" by position.
            var parameters = new ParameterCollection("id, name", 7, "Ada");
            object value;

            Assert.Equal(2, parameters.Count);
            Assert.True(parameters.TryGet("name", out value));
            Assert.Equal("Ada", value);
            // A name that was never given reports false instead of throwing.
            Assert.False(parameters.TryGet("age", out value));
            Assert.Equal(new[] { new KeyValuePair<string, object>("id", 7), new KeyValuePair<string, object>("name", "Ada") }, parameters.ToList());

            var fromArrays = new ParameterCollection(new[] { "a", "b" }, new object[] { 1, 2 });
            Assert.True(fromArrays.TryGet("b", out value));
            Assert.Equal(2, value);

            Assert.Equal(0, ParameterCollection.Empty.Count);
            Assert.Empty(ParameterCollection.Empty);
        }

        [Fact]
        public void CountMismatchThrows()
        {
            // Two names for one value and one name for two values both throw.
            Assert.Throws<NameValueMismatchException>(() => new ParameterCollection("a, b", 1));
            Assert.Throws<NameValueMismatchException>(() => new ParameterCollection(new[] { "a" }, new object[] { 1, 2 }));
        }
    }
}
