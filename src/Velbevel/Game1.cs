/*
 * Builds the game once its graphics device exists: it fixes the camera on basicEffect, creates the
 * particle engine, starfield, XACT audio objects and models, then constructs the player, cube
 * clumps and aliens and links them to one another through constructor arguments and public fields.
 * Each Update steps the player and then the aliens, ends the game when health is zero or less,
 * moves the stars by the player's step, updates audio and writes the score into the window title.
 * Draw renders stars, cubes, aliens, the player and particles in that order. The high score table
 * is read from an XML file at load and rewritten at every game over.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAsteroids;

namespace Velbevel
{
    /// <summary>
    /// Creates the game's objects, joins them and steps them each frame. The camera looks down
    /// the Z axis at the play plane Z = 0, and every drawing class reads it from basicEffect.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        public BasicEffect basicEffect;
        public Random rand;
        public ParticleEngine1 particleEngine;
        Starfield starfield;
        public Blob3DPlayer player;
        public CubeClumps cubeClumps;
        public Aliens aliens;

        public AudioEngine audioEngine;
        public WaveBank waveBank;
        public SoundBank soundBank;

        public HighScores highScores;
        /// <summary>
        /// Read only by LoadHighScores and GameOver, so setting it before the first frame, as the
        /// test fixture does, moves both the read and the write.
        /// </summary>
        public string highScoresFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Velbevel", "HighScores.xml");

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            GraphicsDevice device = GraphicsDevice;
            rand = new Random();

            // From 200 units up the Z axis, a field of view of 2 * atan(90 / 200) shows the whole
            // wrapping field, X -135..135 and Y -85..85, on the plane Z = 0.
            basicEffect = new BasicEffect(device);
            basicEffect.View = Matrix.CreateLookAt(new Vector3(0, 0, 200), Vector3.Zero, Vector3.Up);
            basicEffect.Projection = Matrix.CreatePerspectiveFieldOfView(2 * (float)Math.Atan(90.0 / 200.0),
                device.Viewport.AspectRatio, 1, 1000);

            // This one engine is handed to the player, the cube clumps and the aliens, so every
            // effect lands in the same pool that Draw renders.
            particleEngine = new ParticleEngine1(device);
            // Stars start behind the plane (Z -400..0) and stream towards the camera.
            starfield = new Starfield(ref device, 600, 800, 600, -400, -1);

            // These are opened by path rather than through Content, and the engine must be updated
            // every frame, which Update does.
            audioEngine = new AudioEngine("Content/Velbevel.xgs");
            waveBank = new WaveBank(audioEngine, "Content/Velbevel.xwb");
            soundBank = new SoundBank(audioEngine, "Content/Velbevel.xsb");

            // Each load overwrites transforms with that model's bones; only the models and their
            // Tag spheres are kept.
            Matrix[] transforms = null;
            Model shipModel = XNAUtils.LoadModelWithBoundingSphere(ref transforms, "ship", Content);
            Model playergunModel = XNAUtils.LoadModelWithBoundingSphere(ref transforms, "playergun", Content);
            Model cubeModel = XNAUtils.LoadModelWithBoundingSphere(ref transforms, "cube", Content);
            Model enemy1Model = XNAUtils.LoadModelWithBoundingSphere(ref transforms, "enemy1", Content);

            // The player is built first because the cube clumps and aliens take it by ref; its own
            // links to them can only be filled in at the end.
            player = new Blob3DPlayer(ref rand, ref device, ref basicEffect, ref shipModel, ref particleEngine, Content);
            player.particleEngine = particleEngine;
            player.playergunModel = playergunModel;
            player.soundBank = soundBank;
            player.SetGraphicsDeviceManager(graphics);

            cubeClumps = new CubeClumps(ref device, basicEffect, ref cubeModel, ref rand, ref particleEngine, ref player);
            // Aliens take cubeClumps, so they must be created after it.
            aliens = new Aliens(ref device, basicEffect, ref enemy1Model, ref rand, ref particleEngine, ref player, ref cubeClumps);
            aliens.enemy1Model = enemy1Model;
            aliens.enemy2Model = XNAUtils.LoadModelWithBoundingSphere(ref transforms, "enemy2", Content);
            aliens.enemy3Model = XNAUtils.LoadModelWithBoundingSphere(ref transforms, "enemy3", Content);
            aliens.enemy4Model = XNAUtils.LoadModelWithBoundingSphere(ref transforms, "enemy4", Content);
            aliens.enemy5Model = XNAUtils.LoadModelWithBoundingSphere(ref transforms, "enemy5", Content);
            // Both exist only now, which closes the loop between the player and the objects it
            // hits.
            player.cubeClumps = cubeClumps;
            player.aliens = aliens;

            LoadHighScores();
        }

        /// <summary>
        /// Reads the table from highScoresFile, or starts a new one when there is no file yet.
        /// </summary>
        public void LoadHighScores()
        {
            // Update and GameOver index HiScores, so whatever table comes back here must have at
            // least one entry.
            if (!File.Exists(highScoresFile))
            {
                highScores = new HighScores();
                return;
            }
            using (FileStream stream = File.OpenRead(highScoresFile))
                highScores = (HighScores)new XmlSerializer(typeof(HighScores)).Deserialize(stream);
        }

        /// <summary>
        /// Enters the score in the table if it beats the last slot, saves the table, clears the
        /// field and starts the player again with its start protection.
        /// </summary>
        void GameOver()
        {
            // The array is edited in place. Example: with 100, 90 … 10 and a score of 55, the last
            // slot (10) is beaten, entries shift down while the one above is smaller, and the loop
            // stops at slot 5 below 60. A score equal to the last slot is not entered, and a tie
            // goes below the existing entry.
            HighScores.ScoreAndInitial[] table = highScores.HiScores;
            if (player.Score > table[table.Length - 1].score)
            {
                int i = table.Length - 1;
                for (; i > 0 && table[i - 1].score < player.Score; i--)
                    table[i] = table[i - 1];
                table[i].score = player.Score;
                table[i].name = "AAA";
            }
            // Creates the save folder on the first game over; File.Create then replaces any
            // earlier table.
            Directory.CreateDirectory(Path.GetDirectoryName(highScoresFile));
            using (FileStream stream = File.Create(highScoresFile))
                new XmlSerializer(typeof(HighScores)).Serialize(stream, highScores);

            aliens.Reset();
            cubeClumps.Reset();
            player.Health = 100;
            player.Score = 0;
            // Zero restarts the start protection, during which the player takes no damage.
            player.startTick = 0;
        }

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();

            // Both updates run before the health check, so damage from this frame ends the game in
            // the same frame.
            player.update();
            aliens.update();
            if (player.Health <= 0)
                GameOver();
            // moved is the ship's velocity step, not its position change, so a wrap across the
            // field does not jerk the stars.
            starfield.MovePointsVel(player.moved);
            audioEngine.Update();
            Window.Title = "Score " + player.Score + "  Health " + player.Health + "  Best " + highScores.HiScores[0].score;

            base.Update(gameTime);
        }

        /// <summary>
        /// The camera is read once and passed to the starfield and particles; the models read it
        /// from basicEffect themselves.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            Matrix view = basicEffect.View;
            Matrix projection = basicEffect.Projection;

            starfield.Draw(view, projection);
            starfield.DrawPoints(view, projection);
            cubeClumps.Draw();
            aliens.draw();
            player.draw();
            // Particles are drawn after every model.
            particleEngine.Draw(view, projection);
            particleEngine.DrawParticleLine(view, projection);

            base.Draw(gameTime);
        }
    }
}
