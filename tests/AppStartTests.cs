using System.Linq;
using CytaZo.Pipeline;
using CytaZo.Player;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using Xunit;

namespace CytaZo.Tests
{
    public class AppStartTests
    {
        /// <summary>
        /// The onboarding goes analytics, EULA, early access, then the main screen; the analytics
        /// choice reaches AnalyticsManager and, with the answers, is kept: the next start shows
        /// only the early access notice.
        /// </summary>
        [Fact]
        public void Player_StartsMainAndThePipeline_ItsOnboardingLeadsToTheMainScreen_AndOnlyEarlyAccessIsShownAgain()
        {
            using var app = new App("XR Game", onboarded: false);
            Assert.True(PipelineMain.MLModelManager.Enabled);
            Assert.False(CrashReportHandler.enableCaptureExceptions);
            // Continue waits for a choice.
            Assert.False(PlayerLoopHost.Click(ScreenText.Find(app.Scene.Roots, "Continue")));
            foreach (var (step, window) in new[] { ("Yes, I agree", "AnalyticsConsent"), ("Continue", "AnalyticsConsent"), ("Accept", "EulaWindow"), ("Accept", "EarlyAccess") })
            {
                Assert.Contains(window, app.Screen);
                Assert.DoesNotContain("ProfilePanel", app.Screen);
                app.Click(step);
            }
            Assert.True(AnalyticsManager.AnalyticsOptIn.Value);
            Assert.True(CrashReportHandler.enableCaptureExceptions);
            Assert.Equal(2, app.Screen.Split('\n').Count(line => line.TrimStart().StartsWith("ProfilePanel")));

            app.Restart();
            Assert.True(AnalyticsManager.AnalyticsOptIn.Value);
            Assert.DoesNotContain("AnalyticsConsent", app.Screen);
            Assert.DoesNotContain("EulaWindow", app.Screen);
            Assert.Contains("EarlyAccess", app.Screen);
            // Quitting stops the pipeline.
            app.Dispose();
            Assert.False(PipelineMain.MLModelManager.Enabled);
        }
    }
}
