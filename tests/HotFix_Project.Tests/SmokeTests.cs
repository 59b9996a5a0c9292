using Xunit;

namespace HotFix_Project.Tests
{
    public class SmokeTests : WorldTest
    {
        [Fact]
        public void J51_NullTest_LogsItsText()
        {
            var nullTest = Create("HotFix_Project.Src.Subject3.Test.NullTest");
            Call(nullTest, "TTT", "hi");
        }
    }
}
