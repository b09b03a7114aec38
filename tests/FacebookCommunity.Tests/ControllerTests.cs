using System;
using System.Linq;
using Obvivia.Interfaces.MediaExchange;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obvivia.FacebookCommunity.Tests
{
    public class ControllerTests
    {
        [Fact]
        public void HostCreatesControllerWithTwoInvokePoints()
        {
            MediaController objController = (MediaController)Activator.CreateInstance(typeof(FacebookController));
            MediaInvokePoint[] aPoints = objController.InvokePoints;
            Assert.Equal(new[] { "FaceboookBrowse", "FaceboookUpload" }, aPoints.Select(p => p.ID));
            Assert.Equal(new[] { "Browse Facebook", "Share at Facebook" }, aPoints.Select(p => p.Title));
            Assert.NotNull(aPoints[0].Icon);
        }
    }
}
