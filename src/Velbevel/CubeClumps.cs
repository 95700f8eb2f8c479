/*
 * Steers a swarm of cubes that drift after eight wandering head points and, once a cube's own
 * countdown runs out, toward the player. The constructor scatters the heads and forty cubes on the
 * Z = 0 plane and gives each cube a head. Draw runs Update before drawing every cube, so one Draw
 * per frame both moves and renders the swarm. CollideWithClumps is a separate bounding-sphere
 * query for finding a cube touched by another model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Velbevel
{
	public class CubeClumps
	{
		BasicEffect basicEffect;
		Model CubeModel;
		protected GraphicsDevice device;
		public List<ClumpHead> ListClumpHead = new List<ClumpHead>();
		public Vector3 Pos = Vector3.Zero;
		public List<CubeClump> ListCubeClumps = new List<CubeClump>();
		public int NumClumps = 0;
		protected System.Random rand;
		private Vector3 Heading = new Vector3(20f, 20f, 0);
		protected Blob3DPlayer player;
		protected ParticleEngine1 particleEngine = null;

		public float rule1 = 0.001f;
		public float rule2 = 0.001f;
		public float rule3 = 0.001f;

		public string debugMessage = "Cube Clumps";

		public CubeClumps(ref GraphicsDevice device, BasicEffect aBasicEffect, ref Model aModel, ref Random rand, ref ParticleEngine1 particleEngine, ref Blob3DPlayer aPlayer)
		{
			basicEffect = aBasicEffect;
			CubeModel = aModel;
			this.device = device;
			this.particleEngine = particleEngine;

			Heading = new Vector3(0f, 0f, 0f);
			this.rand = rand;
			player = aPlayer;

			for (int i = 0; i < 8; i++)
			{
				ClumpHead head = new ClumpHead();
				head.pos = XNAUtils.RandomVector3Float(rand, -150, 150);
				head.pos.Z = 0;
				head.head = XNAUtils.RandomVector3Float(rand, -150, 150);
				head.head.Z = 0;
				ListClumpHead.Add(head);
			}

			for (int i = 0; i < 40; i++)
			{
				CubeClump cube = new CubeClump(ref rand, ref device, ref basicEffect, ref aModel, ref particleEngine, ref player);
				cube.pos = XNAUtils.RandomVector3Float(rand, -100, 100);
				cube.pos.Z = 0;
				cube.rot = new Vector3((float)rand.NextDouble(), (float)rand.NextDouble(), (float)rand.NextDouble());

				cube.heading = Vector3.Zero;

				// Each cube is handed a random index below ListClumpHead.Count, so it follows one
				// of the eight heads.
				cube.SetHeadingIndex(rand.Next(ListClumpHead.Count));
				ListCubeClumps.Add(cube);
			}
		}

		public void Draw()
		{
			Update();

			foreach (CubeClump c in ListCubeClumps)
			{
				c.Draw();
			}
		}

		public void Update()
		{
			foreach (ClumpHead head in ListClumpHead)
			{
				Vector3 dir = head.head - head.pos;
				dir.Normalize();
				// Heads creep 0.1 units per update toward their target; when headTick drops below
				// zero they pick a new target between -100 and 100 and wait up to 4999 updates
				// before the next change.
				head.pos = head.pos + dir * 0.1f;

				head.headTick--;
				if (head.headTick < 0)
				{
					head.headTick = rand.Next(5000);
					head.head = XNAUtils.RandomVector3Float(rand, -100, 100);
					head.head.Z = 0;
				}
			}

			debugMessage = "Count " + ListCubeClumps.Count;
			foreach (CubeClump c in ListCubeClumps)
			{
				Vector3 dir;

				// A cube whose headTick is zero or below leaves its head and homes on the player.
				if (c.headTick <= 0)
					dir = player.pos - c.pos;
				else
				{
					dir = ListClumpHead[c.destIndex].pos - c.pos;
				}
				dir.Normalize();

				Vector3 delta;

				// A cube only advances by vel along dir while it is Live and scaleLock is set;
				// otherwise it holds its place.
				if (c.State==CubeClump.PlayState.Live)
				{
					if (c.scaleLock == false)
						delta = c.pos;
					else
						delta = c.pos + dir * c.vel;
				}
				else
				{
					delta = c.pos;
				}

				CubeClump found = null;
				foreach (CubeClump c1 in ListCubeClumps)
				{
					if (c == c1)
						continue;

					// The overlap test uses current positions, not delta, with a radius of 2.5
					// times each cube's scale; only the first overlapping cube counts.
					if(XNAUtils.CollideSQRT(c.scale * 2.5f, c.pos, c1.scale * 2.5f, c1.pos))
					{
						found = c1;
						break;
					}
				}

				if (found == null)
				{
					c.hit = false;
					c.pos = delta;
				}
				else
				{
					c.hit = true;
					// An overlapping cube skips its move and backs 0.1 units away from the cube it
					// touches.
					c.pos -= Vector3.Normalize(found.pos - c.pos) * 0.1f;
				}
			}
		}

		public void RemoveClump(CubeClump c)
		{
			// Must not be called while Update is iterating ListCubeClumps, since removing from a
			// List inside foreach throws.
			ListCubeClumps.Remove(c);
		}

		public void Reset()
		{
			foreach (CubeClump c in ListCubeClumps)
			{
				c.Reset();
			}
		}

		/// <returns>Returns the Clump that this object collided with</returns>
		public CubeClump CollideWithClumps(ref Model m, Vector3 pos, float scale)
		{
			// Returns the first cube whose bounding sphere, scaled to 0.6 of its scale, meets the
			// sphere of m at pos and scale, or null when none do; both models need a
			// BoundingSphere in Tag.
			CubeClump ret = null;

			// Coarse check
			foreach (CubeClump o in ListCubeClumps)
			{
				Matrix sWorld = Matrix.CreateScale(scale) * Matrix.CreateTranslation(pos);
				Matrix oWorld = Matrix.CreateScale(o.scale * 0.6f) * Matrix.CreateTranslation(o.pos);
				if (CoarseCheck(m, sWorld, CubeModel, oWorld))
				{
					ret = o;
					break;
				}
			}
			return ret;
		}


		private bool CoarseCheck(Model model1, Matrix world1, Model model2, Matrix world2)
		{
			// Check the first model's bounding sphere against the second
			// model's bounding sphere.
			BoundingSphere sphere1 =
				(BoundingSphere)model1.Tag;
			BoundingSphere tSphere1 = XNAUtils.TransformBoundingSphere(sphere1, world1);

			BoundingSphere sphere2 =
				(BoundingSphere)model2.Tag;
			BoundingSphere tSphere2 = XNAUtils.TransformBoundingSphere(sphere2, world2);

			return tSphere1.Intersects(tSphere2);
		}
	}
}
