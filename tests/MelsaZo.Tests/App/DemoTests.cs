/*
 * Checks in demo mode, through the host, that a front extend value set on the wheel shows on home
 * and is still shown on a second start with the same data folder.
 */
using Xunit;

namespace MelsaZo.Tests.App
{
    /// <summary>A10: the demo running mode through the host, values kept in the MelsazoDemo store.</summary>
    public class DemoTests
    {
        [Fact]
        public void FrontExtendSetInDemoModeShowsOnHomeAndStaysAfterRestart()
        {
            using (var host = new HostRun())
            {
                // The demo starts with front extend 55; the wheel sets 60 in the extend setting,
                // and the setting screen shows 60 once opened again.
                string first = host.Run("--demo --grant", "until #tvExtendValue \"55\"", "tap absorber_front_setting/btnGoSetting",
                                        "tap viewExtend", "wheel main_wheel 60", "tap setting_done", "until #tvExtendValue \"60\"",
                                        "tap absorber_front_setting/btnGoSetting", "until #tvDigits \"60\"");
                Assert.DoesNotContain("error:", first);
                Assert.DoesNotContain("dialog \"", first);

                // Only waiting for 60 on a fresh start shows the value was stored rather than held
                // in memory.
                string again = host.Run("--demo --grant", "until #tvExtendValue \"60\"");
                Assert.DoesNotContain("error:", again);
            }
        }
    }
}
