/*
 * Exercises the shared game on its own thread, arranging state by writing fields directly and
 * stepping it with whole frames or single update calls. Because every test sees the same game,
 * each one starts with ClearField. The private bullet list is reached by reflection so shots can
 * be fired and stepped without input. Together the tests cover flight and wrapping, shot life and
 * reuse, damage to cubes and aliens, missiles, start protection, particle drawing and game over.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAsteroids;
using Xunit;

namespace Velbevel.Tests
{
    [Collection("Game")]
    public class GameTests
    {
        readonly GameFixture fixture;
        Game1 game;
        Blob3DPlayer player;
        PlayerBullets bullets;

        public GameTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
            player = game.player;
            // Depends on the private field name "bullets"; renaming it breaks every test in this
            // class.
            bullets = (PlayerBullets)typeof(Blob3DPlayer).GetField("bullets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
        }

        /// <summary>No aliens, no shots in flight, every cube far off and the ship at rest at the origin.</summary>
        void ClearField()
        {
            game.aliens.ListAliens.Clear();
            game.aliens.ListNewAliens.Clear();
            for (int i = 0; i < game.cubeClumps.ListCubeClumps.Count; i++)
                game.cubeClumps.ListCubeClumps[i].pos = new Vector3(1000 + 10 * i, 1000, 0);
            foreach (Bullet b in bullets.ListBullet)
                b.Active = false;
            player.pos = Vector3.Zero;
            player.rot = Vector3.Zero;
            player.vel = 0;
            // Zero puts the ship back under its start protection, which the damage test relies on.
            player.startTick = 0;
        }

        /// <summary>Fires as the Q key does, from the given point.</summary>
        void Shoot(Vector3 from)
        {
            bullets.bulletTick = -1;
            bullets.NewBullet(from, player.rot.Z, player.vel * 8);
        }

        [Fact]
        public void StartRunsFramesWithEveryPartJoined()
        {
            fixture.Run(() =>
            {
                // The player's draw raises startTick, so two frames add exactly 2.
                int startTick = player.startTick;
                game.RunOneFrame();
                game.RunOneFrame();

                Assert.Equal(startTick + 2, player.startTick);
                Assert.Equal("Score " + player.Score + "  Health " + player.Health + "  Best " + game.highScores.HiScores[0].score,
                    game.Window.Title);
                Assert.Same(game.aliens, player.aliens);
                Assert.Same(game.cubeClumps, player.cubeClumps);
                Assert.Same(game.soundBank, player.soundBank);
                Assert.Same(game.particleEngine, player.particleEngine);
                Assert.Same(game.particleEngine, bullets.particleEngine);
                Assert.NotNull(player.playergunModel);
                Assert.All(new[] { game.aliens.enemy1Model, game.aliens.enemy2Model, game.aliens.enemy3Model,
                    game.aliens.enemy4Model, game.aliens.enemy5Model }, Assert.NotNull);
                // A new game starts with 40 cube clumps.
                Assert.Equal(40, game.cubeClumps.ListCubeClumps.Count);
            });
        }

        [Fact]
        public void ShipFliesAlongItsHeadingAndWrapsAtTheEdges()
        {
            fixture.Run(() =>
            {
                ClearField();
                // The forward step (0, 1, 0) turned by π/2 about Z becomes (-1, 0, 0), so one
                // frame at speed 1 lands at X = -1.
                player.rot.Z = MathHelper.PiOver2;
                player.vel = 1;
                game.RunOneFrame();
                Assert.Equal(-1, player.pos.X, 3);
                Assert.Equal(0, player.pos.Y, 3);

                // Here -134.5 - 1 = -135.5 passes the left edge and wraps to 135, while moved
                // still reports only the step of -1.
                player.pos = new Vector3(-134.5f, 20, 0);
                game.RunOneFrame();
                Assert.Equal(135, player.pos.X);
                Assert.Equal(-1, player.moved.X, 3);

                player.rot.Z = 0;
                // Heading 0 points up: 84.5 + 1 passes the top at 85 and wraps to -85.
                player.pos = new Vector3(0, 84.5f, 0);
                game.RunOneFrame();
                Assert.Equal(-85, player.pos.Y);
            });
        }

        [Fact]
        public void ShotFliesAtTwoAFrameDiesAfterItsLifeAndIsReused()
        {
            fixture.Run(() =>
            {
                ClearField();
                player.rot.Z = MathHelper.PiOver2;
                // With the ship at rest the shot heads along -X, so one update moves it from 10 to
                // 8.
                Shoot(new Vector3(10, 0, 0));
                Bullet shot = bullets.ListBullet.Find(b => b.Active);

                bullets.Update();
                Assert.Equal(8, shot.pos.X, 3);
                for (int i = 0; i < 99; i++)
                    bullets.Update();
                Assert.True(shot.Active);
                bullets.Update();
                Assert.False(shot.Active);

                int count = bullets.ListBullet.Count;
                // No bullet is added: the dead one is brought back into use.
                Shoot(Vector3.Zero);
                Assert.True(shot.Active);
                Assert.Equal(count, bullets.ListBullet.Count);
            });
        }

        [Fact]
        public void ShotsShrinkACubeThenDestroyItForTenPoints()
        {
            fixture.Run(() =>
            {
                ClearField();
                CubeClump cube = game.cubeClumps.ListCubeClumps[0];
                cube.pos = new Vector3(50, 50, 0);
                cube.SetScale(1.0f);
                int score = player.Score;

                Shoot(cube.pos);
                // The update runs the hit check: at scale 1.0 one shot shrinks the cube to 0.8 and
                // scores nothing.
                player.update();
                Assert.Equal(0.8f, cube.scale, 4);
                Assert.Equal(score, player.Score);

                // At scale 0.5 a single shot destroys the cube, scores 10, sets its scale to 0 and
                // releases scaleLock.
                cube.SetScale(0.5f);
                Shoot(cube.pos);
                player.update();
                Assert.Equal(score + 10, player.Score);
                Assert.Equal(0f, cube.scale);
                Assert.False(cube.scaleLock);
            });
        }

        [Fact]
        public void ShotAlienScoresAndFadesInAgain()
        {
            fixture.Run(() =>
            {
                ClearField();
                Alien alien = game.aliens.NewAlien(new Vector3(-50, 40, 0), 2);
                game.aliens.ListAliens.Add(alien);
                // At full scale one update makes the type 2 alien active and able to be hit.
                alien.scale = 1;
                alien.update();
                Assert.True(alien.Active);
                int score = player.Score;

                Shoot(alien.pos);
                player.update();
                // A type 2 alien is worth 40; it drops to scale 0 and goes inactive on its next
                // update.
                Assert.Equal(score + 40, player.Score);
                Assert.Equal(0f, alien.scale);
                alien.update();
                Assert.False(alien.Active);
            });
        }

        [Fact]
        public void HeavyAlienFiresAMissileThatIsRemovedOnArrival()
        {
            fixture.Run(() =>
            {
                ClearField();
                Alien heavy = game.aliens.NewAlien(new Vector3(60, -40, 0), 3);
                game.aliens.ListAliens.Add(heavy);
                // The cap of 50000 calls stops the test rather than letting it hang if the heavy
                // never fires.
                for (int i = 0; i < 50000 && game.aliens.ListNewAliens.Count == 0; i++)
                    heavy.update3();

                Alien missile = Assert.Single(game.aliens.ListNewAliens);
                Assert.Equal(13, missile.AlienType);
                Assert.True(Vector3.Distance(heavy.pos, missile.pos) < 1);
                // One aliens.update moves the new missile from ListNewAliens into ListAliens.
                game.aliens.update();
                Assert.Contains(missile, game.aliens.ListAliens);

                missile.scale = 1;
                missile.pos = player.pos;
                game.aliens.update();
                game.aliens.update();
                // A missile on the player is gone within two updates while its parent stays, and
                // the removal list is empty again afterwards.
                Assert.DoesNotContain(missile, game.aliens.ListAliens);
                Assert.Contains(heavy, game.aliens.ListAliens);
                Assert.Empty(game.aliens.ListRemoveAliens);
            });
        }

        [Fact]
        public void AliensAndCubesHurtOnlyAfterTheStartProtection()
        {
            fixture.Run(() =>
            {
                ClearField();
                Alien alien = game.aliens.NewAlien(Vector3.Zero, 0);
                game.aliens.ListAliens.Add(alien);
                alien.Active = true;
                CubeClump cube = game.cubeClumps.ListCubeClumps[0];
                cube.pos = new Vector3(0, 1, 0);
                cube.SetScale(1.0f);
                int health = player.Health;

                player.vel = 1;
                // Under start protection the ship flies through the alien and cube without damage.
                player.update();
                Assert.Equal(health, player.Health);
                Assert.Equal(1, player.pos.Y, 3);

                for (int i = 0; i < 201; i++)
                    player.draw();
                player.pos = Vector3.Zero;
                player.update();
                // Back at the origin, the ship loses 6 health in all and ends the update at the
                // origin rather than one unit up.
                Assert.Equal(health - 5 - 1, player.Health);
                Assert.Equal(Vector3.Zero, player.pos);
            });
        }
    
        [Fact]
        public void ParticlesAreDrawnThroughTheGivenCamera()
        {
            fixture.Run(() =>
            {
                GraphicsDevice device = game.GraphicsDevice;
                ParticleEngine1 engine = new ParticleEngine1(device);
                Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 50), Vector3.Zero, Vector3.Up);
                Matrix projection = Matrix.CreateOrthographicOffCenter(-32, 32, -32, 32, 1, 100);
                // Called before any particle exists, so an empty line list must draw without
                // error.
                engine.DrawParticleLine(view, projection);
                engine.NewParticle(new Vector3(20, 20, 0), Vector3.Zero, 0, 10, Color.White);
                engine.AddParticleLine(new Vector3(-20, -20, 0), Vector3.UnitX, 0, 10, 10, Color.White);

                Color[] pixels = new Color[64 * 64];
                using (RenderTarget2D target = new RenderTarget2D(device, 64, 64))
                {
                    // A 64 by 64 target under a 64 unit orthographic view gives one pixel per
                    // world unit, and the pixels can be read back once the target is released.
                    device.SetRenderTarget(target);
                    device.Clear(Color.Black);
                    engine.Draw(view, projection);
                    engine.DrawParticleLine(view, projection);
                    device.SetRenderTarget(null);
                    target.GetData(pixels);
                }

                // World (x, y) falls on pixel (32 + x, 32 - y).
                bool Lit(int x0, int x1, int y) => Enumerable.Range(x0, x1 - x0 + 1)
                    .Any(x => Enumerable.Range(y - 1, 3).Any(row => pixels[row * 64 + x].R > 128));
                // World (20, 20) lands on pixel (52, 12); the check allows one pixel either way.
                Assert.True(Lit(51, 53, 12));
                // The line starts at world y -20, which is row 52; the lit run is sought at
                // columns 4 to 10, world x -28 to -22.
                Assert.True(Lit(4, 10, 52));
            });
        }

        [Fact]
        public void GameOverEntersTheScoreSavesTheTableAndRestarts()
        {
            fixture.Run(() =>
            {
                ClearField();
                for (int i = 0; i < 10; i++)
                    game.highScores.HiScores[i].score = 100 - 10 * i;
                game.aliens.ListAliens.Add(game.aliens.NewAlien(new Vector3(-50, 40, 0), 1));
                player.Score = 55;
                player.Health = 0;

                // Health 0 ends the game during Update; the Draw that follows raises startTick
                // from 0 to 1.
                game.RunOneFrame();

                Assert.Equal(new[] { 100, 90, 80, 70, 60, 55, 50, 40, 30, 20 }, game.highScores.HiScores.Select(h => h.score));
                Assert.Equal("AAA", game.highScores.HiScores[5].name);
                Assert.Equal(100, player.Health);
                Assert.Equal(0, player.Score);
                Assert.Equal(1, player.startTick);
                Assert.Empty(game.aliens.ListAliens);
                Assert.All(game.cubeClumps.ListCubeClumps, c => Assert.True(c.scale < 0.02f));

                HighScores.ScoreAndInitial[] saved = game.highScores.HiScores;
                // Reading the table back from the file gives the same scores, which shows the
                // save.
                game.LoadHighScores();
                Assert.Equal(saved, game.highScores.HiScores);

                player.Score = 20;
                // Health below zero also ends the game, but 20 only ties the last slot, so the
                // table stays as it was.
                player.Health = -3;
                game.RunOneFrame();
                Assert.Equal(saved, game.highScores.HiScores);
            });
        }
    }
}
