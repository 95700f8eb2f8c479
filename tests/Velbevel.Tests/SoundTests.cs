using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Velbevel.Tests
{
    public class SoundTests
    {
        [Fact]
        public void EveryCueThePlayerUsesPlays()
        {
            AudioEngine audioEngine = new AudioEngine("Content/Velbevel.xgs");
            WaveBank waveBank = new WaveBank(audioEngine, "Content/Velbevel.xwb");
            SoundBank soundBank = new SoundBank(audioEngine, "Content/Velbevel.xsb");

            foreach (string cue in new[] { "playerShoot", "playerHurt", "cubeClumpExplode", "cubeClumpHit",
                "alien1hit", "alien2hit", "alien2hit-1", "alien4hit", "alien13hit" })
            {
                soundBank.PlayCue(cue);
            }
            audioEngine.Update();
        }
    }
}
