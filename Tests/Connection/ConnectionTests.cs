/*
 * Windows-only smoke test: it passes unless the WMI query throws, and asserts nothing.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Connection
{
    [TestClass]
    public class ConnectionTests
    {
        [TestMethod]
        [TestCategory("Windows")]
        public void FindWebcamTest()
        {
            var x = new WebcamDiscovery();
            x.DetectWebcam();
        }
    }
}
