/*
 * Animates and draws one randomly placed, spinning model that grows in from zero size, and sprays
 * particles into a shared particle engine while its hit flag is set. The constructor stores shared
 * graphics objects and calls Reset, which picks the random size, speed, spin and position. Draw is
 * the per-frame entry point. It first calls Update, so every draw advances growth, spin and state,
 * and then builds a world matrix and renders each mesh with the shared effect's view and
 * projection.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
#endregion

namespace Velbevel
{
    public class ClumpHead
    {
        public Vector3 pos;
        public Vector3 head;
        public int headTick=0;
    }

    public class CubeClump
    {
        protected Blob3DPlayer player;        
        protected int StateTick=0;
        protected float drawScale;
        protected BasicEffect basicEffect;
        protected Model cubeModel;
        public float scale = 0f;
        public bool scaleLock=false;

        protected float tmpScale;
        protected GraphicsDevice device;
        public int destIndex=0;

        protected Random rand;
        public Vector3 rotDir;
        public int headTick = 0;

        public ParticleEngine1 particleEngine = null;
        public Vector3 pos = Vector3.Zero;
        public Vector3 rot = Vector3.Zero;
        public float vel = 0;
        public enum PlayState : int { Born, Live, Death };

        public Vector3 heading = Vector3.Zero;
        public Vector3 destination = Vector3.Zero;
        private  Matrix[] mModelTransforms;
        private  Matrix mWorldMatrix;
        public float headingTick = 10;

        public PlayState State = PlayState.Born;
        public bool hit = false;

        /// <summary>
        /// Random, device, effect, model, particle engine and player are reference objects, so the
        /// clump keeps and shares the caller's instances. The rotDir and headTick set here are
        /// drawn again by the Reset call at the end.
        /// </summary>
        public CubeClump(ref Random rand, ref GraphicsDevice device, ref BasicEffect aBasicEffect, ref Model aModel, ref ParticleEngine1 particleEngine, ref Blob3DPlayer aPlayer)
        {
            basicEffect = aBasicEffect;
            cubeModel = aModel;
            this.device = device;
            rotDir = Velbevel.XNAUtils.RandomVector3Float(rand, -1f, 1f);
            rotDir = rotDir/100;
            this.particleEngine = particleEngine;
            this.rand = rand;
            player = aPlayer;
            headTick = rand.Next(2500) + 2500;
            Reset();
        }

        public void SetHeadingIndex(int index)
        {
            this.destIndex=index;

        }

        public void SetScale(float scale)
        {
            this.scale = scale;
        }

        public void Reset() 
        {
            scaleLock = false;
            scale = 0f; 
            // drawScale is the target size, in [0.5, 2.5). scale restarts at 0 and Update grows it
            // toward this value, so a freshly reset clump swells into view.
            drawScale = (float)rand.NextDouble() * 2f + 0.5f;
            vel = (float)rand.NextDouble() * 0.5f + 0.1f;
            tmpScale= (float)rand.NextDouble()+0.5f;
            rotDir = Velbevel.XNAUtils.RandomVector3Float(rand, -1f, 1f);
            rotDir = rotDir/100;
            
            // Z is forced to 0 after the random position is picked, so every clump sits on the
            // same plane.
            pos = Velbevel.XNAUtils.RandomVector3Float(rand, -100, 100);
            pos.Z = 0;

            rot = new Vector3((float)rand.NextDouble(), (float)rand.NextDouble(), (float)rand.NextDouble());
            heading = Vector3.Zero;
            State = PlayState.Born;
            StateTick = 0; 
            headTick = rand.Next(2500) + 2500;
        }

        public void Update()
        {
            // scale grows by 0.01 per Update until it is no longer below drawScale, and the last
            // step can overshoot by under 0.01. For example, drawScale 1.0 takes about 100
            // updates, after which scaleLock stops the check until Reset clears it.
            if (!scaleLock)
            {
                if (scale < this.drawScale) scale += 0.01f;
                else scaleLock = true;
            }
            headTick--;
            rot += rotDir;
            switch (State)
            {
                case CubeClump.PlayState.Born:
                    // Born lasts exactly one Update. Live and Death are left unchanged here, so a
                    // clump stays Live until other code sets State.
                    State = PlayState.Live; 
                    break;
                case CubeClump.PlayState.Live:
                    break;
                case CubeClump.PlayState.Death:
                    break;
            }
        }

        public void Draw()
        {
            this.Update();
            
            if (hit)
            {
                // While hit is set, roughly one draw in ten emits a burst of 20 white particles
                // from the clump's position.
                if (rand.NextDouble() < 0.1)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        // A random whole degree is converted to radians. Translating by (0, r, 0)
                        // and then rotating about Z leaves the rotated offset in the translation
                        // row, so the negated M41..M43 give an XY-plane heading of length r, in
                        // [0, 1).
                        float R = rand.Next(360) * 0.017453292f;
                        Matrix hMat = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0, (float)rand.NextDouble(), 0));                        
                        hMat = Matrix.Multiply(hMat, Matrix.CreateRotationZ(R));
                        Color col = new Color(rand.Next(255), rand.Next(255), rand.Next(255));
                        // Each particle gets a speed in [0, 0.25) and a tick in [0, 49]. With tick
                        // 0, the particle expires on its first update without being drawn.
                        particleEngine.NewParticle(pos, new Vector3(-hMat.M41, -hMat.M42, -hMat.M43), (float)rand.NextDouble()*0.25f, rand.Next(50), Color.White);
                    }
                }
            }
            
            // The shared effect's World is saved here and written back after drawing, so this call
            // leaves it as it found it.
            Matrix orgBasicWorld = basicEffect.World;

            mModelTransforms = new Matrix[cubeModel.Bones.Count];
            // XNA multiplies row vectors, so the model is scaled first, then rotated about X, Y
            // and Z in that order, then moved to pos.
            mWorldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);            
            mWorldMatrix = Matrix.Multiply(mWorldMatrix, Matrix.CreateRotationX(rot.X));
            mWorldMatrix = Matrix.Multiply(mWorldMatrix, Matrix.CreateRotationY(rot.Y));
            mWorldMatrix = Matrix.Multiply(mWorldMatrix, Matrix.CreateRotationZ(rot.Z));
            mWorldMatrix = Matrix.Multiply(mWorldMatrix, Matrix.CreateTranslation(pos));
            
            cubeModel.CopyAbsoluteBoneTransformsTo(mModelTransforms);
            foreach (ModelMesh mesh in cubeModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Each mesh's absolute bone transform is applied before the clump's world
                    // matrix.
                    effect.World = (mModelTransforms[mesh.ParentBone.Index] * mWorldMatrix);
                    effect.View = basicEffect.View;
                    effect.Projection = basicEffect.Projection;
                }
                mesh.Draw();
            }
            basicEffect.World = orgBasicWorld;
        }
        
    }
}
