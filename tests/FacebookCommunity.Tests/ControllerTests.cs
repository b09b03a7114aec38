/*
 * Checks FacebookController as the host meets it: creation through Activator, its two invoke
 * points and icons, rejection of an unknown invoke point, and the Settings round trip in
 * SettingsContainer's Base64 form. Parallel runs are disabled for the whole assembly because tests
 * share environment variables, the UI thread and MediaErrorLog counts.
 */
using System;
using System.Linq;
using Obvivia.ConnectorCommon;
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
            Assert.NotNull(FacebookController.AppIcon);
            // The ID differs from the real one only in spelling, so matching must be exact.
            Assert.Equal("Invalid invoke point", Assert.Throws<Exception>(() => objController.CreateOperation(new InvokeRequestMessage("FacebookBrowse", "1", null))).Message);
        }

        [Fact]
        public void SettingsRoundTripAndMalformedValueIsLoggedAndEmpty()
        {
            FacebookController objController = new FacebookController(false);
            SettingsContainer objSettings = new SettingsContainer();
            objSettings.SetValue("user", "Ann");
            objController.Settings = objSettings.ToBase64();
            Assert.Equal(objSettings.ToBase64(), objController.Settings);

            int nLogged = MediaErrorLog.Errors.Length;
            // A string that is not Base64 does not throw: one error is logged and the settings
            // read back as empty.
            objController.Settings = "not Base64!";
            Assert.Equal(new SettingsContainer().ToBase64(), objController.Settings);
            Assert.Equal(nLogged + 1, MediaErrorLog.Errors.Length);
        }
    }
}
