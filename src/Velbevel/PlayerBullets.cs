/*
 * Pools the player's bullets: NewBullet reuses the first inactive Bullet or appends a new one, and
 * Update draws every bullet, which also moves and ages them. The list only grows.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Velbevel
{
	class PlayerBullets
	{
		private const int MAX_BULLET_TICK = 4;
		protected BasicEffect basicEffect;
		protected Model model;
		protected GraphicsDeviceManager graphics;
		public List<Bullet> ListBullet = new List<Bullet>();
		private System.Random rand;
		public ParticleEngine1 particleEngine = null;
		public int bulletTick = 0;

		public PlayerBullets(ref GraphicsDeviceManager graphics, ref BasicEffect basicEffect, ref Model model, ref System.Random rand)
		{
			this.basicEffect = basicEffect;
			this.model = model;
			this.graphics = graphics;
			this.rand = rand;
		}

		public void Update()
		{
			// bulletTick gates firing: NewBullet only shoots below zero and resets it to 4, so
			// five Update calls must pass between shots.
			bulletTick--;
			// Bullets are drawn with additive blending, then opaque blending is restored.
			graphics.GraphicsDevice.BlendState = BlendState.Additive;

			foreach (Bullet b in ListBullet)
			{
				b.draw();
			}
            graphics.GraphicsDevice.BlendState = BlendState.Opaque;
		}

		public void NewBullet(Vector3 Position, float Angle, float Velocity)
		{
			if (bulletTick < 0)
			{
				bulletTick = MAX_BULLET_TICK;
				Bullet newbullet = null;
				foreach (Bullet b in ListBullet)
				{
					if (b.Active == false)
					{
						newbullet = b;
						break;
					}
				}
				if (newbullet == null)
				{
					newbullet = new Bullet(ref model, ref basicEffect, Position, Angle, 2, ref rand);
					newbullet.particleEngine = particleEngine;
					ListBullet.Add(newbullet);
				}
				else
				{
					// A reused bullet gets the same position, angle, speed 2 and 100-tick life as
					// a newly built one.
					newbullet.pos = Position;
					newbullet.rot.Z = Angle;

					newbullet.vel = 2;
					newbullet.tick = 100;
					newbullet.Active = true;
				}
			}
		}
	}
}
