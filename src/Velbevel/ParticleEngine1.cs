/*
 * Runs two separate particle pools: point particles in a growable list, and line particles
 * recycled between two linked lists holding 8000 entries in all. Callers add particles one at a
 * time or in evenly spaced rings, then call Draw or DrawParticleLine each frame. Those draw
 * methods also step every particle by one Update, so drawing is what advances and expires
 * particles. A particle expires once its tick drops below zero. Expired point particles are
 * dropped from the list, and expired line particles move to the inactive pool for reuse.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
#endregion

namespace Velbevel
{

    /// <summary>
    /// heading is not normalised, so its length scales both the per-update step and, for lines, the
    /// drawn streak.
    /// </summary>
    public class Particle
    {
        public float Length;
        public float Velocity;
        public int Tick;
        public Vector3 pos = Vector3.Zero;
        public Vector3 heading = Vector3.Zero;
        public Color colour;
        public bool Active = false;

        public Particle(Vector3 position, Vector3 heading, float Velocity, int tick, Color col)
        {
            Length = 1;
            pos = position;
            this.heading = heading;
            this.Velocity = Velocity;
            this.Tick = tick;
            this.colour = col;
            this.Active = true;
        }

        public void Update()
        {
            pos += (heading*Velocity);
            // Velocity has no floor, so once it passes zero the particle moves back along its
            // heading. For example, Velocity 0.05 moves forward for about five updates and then
            // reverses.
            Velocity -= 0.01f;
            colour = XNAUtils.FadeColour(colour, 0.01f);
            // A particle with tick N stays active through N updates and goes inactive on update
            // N+1, when Tick becomes -1.
            Tick--;
            if (Tick < 0) this.Active = false;
        }

    }


    public class ParticleEngine1
    {
        private Random rand = new Random();
        public List<Particle> mListParticle = new List<Particle>();
        public List<Particle> mListParticleLine = new List<Particle>();

        int mNumStars;
        float mMaxX;
        float mMaxY;
        float mMaxZ;
        float mMaxVel;
        VertexPositionColorTexture[] vertices;
        float[] vel;

        GraphicsDevice device;

        BasicEffect basicEffect;

        private LinkedList<Particle> activeParticles = new LinkedList<Particle>();
        private LinkedList<Particle> inActiveParticles = new LinkedList<Particle>();

        private VertexPositionColorTexture[] particleVertices = new VertexPositionColorTexture[8000];
        private VertexPositionColorTexture[] particleLineVertices = new VertexPositionColorTexture[8000*2];
        /// <summary>
        /// circPoints[i] is the unit vector at i degrees in the XY plane, used as ring headings.
        /// </summary>
        private Vector3[] circPoints=new Vector3[360];

        public ParticleEngine1(GraphicsDevice device)
        {
            // The 8000 pool particles start in the active list with tick 0. The first
            // DrawParticleLine call takes them to tick -1 and moves them all to the inactive list,
            // and only after that can AddParticleLine find a free node.
            for (int i = 0; i < 8000; i++)
            {
                Particle newP = new Particle(Vector3.Zero, Vector3.Zero, 0, 0, Color.Black);
                activeParticles.AddLast(new LinkedListNode<Particle>(newP));
            }
            for (int i = 0; i < 360; i++)
            {
                circPoints[i].X = (float)Math.Cos(((float)i / 180) * Math.PI);
                circPoints[i].Y = (float)Math.Sin(((float)i / 180) * Math.PI);
            }
            
            this.device = device;
            basicEffect = new BasicEffect(device);
        }

        public void NewParticleCircle(int num, Vector3 position, Vector3 heading, float Velocity, int tick, Color col)
        {
            for (int i = 0; i < num; i++)
            {
                // Ring headings step by 360/num whole degrees, so num 12 uses 0, 30, ..., 330.
                // With num 7 the step is 51, ending at 306, and any num above 360 gives step 0.
                // num 0 or less adds nothing.
                AddParticle(position, circPoints[(360/num) * i], Velocity, tick, col);
            }
        }

        public void NewParticleCircleRandomVelLine(int num, Vector3 position, Vector3 heading, float Velocity, float length, int tick, Color col)
        {
            for (int i = 0; i < num; i++)
            {
                // Each line's speed is Velocity times a random factor in [0.5, 1.5).
                AddParticleLine(position, circPoints[(360 / num) * i], ((float)rand.NextDouble()+0.5f) * Velocity, length, tick, col);
            }
        }
        
        public void NewParticleCircleRandomVel(int num, Vector3 position, Vector3 heading, float Velocity, int tick, Color col)
        {
            for (int i = 0; i < num; i++)
            {
                // Speeds here fall in [0, Velocity).
                AddParticle(position, circPoints[(360 / num) * i], (float)rand.NextDouble()*Velocity, tick, col);
            }
        }

        public void AddParticle(Vector3 position, Vector3 heading, float Velocity, int tick, Color col)
        {
            // Point particles are capped at 8000, and any request beyond that is ignored.
            if (mListParticle.Count < 8000)
            {
                Particle newP = new Particle(position, heading, Velocity, tick, col);
                mListParticle.Add(newP);
            }
        }

        public void AddParticleLine(Vector3 position, Vector3 heading, float Velocity, float length, int tick, Color col)
        {
            // Takes the last inactive node and overwrites every field of its particle. If the pool
            // is empty, the request is ignored.
            if (inActiveParticles.Count > 0)
            {
                LinkedListNode<Particle> node = inActiveParticles.Last;
                Particle newP=node.Value;
                newP.pos = position;
                newP.heading=heading;
                newP.Velocity = Velocity;
                newP.Tick=tick;
                newP.colour = col;
                newP.Active=true;
                newP.Length = length;
                inActiveParticles.RemoveLast();
                activeParticles.AddLast(newP);
            }
        }

        public void DrawParticleLine(Matrix viewMatrix, Matrix projectionMatrix)
        {
            basicEffect.LightingEnabled = false;
            basicEffect.VertexColorEnabled = true;
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;
            int c = 0;
            // Survivors become two vertices: a head at pos and a tail at pos minus heading times
            // Length. Expired nodes are unlinked and appended to the inactive pool. Next is read
            // before Remove, because Remove detaches the node.
            LinkedListNode<Particle> node = this.activeParticles.First;
                        
            while (node!=null)
            {
                Particle p = node.Value;
                p.Update();
                if (p.Active)
                {
                    particleLineVertices[c].Position = p.pos;
                    particleLineVertices[c].Color = p.colour;
                    c++;
                    particleLineVertices[c].Position = p.pos - (p.heading * p.Length);
                    particleLineVertices[c].Color = p.colour;
                    c++;
                    node = node.Next;
                }
                else
                {
                    LinkedListNode<Particle> nextNode = node.Next;
                    activeParticles.Remove(node);
                    inActiveParticles.AddLast(node);
                    node = nextNode;
                }
            }
            if (c>0)
            {
                basicEffect.CurrentTechnique.Passes[0].Apply();
                // c counts vertices, so c / 2 is the number of line segments.
                device.DrawUserPrimitives(PrimitiveType.LineList, particleLineVertices, 0, c / 2);
            } 
        }

        public void NewParticle(Vector3 position, Vector3 heading, float Velocity, int tick, Color col)
        {
            AddParticle(position, heading, Velocity, tick, col);
        }

        public void Draw(Matrix viewMatrix, Matrix projectionMatrix)
        {
            basicEffect.LightingEnabled = false;
            basicEffect.VertexColorEnabled = true;
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;
            // The array is sized before expired particles are removed, so only the first i entries
            // are drawn.
            vertices = new VertexPositionColorTexture[mListParticle.Count];
            int i=0;
            // i advances only past active particles. RemoveAt shifts the next particle into slot
            // i, so the vertices stay packed in list order.
            while (i<mListParticle.Count)
            {
                mListParticle[i].Update();
                if (mListParticle[i].Active)
                {
                    vertices[i].Position = mListParticle[i].pos;
                    vertices[i].TextureCoordinate = Vector2.One;
                    vertices[i].Color = mListParticle[i].colour;
                    i++;
                } 
                else mListParticle.RemoveAt(i); 
            }
            basicEffect.CurrentTechnique.Passes[0].Apply();
            if (i>0) device.DrawUserPrimitives(PrimitiveType.PointList, vertices, 0, i);
        }
    }
}
