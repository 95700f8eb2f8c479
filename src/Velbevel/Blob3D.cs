/*
 * Holds the shared state of a 3D game object: position, rotation, speed, scale and radius as
 * public fields, plus model, effect and device references for subclasses, leaving per-frame update
 * and draw to them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Velbevel
{
    public abstract class Blob3D
    {
       
        public ParticleEngine1 particleEngine = null;
        
       
        public Vector3 pos = Vector3.Zero;
       
        public Vector3 rot = Vector3.Zero;
        public Vector3 rotDir = Vector3.Zero;

         public float vel = 0;
        public Vector3 heading = Vector3.Zero;
       
        public Vector3 destination = Vector3.Zero;
         public float scale = 1;
        public float radius = 1;

        /// <summary>
        /// Filled with a model's absolute bone transforms before its meshes are drawn.
        /// </summary>
        protected Matrix[] modelTransforms;
        protected BasicEffect basicEffect;
        protected Model ModelX;
        protected GraphicsDevice device;
        protected Matrix worldMatrix;
       
       
        protected Random rand = new Random();

       
        public abstract void update();
        
        public abstract void draw();

    }
}
