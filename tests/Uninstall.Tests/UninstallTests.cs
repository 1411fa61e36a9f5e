using Xunit;

namespace Uninstall.Tests
{
    public class UninstallTests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
