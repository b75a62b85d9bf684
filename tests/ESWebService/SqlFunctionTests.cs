using ESWebService.Utils;
using Xunit;

namespace Backend.Tests.ESWebService
{
    /// <summary>
    /// The scalar functions that SQL over the web service's rows can call.
    /// </summary>
    public class SqlFunctionTests
    {
        [Fact]
        public void TimestampDiffInSecondsCountsTheWholeDifference()
        {
            Assert.Equal(90, SQLScalarFunctions.TIMESTAMPDIFF("SQL_TSI_SECOND", "00:00:00", "00:01:30"));
        }
    }
}
