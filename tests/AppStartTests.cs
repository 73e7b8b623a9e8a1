using System.Linq;
using CytaZo.Pipeline;
using CytaZo.Player;
using UnityEngine;
using Xunit;

namespace CytaZo.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void Player_StartsMainAndThePipeline_AndReachesTheMainScreenThroughOnboarding()
        {
            PlayerLoopHost.Reset();
            UnityEngine.PlayerPrefs.DeleteAll();
            PlayerLoopHost.ProductName = "XR Game";
            var scene = new Scene();
            try
            {
                scene.Load();
                Assert.NotNull(PipelineMain.MLModelManager);
                PlayerLoopHost.RunFrames(5, paced: false);

                foreach (var step in new[] { "No, thanks", "Continue", "Accept", "Accept" })
                {
                    Assert.DoesNotContain("ProfilePanel", ScreenText.Print(scene.Roots));
                    Assert.True(PlayerLoopHost.Click(ScreenText.Find(scene.Roots, step)), step);
                    PlayerLoopHost.RunFrames(3, paced: false);
                }

                var screen = ScreenText.Print(scene.Roots);
                Assert.Equal(2, screen.Split('\n').Count(line => line.TrimStart().StartsWith("ProfilePanel")));
                Assert.True(PlayerLoopHost.Click(ScreenText.Find(scene.Roots, ".icon-settings")));
                PlayerLoopHost.RunFrames(3, paced: false);
                Assert.Contains("SettingsPanel", ScreenText.Print(scene.Roots));
            }
            finally
            {
                PlayerLoopHost.Shutdown();
                PlayerLoopHost.Reset();
            }
            Assert.False(PipelineMain.MLModelManager.Enabled);
        }
    }
}
