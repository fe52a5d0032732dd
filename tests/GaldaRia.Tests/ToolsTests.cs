/*
 * Checks the uptime text: the largest nonzero parts, at most three, singular for one, the last
 * joined by "and", and null when there is no value.
 */
using System;
using Xunit;

namespace GaldaRia.Tests
{
    public class ToolsTests
    {
        [Theory]
        [InlineData(0, 0, 0, 1, "1 second")]
        [InlineData(0, 0, 1, 30, "1 minute and 30 seconds")]
        [InlineData(2, 3, 0, 4, "2 days, 3 hours and 4 seconds")]
        [InlineData(1, 2, 3, 4, "1 day, 2 hours and 3 minutes")]
        public void UptimeTextNamesTheLargestThreeParts(int days, int hours, int minutes, int seconds, string expected)
        {
            // With four nonzero parts, the smallest is dropped, so 1 day, 2 hours, 3 minutes and 4
            // seconds loses its seconds.
            Assert.Equal(expected, Tools.FormatTimeSpan(new TimeSpan(days, hours, minutes, seconds)));
        }

        [Fact]
        public void UptimeTextIsNullBeforeTheConfigurationLoads()
        {
            Assert.Null(Tools.FormatTimeSpan(null));
        }
    }
}
