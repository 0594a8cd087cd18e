/*
 * Checks that RequestHandler cuts "[length=N]" frames from split text, keeping unfinished data
 * between calls.
 */
using TaldeVia.Helper;
using Xunit;

namespace TaldeVia.Tests
{
    public class RequestHandlerTests
    {
        [Fact]
        public void SplitsFramesWithinAndAcrossReads()
        {
            var handler = new RequestHandler();
            Assert.Equal(new[] { "abc" }, handler.GetActualString("[length=3]abc"));
            Assert.Equal(new[] { "abc", "hi" }, handler.GetActualString("[length=3]abc[length=2]hi"));
            Assert.Empty(handler.GetActualString("[length=5]ab"));
            // "ab" was kept from the last call, so "cde" completes "abcde".
            Assert.Equal(new[] { "abcde" }, handler.GetActualString("cde"));
        }

        [Fact]
        public void KeepsTextWithNoHeaderYet()
        {
            var handler = new RequestHandler();
            Assert.Empty(handler.GetActualString("[len"));
            // The kept "[len" joins this text into "[length=2]ok".
            Assert.Equal(new[] { "ok" }, handler.GetActualString("gth=2]ok"));
        }
    }
}
