/*
 * Opens a plain part in the host and types menus, then checks that connecting and disconnecting
 * the add-in are both reported and that the menu listing names its parameters-page callback.
 */
using Xunit;

namespace ZalviTia.Tests
{
    public class LoadTests
    {
        [Fact]
        public void ConnectToSWAddsTheMenusAndDisconnectRemovesThem()
        {
            using (SwHost sw = new SwHost())
            {
                string part = sw.File("p.sldprt", "solidworks-standin part", "units mm", "feature Sketch1 ProfileFeature",
                    "dimension D1@Sketch1 50 length", "body Body1 solid faces=6 edges=12 vertices=8");
                string output = sw.Run("open " + part, "menus");
                Assert.Contains("connected\n", output);
                Assert.Contains("disconnected", output);
                string menus = SwHost.Answer(output, "menus");
                Assert.Contains("ShowParametersPMPageCallback", menus);
            }
        }
    }
}
