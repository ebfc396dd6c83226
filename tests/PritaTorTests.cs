/*
 * Writes a temporary XML config with License, CardScheme and TransactionRecords elements, then
 * checks that ProduceClearedTransactionRcds returns the text "Invalid License" for it.
 */
using System.IO;
using Xunit;

namespace PritaTor.Tests
{
    public class PritaTorTests
    {
        [Fact]
        public void LicenceThatDoesNotCoverTheCardSchemeIsRefused()
        {
            string strConfigXmlFile = Path.GetTempFileName();
            File.WriteAllText(strConfigXmlFile,
                "<Config><License>AAAAAAAAAAAAAAAAAAAAAA==</License><CardScheme>MASTERCARD</CardScheme>" +
                "<TransactionRecords>AAAAAAAAAAAAAAAAAAAAAA==</TransactionRecords></Config>");

            Assert.Equal("Invalid License", new PritaTor().ProduceClearedTransactionRcds(strConfigXmlFile));

            // A failing Assert throws, so the file is deleted only when the check passes.
            File.Delete(strConfigXmlFile);
        }
    }
}
