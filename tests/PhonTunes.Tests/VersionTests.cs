/*
 * Tests that a malformed licence key is refused and the program stays a trial, and that the update
 * check reports the answer given through PHONTUNES_LATEST_VERSION. With the variable unset there
 * is no update, with 1.2 there is an update with that version, and text that isn't a version gives
 * a connection failure.
 */
using System;
using System.Threading;
using DrateVan.PhonTunes.ViewModel;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// The licence and the update check. The trial limits are counted in TransferTests.
    /// </summary>
    [Collection("Device layer")]
    public class VersionTests
    {
        public VersionTests(DeviceRootFixture devices)
        {
        }

        [Fact]
        public void KeyIsRefusedAndTheProgramStaysATrial()
        {
            // CanUpgrade starts true so the test can show that a refused key clears it;
            // FormatInvalid shows the key was rejected for its form.
            ActivationViewModel activation = new ActivationViewModel { LicenseCode = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", CanUpgrade = true };

            activation.ActivateProduct();

            Assert.False(activation.Succeeded);
            Assert.True(activation.IsLicenseInvalid);
            Assert.False(activation.CanUpgrade);
            Assert.Equal(ValidateResult.FormatInvalid, activation.Result);
            Assert.False(VersionFunctionController.IsPurchasedVersion);
        }

        [Fact]
        public void UpdateCheckReportsWhatTheServerAnswers()
        {
            VersionFunctionController controller = VersionFunctionController.GetController();
            try
            {
                // The variable is cleared first so the check sees no answered version.
                Environment.SetEnvironmentVariable("PHONTUNES_LATEST_VERSION", null);
                Assert.Equal(CheckUpdateResult.NoUpdate, Check(controller));

                Environment.SetEnvironmentVariable("PHONTUNES_LATEST_VERSION", "1.2");
                Assert.Equal(CheckUpdateResult.HasUpdate, Check(controller));
                Assert.Equal("1.2", controller.LatestVersion);

                Environment.SetEnvironmentVariable("PHONTUNES_LATEST_VERSION", "not a version");
                Assert.Equal(CheckUpdateResult.ConnectionFailed, Check(controller));
            }
            finally
            {
                // Cleared in finally so later tests again find no update.
                Environment.SetEnvironmentVariable("PHONTUNES_LATEST_VERSION", null);
            }
        }

        private static CheckUpdateResult Check(VersionFunctionController controller)
        {
            // The handler subscribes before BeginCheckForUpdate and waits up to 10 seconds for
            // CheckUpdateEnded. result stays null until the event sets it, so the timed-out wait
            // fails the assert before Value is read.
            CheckUpdateResult? result = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                EventHandler<CheckUpdateEventArgs> handler = (s, e) => { result = e.Result; done.Set(); };
                controller.CheckUpdateEnded += handler;
                controller.BeginCheckForUpdate();
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)), "the check did not end");
                controller.CheckUpdateEnded -= handler;
            }
            return result.Value;
        }
    }
}
