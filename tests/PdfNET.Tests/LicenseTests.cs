/*
 * Checks the demo licensing. A stamp text set through UnlockDemo must land on every page, and keys
 * that fail the check must leave the stamp switched on. Each test resets the static License state
 * in a finally block, so later tests see the same stamp.
 */
using System.IO;
using Xunit;

namespace PdfNET.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void StampIfNeededStampsEveryPageWithTheDemoText()
        {
            string pdf = Pdfs.Write(Path.Combine(Pdfs.TempDir(), "split.pdf"), new[] { "One", "Two" });
            try
            {
                License.UnlockDemo("Test copy");
                // The empty, blank and null calls must leave "Test copy" in place, as the
                // assertions below require.
                License.UnlockDemo("");
                License.UnlockDemo(" ");
                License.UnlockDemo(null);
                PdfDocument.StampIfNeeded(pdf, Features.PdfExport);
            }
            finally
            {
                License.UnlockDemo("PdfNET DEMO");
            }

            string[] texts = Pdfs.PageTexts(pdf);
            Assert.Equal(2, texts.Length);
            Assert.Contains("One", texts[0]);
            Assert.Contains("Two", texts[1]);
            Assert.All(texts, t => Assert.Contains("Test copy", t));
        }

        [Theory]
        [InlineData("XXXX-XXXX-XXXX-XXXX-XXXX")]
        [InlineData("0000-0001-0000-FFFF-FFFF")]
        [InlineData("ABCD-0001")]
        public void KeysThatDoNotCheckOutAreRefused(string key)
        {
            try
            {
                License.Unlock(1, key);
                // A refused key keeps the merge feature stamped and still yields a demo object.
                Assert.True(PdfDemo.ShouldAddStamp(Features.MergeFiles));
                Assert.NotNull(PdfDemo.CreateDemo(Features.MergeFiles, null, System.Drawing.SizeF.Empty));
            }
            finally
            {
                License.Unlock(0, "XXXX-XXXX-XXXX-XXXX-XXXX");
            }
        }
    }
}
