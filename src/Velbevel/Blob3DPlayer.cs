/*
 * Drives the player ship each frame. Update reads the gamepad sticks and the keyboard to set
 * speed, facing and gun aim, moves the ship with screen wrap and emits exhaust particles. It then
 * checks the ship and its bullets against aliens and cube clumps, adjusting Health, Score, sounds
 * and rumble. Draw renders the body and a separately rotated gun, blinking early on, and advances
 * startTick, which also gates damage in update. Bullets exist only after SetGraphicsDeviceManager,
 * and soundBank, aliens, cubeClumps, particleEngine and playergunModel are used unchecked, so all
 * must be set first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAsteroids;

namespace Velbevel
{
    public class Blob3DPlayer : Blob3D
    {
        public SoundBank soundBank;
        PlayerBullets bullets;

        Model bulletModel;
        Matrix[] bulletModelTransforms;

        Matrix view, projection;

        public Model playergunModel;

        /// <summary>
        /// Counts draw calls; while it is at most 200 the player takes no damage, and while it is
        /// below 200 the ship blinks.
        /// </summary>
        public int startTick = 0;
        /// <summary>
        /// Blink phase counter that draw cycles from 1 to 10.
        /// </summary>
        public int tmpStartTick = 0;

        int playerShootTick = 0;
        int playerThrustTick = 0;

        public int Score = 0;
        public int Health = 100;

        /// <summary>
        /// Displacement applied by the latest update, set even when a clump collision later reverts
        /// pos.
        /// </summary>
        public Vector3 moved = new Vector3();

        public CubeClumps cubeClumps = null;
        public Aliens aliens = null;
        /// <summary>
        /// Clumps destroyed during this update; they are reset after the bullet pass and the list
        /// is then cleared.
        /// </summary>
        public List<CubeClump> collidedClumps = new List<CubeClump>();

         public float gunRot = 0;

        /// <summary>
        /// Loads the bullet model with its bone transforms; the bullets themselves are created
        /// later in SetGraphicsDeviceManager.
        /// </summary>
        public Blob3DPlayer(ref Random rand, ref GraphicsDevice device, ref BasicEffect aBasicEffect, ref Model aModel, ref ParticleEngine1 particleEngine, Microsoft.Xna.Framework.Content.ContentManager Content)
        {
            basicEffect = aBasicEffect;
            ModelX = aModel;
            
            this.device = device;

            scale = 1.5f;
            bulletModel = XNAUtils.LoadModelWithBoundingSphere(ref bulletModelTransforms, "playerBullet", Content);
        }

        /// <summary>
        /// Builds the bullet pool and hands it the particleEngine reference held at this moment, so
        /// assign particleEngine first, and call this before update or draw, since both use
        /// bullets.
        /// </summary>
        public void SetGraphicsDeviceManager(GraphicsDeviceManager gdm)
        {
            bullets = new PlayerBullets(ref gdm,ref basicEffect, ref bulletModel, ref rand);
            bullets.particleEngine = particleEngine;
        }

        public override void update()
        {
            // Saved so that a cube clump collision can undo this update's move.
            Vector3 lastPos = pos;

            float x;
            float y;
            float dir;
            

            if (GamePad.GetState(PlayerIndex.One).IsConnected)
            {
                #region "thumb movement"
                x = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X;
                y = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y;
                dir = XNAUtils.VectorToAngle(Vector3.Zero, new Vector3(x, y, 0));
                if (Math.Abs(x) > 0.0f || Math.Abs(y) > 0.0f)
                {
                    rot.Z = dir;
                    // Speed is 0.6 times the sum of the stick magnitudes: fully right (1,0) gives
                    // 0.6, and a diagonal (0.7,0.7) gives 0.84.
                    vel = 0.6f * (Math.Abs(x) + Math.Abs(y));
                    // Moving also points the gun along the movement direction, unless the right
                    // stick overrides it below.
                    gunRot = dir;
                }
                else
                {
                    vel = 0;
                }

                #endregion

                #region "thumb shooting"

                x = GamePad.GetState(PlayerIndex.One).ThumbSticks.Right.X;
                y = GamePad.GetState(PlayerIndex.One).ThumbSticks.Right.Y;

                float dir2 = XNAUtils.VectorToAngle(Vector3.Zero, new Vector3(x, y, 0));
                
                
                if (Math.Abs(x) > 0.0f || Math.Abs(y) > 0.0f)
                {
                    // The cue plays when the counter is 0 and the counter then alternates, so
                    // while the stick is held the sound plays every second update, though a bullet
                    // is spawned every update.
                    if (playerShootTick == 0) { playerShootTick = 1; soundBank.PlayCue("playerShoot"); }
                    else playerShootTick--;
                    // Bullet speed is eight times the ship's current speed, so it depends on the
                    // left stick.
                    bullets.NewBullet(pos, dir2, vel * 8);
                    gunRot = dir2;
                }
                #endregion
            }

            #region "keyboard input movement"
            KeyboardState state = Keyboard.GetState();

            // Q fires along the facing every update, with no sound.
            if (state.IsKeyDown(Keys.Q))
            {
                bullets.NewBullet(pos, rot.Z, vel * 8); 
            }
            
            if (state.IsKeyDown(Keys.W))
            {
                vel += .02f;
            }

            if (state.IsKeyDown(Keys.S))
            {
                vel -= .02f;
            }

            if (state.IsKeyDown(Keys.A))
            {
                // 0.034906585 radians is 2 degrees per update.
                rot.Z += .034906585f;
                gunRot = rot.Z;
            }

            if (state.IsKeyDown(Keys.D))
            {
                rot.Z -= .034906585f;
                gunRot = rot.Z;
            }
            #endregion

            // Translating along +Y by vel and then rotating by rot.Z leaves the rotated offset in
            // M41..M43 as (-vel*sin, vel*cos, 0). With rot.Z 0 and vel 0.6, the ship moves 0.6
            // along +Y.
            Matrix newTrans = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0, vel, 0));
            newTrans = Matrix.Multiply(newTrans, Matrix.CreateRotationZ(rot.Z));
            pos.X += newTrans.M41;
            pos.Y += newTrans.M42;
            pos.Z += newTrans.M43;
            
            // Wraps at the bounds of ±135 on X and ±85 on Y; for example, an X of 135.4 becomes
            // -135.
            if (pos.X < -135f)
                pos.X = 135f;

            if (pos.X > 135f)
                pos.X = -135f;

            if (pos.Y < -85f)
                pos.Y = 85f;

            if (pos.Y > 85f)
                pos.Y = -85f;

            moved.X = newTrans.M41;
            moved.Y = newTrans.M42;
            moved.Z = newTrans.M43;

            Color color = new Color(rand.Next(255), rand.Next(255), rand.Next(255));
            for (int dups = 0; dups < 5; dups++)
            {
                // Random spread of -30 to +30 degrees, converted to radians.
                float rRot = (((float)rand.NextDouble() * 60) - 30) * 0.017453292f;
                newTrans = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0, vel,0));
                newTrans = Matrix.Multiply(newTrans, Matrix.CreateRotationZ(rot.Z + rRot));
                // Exhaust streaks go opposite the heading offset; each of the five passes adds a
                // blue line and a line whose green is 32 to 63 with full blue.
                particleEngine.AddParticleLine(pos, new Vector3(-newTrans.M41, -newTrans.M42, -newTrans.M43),
                    (float)rand.NextDouble(), 1, rand.Next(25) + 25, Color.Blue);
                particleEngine.AddParticleLine(pos, new Vector3(-newTrans.M41, -newTrans.M42, -newTrans.M43),
                    (float)rand.NextDouble(), 2, rand.Next(25) + 25, new Color(0, rand.Next(32) + 32, 255));
            }

            // Rumble is cleared every update and switched on again only by a collision below, so
            // it lasts only while contact continues.
            VibrateOff();


            #region "Collision"
            Alien tmpAlien = aliens.Collide(pos,2);
            if (tmpAlien != null)
            {
                if (tmpAlien.Active)
                {
                    // Damage is ignored until startTick passes 200. An alien costs half its Score
                    // by integer division, so a Score of 25 costs 12.
                    if (startTick > 200)
                    {
                        
                        Health -= tmpAlien.Score / 2;
                        
                        soundBank.PlayCue("playerHurt");
                        Vibrate();
                    }
                }
            }

            // When the ship touches a clump, it loses 1 Health and is put back at lastPos, which
            // is its position before this update's move and wrap.
            CubeClump collidedClump = cubeClumps.CollideWithClumps(ref bulletModel, pos, 2);
            if (collidedClump != null)
            {
                if (startTick > 200)
                {
                  
                    Health -= 1;
                    pos = lastPos;
                  
                    soundBank.PlayCue("playerHurt");
                    Vibrate();
                }
            }
                     

            // Each active bullet is checked against clumps first, then against aliens.
            foreach (Bullet bullet in bullets.ListBullet)
            {
                if (bullet.Active)
                {
                    collidedClump = cubeClumps.CollideWithClumps(ref bulletModel, bullet.pos, 1);
                    if (collidedClump != null)
                    {
                        // Each hit shrinks the clump by 0.2; at 0.4 or below, it counts as
                        // destroyed and is worth 10 points.
                        collidedClump.SetScale(collidedClump.scale - .2f);
                        if (collidedClump.scale <= .4f)
                        {
                            Color col = Color.White;
                            this.Score += 10;
                            // The burst velocity reuses the negated offset from the last exhaust
                            // pass.
                            particleEngine.NewParticleCircleRandomVelLine(64, collidedClump.pos, new Vector3(-newTrans.M41, -newTrans.M42, -newTrans.M43), 1 + (float)rand.NextDouble(), 2, 50, col);
                            collidedClumps.Add(collidedClump);
                            soundBank.PlayCue("cubeClumpExplode");
                        }
                        else
                        {
                            Color col = Color.White;
                            particleEngine.NewParticleCircleRandomVelLine(14, collidedClump.pos, new Vector3(-newTrans.M41, -newTrans.M42, -newTrans.M43), 0.1f + (float)rand.NextDouble(), .5f, 50, col);
                            soundBank.PlayCue("cubeClumpHit");
                        }
                        bullet.Active = false;
                        // Leaving the loop here means at most one clump hit is handled per update,
                        // and later bullets wait for the next update.
                        break;
                    }

                    tmpAlien = aliens.Collide(bullet.pos, bullet.radius);

                    if (tmpAlien != null)
                    {
                        this.Score += tmpAlien.Score;

                        particleEngine.NewParticleCircleRandomVelLine(64, bullet.pos, new Vector3(-newTrans.M41, -newTrans.M42, -newTrans.M43),
                            1.5f, 1,50, tmpAlien.explodeColour);
                        tmpAlien.Hit();
                        // Alien types other than 0, 1, 2, 3 and 13 play no hit sound.
                        switch (tmpAlien.AlienType)
                        {
                            case 0:
                                soundBank.PlayCue("alien1hit");
                                break;
                            case 1:
                                soundBank.PlayCue("alien2hit");
                                break;
                            case 2:
                                soundBank.PlayCue("alien2hit-1");
                                break;
                            case 3:
                                soundBank.PlayCue("alien4hit");
                                break;
                            case 13:
                                soundBank.PlayCue("alien13hit");
                                break;
                                
                        }
                        bullet.Active = false;
                    }
                }
            }

            // Destroyed clumps are reset only after all bullets have been checked.
            foreach (CubeClump cl in collidedClumps)
            {
                cl.Reset();
            }
            collidedClumps.Clear();
            #endregion
        }

        public override void draw()
        {
            // These are saved here and written back at the end, so changes that bullets.Update
            // makes to the shared effect's view and projection do not carry over.
            view = basicEffect.View;
            projection = basicEffect.Projection;

            bool draw = false;
            // While startTick is below 200, tmpStartTick runs from 1 to 10: the ship is visible
            // for 1 to 4 and hidden for 5 to 10, then the counter resets to 0, so 4 of every 10
            // draws show the ship.
            if (this.startTick < 200)
            {
                tmpStartTick += 1;
                if (tmpStartTick < 5)
                    draw = true;
                else
                    draw = false;
                if (tmpStartTick >= 10)
                    this.tmpStartTick = 0;
              
            }
            else draw = true;

            if (draw)
            {
                modelTransforms = new Matrix[ModelX.Bones.Count];
                // The world matrix applies scale, then X, Y and Z rotation, then translation to
                // pos.
                worldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);
                worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationX(rot.X));
                worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationY(rot.Y));
                worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationZ(rot.Z));
                worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateTranslation(pos));
               

                ModelX.CopyAbsoluteBoneTransformsTo(modelTransforms);
                foreach (ModelMesh mesh in ModelX.Meshes)
                {
                    foreach (BasicEffect abasicEffect in mesh.Effects)
                    {
                        abasicEffect.EnableDefaultLighting();
                        // The body is tinted blue, and each mesh effect takes the shared view and
                        // projection.
                        abasicEffect.DiffuseColor = new Vector3(0.0f, 0.0f, 0.8f);
                        abasicEffect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
                        abasicEffect.View = basicEffect.View;
                        abasicEffect.Projection = basicEffect.Projection;
                    }
                    mesh.Draw();
                }

                modelTransforms = new Matrix[playergunModel.Bones.Count];
                // The gun uses only gunRot, so it can aim apart from the body's facing.
                worldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);
                worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationZ(gunRot));
                worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateTranslation(pos));


                playergunModel.CopyAbsoluteBoneTransformsTo(modelTransforms);
                foreach (ModelMesh mesh in playergunModel.Meshes)
                {
                    foreach (BasicEffect abasicEffect in mesh.Effects)
                    {
                        abasicEffect.EnableDefaultLighting();
                        abasicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 0.0f);
                        abasicEffect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
                        abasicEffect.View = basicEffect.View;
                        abasicEffect.Projection = basicEffect.Projection;
                    }
                    mesh.Draw();
                }
            }


            // Advanced on every draw, whether the ship is shown or not; this drives both the blink
            // and the damage grace period.
            this.startTick++;

            // Bullets are moved here in draw, not in update.
            bullets.Update();

            basicEffect.View = view;
            basicEffect.Projection = projection;

        }

        public void VibrateOff()
        {
            if (GamePad.GetState(PlayerIndex.One).IsConnected)
                GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
        }
        public void Vibrate()
        {
            if (GamePad.GetState(PlayerIndex.One).IsConnected)
            {
                // Rumble strength is a random value in [0,1) plus 0.03, clamped to 1: 0.5 gives
                // 0.53, and 0.99 gives 1.
                float strength = (float)rand.NextDouble();
                strength = MathHelper.Clamp(strength + .03f, 0, 1);
                GamePad.SetVibration(PlayerIndex.One, strength, strength);
            }
        }
    }
}
