/*
 * Plays every cue the game uses from the shared sound bank on the game thread, then updates the
 * audio engine once; the test fails if any call throws.
 */
using Xunit;

namespace Velbevel.Tests
{
    [Collection("Game")]
    public class SoundTests
    {
        readonly GameFixture fixture;

        public SoundTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void EveryCueThePlayerUsesPlays()
        {
            fixture.Run(() =>
            {
                foreach (string cue in new[] { "playerShoot", "playerHurt", "cubeClumpExplode", "cubeClumpHit",
                    "alien1hit", "alien2hit", "alien2hit-1", "alien4hit", "alien13hit" })
                {
                    fixture.Game.soundBank.PlayCue(cue);
                }
                fixture.Game.audioEngine.Update();
            });
        }
    }
}
