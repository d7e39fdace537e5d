using Xunit;
using ZalveTor;

namespace PinUI.Tests
{
    public class HistoryBufferTests
    {
        [Fact]
        public void UpAndDownWalkTheCommandsAsTheConsoleUsesThem()
        {
            var history = new HistoryBuffer();
            Assert.Equal(string.Empty, history.GetNextCommand());

            history.AppendCommand("reg");
            history.AppendCommand("set-reg eax 1");

            Assert.Equal("set-reg eax 1", history.GetPrevCommand());
            Assert.Equal("reg", history.GetPrevCommand());
            // The empty entry sits at the top and Up stays on it.
            Assert.Equal(string.Empty, history.GetPrevCommand());
            Assert.Equal(string.Empty, history.GetPrevCommand());

            Assert.Equal("reg", history.GetNextCommand());
            Assert.Equal("set-reg eax 1", history.GetNextCommand());
            // Down at the newest entry keeps returning it.
            Assert.Equal("set-reg eax 1", history.GetNextCommand());

            // After a session ends the position is past the newest command again.
            history.ResetHistoryIndex();
            Assert.Equal(string.Empty, history.GetNextCommand());
            Assert.Equal("set-reg eax 1", history.GetPrevCommand());
        }
    }
}
