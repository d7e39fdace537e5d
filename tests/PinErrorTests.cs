/*
 * Checks that UserVisibleStrings.GetPinError turns each numeric Pin error code and its parameter
 * into the exact text shown to the user, always ending in "\r\n". A theory covers the codes that
 * take one parameter, or none, plus an unknown code, while a separate fact covers code 5, whose
 * parameter packs an id and a command line together.
 */
using Xunit;
using ZalveTor;

namespace PinUI.Tests
{
    /// <summary>
    /// The text the user sees for an error that the Pin engine sends to the message service.
    /// </summary>
    public class PinErrorTests
    {
        /// <summary>
        /// The parameter arrives as null, a string or an int; code 42 should fall back to generic
        /// text naming the id and leaving out "ignored".
        /// </summary>
        [Theory]
        [InlineData(0u, null, "Invalid internal option string. Check that your Pin Internal Logging property is correct.\r\n")]
        [InlineData(1u, "app.exe", "Application executable app.exe cannot be opened, or does not have a valid PE file format.\r\n")]
        [InlineData(2u, "app.exe", "Application executable app.exe cannot be run on this host.\r\n")]
        [InlineData(3u, 5000, "Attach to Pin process failed.\nCheck that the TCP port 5000 is correct.\r\n")]
        [InlineData(4u, null, "Pin version is too old, please upgrade.\r\n")]
        [InlineData(6u, 30, "Not able to connect with the debugger after 30 seconds. Try increasing the 'Pin Timeout' property. This could also indicate that the Pin tool crashed in its main() function.\r\n")]
        [InlineData(7u, null, "Pin abruptly disconnected from debugger while it was running.  This could indicate that the Pin tool exited unexpectedly.\r\n")]
        [InlineData(42u, "ignored", "Unknown Pin Error id=42\r\n")]
        public void EachCodeGivesItsMessageWithItsParameters(uint code, object parameter2, string message)
        {
            // The comparison is exact, so the double space in code 7 and the bare \n in code 3
            // must match.
            Assert.Equal(message, UserVisibleStrings.GetPinError(code, "Pin", parameter2));
        }

        [Fact]
        public void LaunchErrorNamesTheIdAndCommandLineOnlyWhenBothAreSent()
        {
            // The NUL character splits "2\0pin.exe -t tool.dll" into id 2 and a command line,
            // which the message quotes.
            Assert.Equal(
                "Error returned (id=2) from CreateProcess() when launching Pin, command line is \"pin.exe -t tool.dll\". Check that your Pin Kit Directory is correct.\r\n",
                UserVisibleStrings.GetPinError(5, "Pin", "2\0pin.exe -t tool.dll"));

            // Without a NUL separator, or with a null parameter, the expected text drops both the
            // id and the command line.
            var undefined = "Error returned from CreateProcess() when launching Pin. Check that your Pin Kit Directory is correct.\r\n";
            Assert.Equal(undefined, UserVisibleStrings.GetPinError(5, "Pin", "pin.exe -t tool.dll"));
            Assert.Equal(undefined, UserVisibleStrings.GetPinError(5, "Pin", null));
        }
    }
}
