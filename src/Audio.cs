namespace CoinDiver
{
    using System;
    using System.IO;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;

    /// <summary>
    /// The game's sounds: looping music, the coin sound and a looping low-air warning
    /// </summary>
    public static class Audio
    {
        private static SoundEffect coinSound = null;
        private static SoundEffectInstance music = null, lowAir = null;

        /// <summary>
        /// Loads the WAV files from Content/Sounds beside the program
        /// </summary>
        public static void LoadContent(Game game)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, game.Content.RootDirectory, "Sounds");
            coinSound = SoundEffect.FromFile(Path.Combine(folder, "coin.wav"));
            music = SoundEffect.FromFile(Path.Combine(folder, "music.wav")).CreateInstance();
            music.IsLooped = true;
            lowAir = SoundEffect.FromFile(Path.Combine(folder, "lowair.wav")).CreateInstance();
            lowAir.IsLooped = true;
            lowAir.Volume = 0f;
        }

        /// <summary>
        /// Starts the music and the silent low-air loop; instances already playing are left as they are
        /// </summary>
        public static void StartPlayingMusic()
        {
            if (music.State != SoundState.Playing) music.Play();
            if (lowAir.State != SoundState.Playing) lowAir.Play();
        }

        /// <summary>
        /// Plays the coin sound, a little higher for each coin in the combo
        /// </summary>
        public static void CollectedCoin(int combo)
        {
            coinSound.Play(1f, MathHelper.Clamp(combo * 0.1f, 0f, 1f), 0f);
        }

        /// <summary>
        /// The music grows quieter with depth (0 at the surface, 1 at the bottom), the low-air loop
        /// louder as the air (0 to 1) runs out
        /// </summary>
        public static void AdjustVolumes(float depth, float air)
        {
            music.Volume = MathHelper.Clamp(1f - depth, 0f, 1f);
            lowAir.Volume = MathHelper.Clamp(1f - air, 0f, 1f);
        }
    }
}
