/*
 * Keeps stars as vertex pairs, each pair a line from a head to a tail 4 units further along Z.
 * Draw moves heads toward lower Z, rebuilds tails from heads and renders the lines. MovePointsVel
 * shifts vertices by their own speeds with X/Y wrap-around, and MovePoints shifts them uniformly
 * without it. DrawPoints renders the same vertices as dots without moving them.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Velbevel
{
	class Star
	{
		public Vector3 pos = Vector3.Zero;
        public float vel;
	}		

	class Starfield
	{
		private Random rand = new Random();
		int mNumStars;
		float mMaxX;
		float mMaxY;
		float mMaxZ;
		float mMaxVel;

		VertexPositionColor[] vertices;
		float[] vel;
		GraphicsDevice device;

		BasicEffect basicEffect;
		Matrix view;
		Matrix projection;


		public Starfield(ref GraphicsDevice device, int NumStars, float MaxX, float MaxY, float MaxZ, float MaxVel)
		{
            this.device = device;
            basicEffect = new BasicEffect(device);

			mNumStars = NumStars;
			mMaxX = MaxX;
			mMaxY = MaxY;
			mMaxZ = MaxZ;
			mMaxVel = MaxVel;            

			InitStars();
		}

		private void InitStars()
		{
			vertices = new VertexPositionColor[mNumStars];
			vel = new float[mNumStars];
			for (int i = 0; i < mNumStars; i++)
			{
				vel[i] = (float)rand.NextDouble() * mMaxVel;
				// Each vertex gets its own speed in [0, MaxVel), X in [-MaxX/2, MaxX/2), Y in
				// [-MaxY/2, MaxY/2) and Z in [0, MaxZ). For example, MaxX 200 gives X in [-100,
				// 100).
				vertices[i] = new VertexPositionColor(new Vector3((float)rand.NextDouble() * mMaxX - mMaxX / 2.0f, (float)rand.NextDouble() * mMaxY - mMaxY / 2.0f, (float)rand.NextDouble() * mMaxZ), Color.White);
			}            
		}

		public void Draw(Matrix viewMatrix, Matrix projectionMatrix)
		{
			basicEffect.View = viewMatrix;
			basicEffect.Projection = projectionMatrix;			
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Even indices are heads, and each tail at i+1 is rebuilt from its head, so the
                // tail's stored speed is not used here. This update sits inside the pass loop, so
                // it runs once per effect pass.
                for (int i = 0; i < this.mNumStars; i+=2)
                {
                    vertices[i].Position.Z -= (vel[i]);

                    vertices[i + 1].Position.X = vertices[i].Position.X;
                    vertices[i + 1].Position.Y = vertices[i].Position.Y;
                    vertices[i + 1].Position.Z = vertices[i].Position.Z + (4);

                    // A head above Z 100 respawns at a random depth in [0, MaxZ), keeping its X
                    // and Y, and its tail is rebuilt to match.
                    if (vertices[i].Position.Z > 100)
                    {
                        vertices[i].Position.Z = (float)rand.NextDouble() * mMaxZ;
                        vertices[i + 1].Position.X = vertices[i].Position.X;
                        vertices[i + 1].Position.Y = vertices[i].Position.Y;
                        vertices[i + 1].Position.Z = vertices[i].Position.Z + (4);
                    }
                    vertices[i].Color = Color.White;
                    vertices[i + 1].Color = vertices[i].Color;
                }
                device.DrawUserPrimitives(PrimitiveType.LineList, vertices, 0, this.mNumStars / 2);
            }
		}

        public void MovePointsVel(Vector3 offset)
        {
            for (int i = 0; i < mNumStars; i++)
            {
                // Each vertex moves by offset times its own speed, so a head and its tail can
                // drift apart until the next Draw copies the head's X and Y to the tail.
                vertices[i].Position += vel[i]*(offset);
                // Leaving one X or Y edge snaps the coordinate to the opposite edge: with MaxX
                // 200, X -101 becomes 100. Z is not wrapped.
                if (vertices[i].Position.X < -mMaxX / 2.0f) vertices[i].Position.X = mMaxX / 2.0f;
                else if (vertices[i].Position.X > mMaxX / 2.0f) vertices[i].Position.X = -mMaxX / 2.0f;
                if (vertices[i].Position.Y < -mMaxY / 2.0f) vertices[i].Position.Y = mMaxY / 2.0f;
                else if (vertices[i].Position.Y > mMaxY / 2.0f) vertices[i].Position.Y = -mMaxY / 2.0f;
            }
        }

        public void MovePoints(Vector3 offset)
        {
            for (int i = 0; i < mNumStars; i++) vertices[i].Position += offset;
        }

        public void DrawPoints(Matrix viewMatrix, Matrix projectionMatrix)
        {
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;
            basicEffect.CurrentTechnique.Passes[0].Apply();
            // One point per vertex, so every head and tail is drawn.
            device.DrawUserPrimitives(PrimitiveType.PointList, vertices, 0, this.mNumStars);
        }
	}
}
