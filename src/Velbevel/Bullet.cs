/*
 * A single projectile that moves and expires inside draw rather than update. Each draw call
 * advances it by a velocity step turned by its Z angle, renders the model there and counts down
 * its life until it marks itself inactive. Inactive bullets stay allocated so PlayerBullets can
 * reuse them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Velbevel
{
	class Bullet : Blob3D
	{
		/// <summary>
		/// Frames of life left; draw decrements it and deactivates the bullet once it drops below
		/// zero, so a value of 100 gives 101 drawn frames.
		/// </summary>
		public int tick;
		public bool Active = false;

		public Bullet(ref Model model, ref BasicEffect basicEffect, Vector3 position, float angle, float velocity, ref System.Random rand)
		{
			this.rand = rand;
			pos = position;
			rot.Z = angle;

			vel = velocity;
			ModelX = model;
			this.basicEffect = basicEffect;
			tick = 100;
			scale = 10f;
			Active = true;
		}

		public override void update()
		{
		}

		public override void draw()
		{
			if (Active)
			{
				scale = 1f;
				// Translating by (0, vel, 0) and then rotating about Z leaves the rotated step in
				// the translation row; with vel 2 and rot.Z of π/2 the step is (-2, 0, 0).
				Matrix rotmx1 = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0, vel, 0));
				rotmx1 = Matrix.Multiply(rotmx1, Matrix.CreateRotationZ(rot.Z));
				pos.X += rotmx1.M41;
				pos.Y += rotmx1.M42;
				pos.Z += rotmx1.M43;

				modelTransforms = new Matrix[ModelX.Bones.Count];
				worldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);
				worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationX(rot.X));
				worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationY(rot.Y));
				worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationZ(rot.Z));

				for (int i = 0; i < 6; i++)
				{
					float angle = ((float)rand.NextDouble() * 40 - 20) * MathHelper.Pi / 180.0f;
					Matrix rotmx = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0, vel, 0));
					rotmx = Matrix.Multiply(rotmx, Matrix.CreateRotationZ(rot.Z + angle));
					Color c = new Color(rand.Next(255), rand.Next(255), rand.Next(255));
				}

				// Translation comes last so scale and rotations act about the model's own origin.
				worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateTranslation(pos));
				ModelX.CopyAbsoluteBoneTransformsTo(modelTransforms);
				foreach (ModelMesh mesh in ModelX.Meshes)
				{
					foreach (BasicEffect meshEffect in mesh.Effects)
					{
						meshEffect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
						meshEffect.View = basicEffect.View;
						meshEffect.Projection = basicEffect.Projection;
					}

					mesh.Draw();
				}

				tick--;
				if (tick < 0)
					Active = false;
			}
		}
	}
}
