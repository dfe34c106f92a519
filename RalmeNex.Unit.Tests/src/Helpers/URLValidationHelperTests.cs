/*
 * Tests URLValidationHelper.ValidateUrl, which returns whether the input is usable and puts the
 * normalized URL in its out parameter. The cases are whitespace only, surrounding spaces, a
 * missing scheme, text with an inner space, and a local file path for the current platform.
 */
using RalmeNex.Helpers;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Helpers
{
    [TestFixture]
    public class URLValidationHelperTests
    {
        [Test]
        public void ValidateUrlTest()
        {
            string outUrl;
            Assert.IsFalse(URLValidationHelper.ValidateUrl("  ", out outUrl));

            Assert.IsTrue(URLValidationHelper.ValidateUrl("  http://www.ralmenex.com   ", out outUrl));
            // The surrounding spaces are trimmed and a trailing slash is added after the bare
            // host.
            Assert.AreEqual(outUrl, "http://www.ralmenex.com/");

            // A missing scheme becomes http on Windows and https elsewhere.
            Assert.IsTrue(URLValidationHelper.ValidateUrl("www.ralmenex.com", out outUrl));
            Assert.AreEqual(outUrl, (Shared.Helper.PlatformHelper.RunningPlatform() == Shared.Enums.Platform.Windows ? "http" : "https") + "://www.ralmenex.com/");

            // Text with an inner space is rejected.
            Assert.IsFalse(URLValidationHelper.ValidateUrl("not valid", out outUrl));
        }

        [Test]
        public void ValidateLocalFileUrl()
        {
            string outUrl;
            if (Shared.Helper.PlatformHelper.RunningPlatform() == Shared.Enums.Platform.Windows)
            {
                // Only the return value is checked here, not the normalized output.
                Assert.IsTrue(URLValidationHelper.ValidateUrl("c:\\temp\\hi.html", out outUrl));
            }
            else
            {
                Assert.IsTrue(URLValidationHelper.ValidateUrl("/home/jdoe/test.html", out outUrl));
            }
        }
    }
}
