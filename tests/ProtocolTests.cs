using Xunit;

namespace Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void Runs() { Assert.Equal(2, 1 + 1); }
    }
}
