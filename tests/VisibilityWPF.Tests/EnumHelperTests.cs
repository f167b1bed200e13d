using VisibilityWPF.Common;
using Xunit;

namespace VisibilityWPF.Tests
{
    /// <summary>
    /// The band text that the export writes for each camera.
    /// </summary>
    public class EnumHelperTests
    {
        [Theory]
        [InlineData(WarningEnum.Second, "二级")]
        [InlineData((WarningEnum)7, "7")]
        public void WarningLevelsReadAsTheirDescription(WarningEnum level, string text)
        {
            Assert.Equal(text, level.GetEnumDesc());
        }
    }
}
