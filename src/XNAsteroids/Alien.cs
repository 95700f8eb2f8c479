/*
 * Alien runs one enemy: each update first grows it from scale 0 up to its type's drawScale while
 * it stays inactive, then moves it using the routine chosen by AlienType. Every movement routine
 * follows the same steps: pick a target, turn rot.Z toward it, ramp vel, move along the heading,
 * undo the move or react on a clump overlap, and emit trail particles. The draw routines pick the
 * model assigned for the type and build a world matrix from scale, the accumulated tumble spinPos
 * and pos. Hit sends the alien back to the grow-in state at a random spot. The enemy models and
 * cubeClumps are set from outside after construction: cubeClumps before update passes the grow-in
 * phase, and the models before draw runs.
 */
namespace XNAsteroids
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Velbevel;
	
	
	public class Alien : Blob3D
	{
		
		// virtual function overrides
		public override void update()
		{
			// Grow-in phase: scale rises 0.02 per update from the 0 set by the constructor or Hit,
			// so drawScale 1.0 takes about 50 updates and type 3's 4.0 about 200; the alien
			// neither moves nor counts as Active until it reaches full size.
			if (scale < drawScale)
			{
				scale += 0.02f;
				Active = false;
				return;
			}
			
			Active = true;
			// Only types with a case here move; any other value leaves the alien Active but still.
			switch (AlienType)
			{
				case 0:
					update0();
					break;
				case 1:
					update1();
					break;
				case 2:
					update2();
					break;
				case 3:
					update3();
					break;
				case 4:
					update4();
					break;
				case 13:
					update13();
					break;
			}
		}
		
		
		// update functions for each enemy type
		public Color explodeColour;
		/// <summary>
		/// False during grow-in and right after Hit; true once scale has reached drawScale.
		/// </summary>
		public bool Active;
		/// <summary>
		/// Points for this type, set in the constructor: 10, 20, 40, 80 or 160.
		/// </summary>
		public int Score = 0;
		/// <summary>
		/// Frame counter that draw uses to blink the alien while it grows in.
		/// </summary>
		protected int flickerFlag;
		/// <summary>
		/// Full size for this type; scale grows up to it and the grow-in checks in update and draw
		/// compare against it.
		/// </summary>
		protected float drawScale;
		
		/// <summary>
		/// Heading step in radians per update. Its sign flips each time rot.Z passes the target
		/// angle.
		/// </summary>
		private float rotZDir = 0.05f;  // assumes up = 0 rads
		
		/// <summary>
		/// Wanders between random points in the -100..100 square on the Z=0 plane, and respawns
		/// through Hit when it runs into a clump.
		/// </summary>
		public void update0()
		{
			// Arrival test: on reaching the destination it picks a new random point and drops back
			// to the starting speed 0.1.
			if (XNAUtils.CollideSQRT(1.0f, pos, 1.0f, destination))
			{
				destination = XNAUtils.RandomVector3Float(rand, -100.0f, 100.0f);
				destination.Z = 0.0f;
				vel = 0.1f;
			}
			
			float ang = XNAUtils.VectorToAngle(pos, destination);
			// Speed creeps up by the 0.001 step toward the 1.0 cap on every update until the next
			// arrival resets it.
			vel = XNAUtils.IncrementAndClamp(vel, 0.001f, 1.0f);
			
			// rotation over time
			rot.Z += rotZDir;
			
			// clamp it.
			if (rot.Z != ang)
			{
				// Sweep toward ang: when moving up, the heading climbs 0.05 per update until it
				// passes ang, then snaps to it and reverses. If ang lies behind the current sweep
				// direction, the snap happens at once. Example: rot.Z 0.50, ang 0.52, step +0.05
				// gives 0.55, which is above ang, so rot.Z becomes 0.52 and the step becomes
				// -0.05. The next update gives 0.47, which is below ang, so it snaps back. Once on
				// target the heading stays on ang.
				if (rotZDir > 0.0f)
				{
					if (rot.Z > ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
				else
				{
					if (rot.Z < ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
			}
			
			// Row-vector order (translate, then rotate) turns the local +Y step (0, vel) by rot.Z.
			// At rot.Z 0 the alien moves +vel in Y; at π/2 it moves -vel in X.
			Matrix trans = Matrix.Multiply(Matrix.Identity, 
                                           Matrix.CreateTranslation(0.0f, vel, 0.0f));
			trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z));
			
			// move
			oldPos = pos; 
			// Only X and Y change, so Z stays on the play plane. oldPos keeps the previous spot so
			// a blocked move can be undone.
			pos.X += trans.M41;
			pos.Y += trans.M42;
			
			bool hit = false;
			
			// collision test with blocks/clumps
			foreach (CubeClump cubic in cubeClumps.ListCubeClumps)
			{
				// Radius 4 for the alien against the clump's own scale. The first overlap restores
				// the old position and ends the scan.
				if (XNAUtils.CollideSQRT(4.0f, pos, cubic.scale, cubic.pos))
				{
					pos = oldPos;
					hit = true;
					break;
				}
			}
			
			if (hit == false) 
			{
				// Next(10) <= 1 matches 0 or 1, a 2-in-10 chance per update. The velocity is the
				// negated 0.5 step along a heading spread by ±20 degrees (converted with π/180),
				// so the particles stream out behind the alien.
				if (rand.Next(10) <= 1)
				{
					float ra = ((float)rand.NextDouble() * 40.0f - 20.0f) * 0.017453292f;
					trans = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0.0f, 
                                                0.5f, 0.0f));
					trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z + ra));
					particleEngine.NewParticle(pos, 
	                                           new Vector3(-trans.M41, -trans.M42, -trans.M43), 
                                               (float)rand.NextDouble() * 0.25f, 
                                               rand.Next(10) + 20, Color.Red);
				}
				
				// Tumble builds up only on updates where the move was not blocked.
				spinPos += spin;
			}
			else
			{
				// A clump hit destroys this type: it makes a 32-particle burst and Hit respawns it
				// elsewhere.
				particleEngine.NewParticleCircleRandomVel(32, pos, heading, 0.25f, 20, Color.Red);
				Hit();
			}
		}
		
		/// <summary>
		/// Like update0, but each arrival retargets the player's current position, so between
		/// arrivals it heads for where the player was.
		/// </summary>
		public void update1()
		{
			if (XNAUtils.CollideSQRT(1.0f, pos, 1.0f, destination))
			{
				destination = player.pos;
				destination.Z = 0.0f;
				vel = 0.1f;
			}
			
			float ang = XNAUtils.VectorToAngle(pos, destination);
			vel = XNAUtils.IncrementAndClamp(vel, 0.001f, 1.0f);
			
			// rotation over time
			rot.Z += rotZDir;
			
			// clamp it.
			if (rot.Z != ang)
			{
				if (rotZDir > 0.0f)
				{
					if (rot.Z > ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
				else
				{
					if (rot.Z < ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
			}
			
			Matrix trans = Matrix.Multiply(Matrix.Identity, 
                                           Matrix.CreateTranslation(0.0f, vel, 0.0f));
			trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z));
			
			// move
			oldPos = pos; 
			pos.X += trans.M41;
			pos.Y += trans.M42;
			
			bool hit = false;
			
			// collision test with blocks/clumps
			foreach (CubeClump cubic in cubeClumps.ListCubeClumps)
			{
				if (XNAUtils.CollideSQRT(4.0f, pos, cubic.scale, cubic.pos))
				{
					pos = oldPos;
					hit = true;
					break;
				}
			}
			
			if (hit == false)
			{
				// Values 0 to 2 give a 3-in-10 trail chance, in orange.
				if (rand.Next(10) <= 2)
				{
					float ra = ((float)rand.NextDouble() * 40.0f - 20.0f) * 0.017453292f;
					trans = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0.0f, 
                                            0.5f, 0.0f));
					trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z + ra));
					particleEngine.NewParticle(pos, 
	                                           new Vector3(-trans.M41, -trans.M42, -trans.M43), 
                                               (float)rand.NextDouble() * 0.25f, rand.Next(10) + 20, 
                                               new Color(255, 128, 0));
				}
				
				spinPos += spin;
			}
			else
			{
				particleEngine.NewParticleCircleRandomVel(32, pos, heading, 0.25f, 20, 
						                                  Color.Orange);
				Hit();
			}			
		}
		
		/// <summary>
		/// Turns toward the player's live position every update; destination only drives the speed
		/// reset on arrival. Clumps just block it and do not destroy it, and the trail runs whether
		/// or not it was blocked.
		/// </summary>
		public void update2()
		{
			// course correct when we reach our destination.
			if (XNAUtils.CollideSQRT(1.0f, pos, 1.0f, destination))
			{
				destination = player.pos;
				destination.Z = 0.0f;
				vel = 0.1f;
			}
			
			// Uses player.pos rather than destination, so the heading tracks the player
			// continuously.
			float ang = XNAUtils.VectorToAngle(pos, player.pos);
			vel = XNAUtils.IncrementAndClamp(vel, 0.001f, 1.0f);
			
			// rotation over time - when it hits it'll move around a bit
			rot.Z += rotZDir;
			
			// clamp it.
			if (rot.Z != ang)
			{
				if (rotZDir > 0.0f)
				{
					if (rot.Z > ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
				else
				{
					if (rot.Z < ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
			}
			
			Matrix trans = Matrix.Multiply(Matrix.Identity, 
                                           Matrix.CreateTranslation(0.0f, vel, 0.0f));
			trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z));
			
			// move
			oldPos = pos; 
			pos.X += trans.M41;
			pos.Y += trans.M42;
			
			// collision test with blocks/clumps
			foreach (CubeClump cubic in cubeClumps.ListCubeClumps)
			{
				if (XNAUtils.CollideSQRT(4.0f, pos, cubic.scale, cubic.pos))
				{
					pos = oldPos;
					break;
				}
			}
			
			// create trail
			if (rand.Next(10) <= 2)
			{
				float ra = ((float)rand.NextDouble() * 40.0f - 20.0f) * 0.017453292f;
				trans = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0.0f, 0.5f, 0.0f));
				trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z + ra));
				particleEngine.NewParticle(pos, new Vector3(-trans.M41, -trans.M42, -trans.M43), 
                                           (float)rand.NextDouble() * 0.25f, rand.Next(10) + 20, 
                                           new Color(255, 128, 0));
			}
			
			spinPos += spin;
		}		
		
		/// <summary>
		/// Large type that can launch a missile through OnFire13. It moves at a fixed 0.1, wears
		/// down the clumps it touches and leaves a dense lime trail.
		/// </summary>
		public void update3()
		{
			// A 1-in-1000 chance per update; nothing happens when no handler is attached.
			if (rand.Next(1000) == 0)
			{
				if (OnFire13 != null)
					OnFire13(this);    // missile!
			}
			
			// course correct when we reach our destination.
			if (XNAUtils.CollideSQRT(1.0f, pos, 1.0f, destination))
			{
				destination = player.pos;
				destination.Z = 0.0f;
				vel = 0.1f;
			}
			
			float ang = XNAUtils.VectorToAngle(pos, player.pos);
			vel = XNAUtils.IncrementAndClamp(vel, 0.001f, 1.0f);

			// Overrides the ramp just above, so this type always moves 0.1 per update.
			vel = 0.1f;
			
			// rotation over time - when it hits it'll move around a bit
			rot.Z += rotZDir;
			
			// clamp it.
			if (rot.Z != ang)
			{
				if (rotZDir > 0.0f)
				{
					if (rot.Z > ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
				else
				{
					if (rot.Z < ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
			}
			
			Matrix trans = Matrix.Multiply(Matrix.Identity, 
                                           Matrix.CreateTranslation(0.0f, vel, 0.0f));
			trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z));
			
			// move
			oldPos = pos; 
			pos.X += trans.M41;
			pos.Y += trans.M42;
			
			// collision test with blocks/clumps
			foreach (CubeClump cubic in cubeClumps.ListCubeClumps)
			{
				if (XNAUtils.CollideSQRT(4.0f, pos, cubic.scale, cubic.pos))
				{
					// Each touch shrinks the clump by 0.1. Once it is down to 0.4 or less, it
					// bursts into 16 white particles and the clump is reset.
					cubic.SetScale(cubic.scale - 0.1f);
					
					if (cubic.scale <= 0.4f)
					{
						// particle bang
						particleEngine.NewParticleCircleRandomVel(16, cubic.pos, 
	                                new Vector3(-trans.M41, -trans.M42, -trans.M43) , 1.0f, 50, 
                                    Color.White);
						cubic.Reset();
					}
					
					// The alien still gives up this move, so it pushes against the clump over
					// several updates.
					pos = oldPos;
					break;
				}
			}
			
			// create trail
			if (rand.Next(10) <= 5)
			{
				float ra = ((float)rand.NextDouble() * 40.0f - 20.0f) * 0.017453292f;
				trans = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0.0f, 0.5f, 0.0f));
				trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z + ra));
				particleEngine.NewParticle(pos, new Vector3(-trans.M41, -trans.M42, -trans.M43), 
                                           (float)rand.NextDouble() * 0.25f, rand.Next(20) + 40, 
                                           Color.Lime);
			}
						
			// Tumbles twice as fast as the other types.
			spinPos += (spin * 2.0f);
		}			
		
		public void update4()
		{
			
		}
		
		/// <summary>
		/// Heads straight for the player with no destination or arrival step. On every call it
		/// emits 10 red and 10 yellow particles with a 0..0.5 spread value and an integer argument
		/// of 0..9.
		/// </summary>
		public void update5()
		{
			// asteroid mania!!
			float ang = XNAUtils.VectorToAngle(pos, player.pos);
			vel = XNAUtils.IncrementAndClamp(vel, 0.001f, 1.0f);
			
			// rotation over time - when it hits it'll move around a bit
			rot.Z += rotZDir;
			
			// clamp it.
			if (rot.Z != ang)
			{
				if (rotZDir > 0.0f)
				{
					if (rot.Z > ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
				else
				{
					if (rot.Z < ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
			}
			
			Matrix trans = Matrix.Multiply(Matrix.Identity, 
                                           Matrix.CreateTranslation(0.0f, vel, 0.0f));
			trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z));
			
			// move
			oldPos = pos; 
			pos.X += trans.M41;
			pos.Y += trans.M42;
			
			// collision test with blocks/clumps
			foreach (CubeClump cubic in cubeClumps.ListCubeClumps)
			{
				if (XNAUtils.CollideSQRT(4.0f, pos, cubic.scale, cubic.pos))
				{
					pos = oldPos;
					break;
				}
			}
			
			// create trail
			for(int i=0; i<10; i++)
			{
				float ra = ((float)rand.NextDouble() * 40.0f - 20.0f) * 0.017453292f;
				trans = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0.0f, 0.5f, 0.0f));
				trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z + ra));
				particleEngine.NewParticle(pos, new Vector3(-trans.M41, -trans.M42, -trans.M43), 
                                           (float)rand.NextDouble() * 0.5f, rand.Next(10), 
                                           Color.Red);
				particleEngine.NewParticle(pos, new Vector3(-trans.M41, -trans.M42, -trans.M43), 
                                           (float)rand.NextDouble() * 0.5f, rand.Next(10), 
                                           Color.Yellow);
			}
		}
		
		/// <summary>
		/// OnFire13 is raised by update3 at random. OnRemove is raised by update13 on arrival or on
		/// clump contact. Both are checked for null before being raised.
		/// </summary>
		public event OnAlienEvt OnFire13;
		public event OnAlienEvt OnRemove;
		
		/// <summary>
		/// Homing type: destination follows the player every update and speed gains an extra 0.01
		/// per update on top of the ramp. It never undoes a move; it only asks subscribers to
		/// remove it.
		/// </summary>
		public void update13()
		{
			// course correct when we reach our destination.
			if (XNAUtils.CollideSQRT(1.0f, pos, 2.0f, destination))
			{
				destination = player.pos;
				destination.Z = 0.0f;
				vel = 0.1f;
				if (OnRemove != null)
					OnRemove(this);
			}
			
			float ang = XNAUtils.VectorToAngle(pos, player.pos);
			vel = XNAUtils.IncrementAndClamp(vel, 0.001f, 1.0f);
			vel += 0.01f;
			// Resetting the destination every update keeps the arrival test above aimed at the
			// player's current position.
			destination = player.pos;
			
			// rotation over time - when it hits it'll move around a bit
			rot.Z += rotZDir;
			
			// clamp it.
			if (rot.Z != ang)
			{
				if (rotZDir > 0.0f)
				{
					if (rot.Z > ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
				else
				{
					if (rot.Z < ang)
					{
						rot.Z = ang;
						rotZDir = -rotZDir;
					}
				}
			}
			
			Matrix trans = Matrix.Multiply(Matrix.Identity, 
                                           Matrix.CreateTranslation(0.0f, vel, 0.0f));
			trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z));
			
			// move
			oldPos = pos; 
			pos.X += trans.M41;
			pos.Y += trans.M42;
			
			// collision test with blocks/clumps
			foreach (CubeClump cubic in cubeClumps.ListCubeClumps)
			{
				// There is no rollback and no break here, so OnRemove fires once for each clump
				// overlapping this update, and the move still stands.
				if (XNAUtils.CollideSQRT(4.0f, pos, cubic.scale, cubic.pos))
				{
					if (OnRemove != null)
						OnRemove(this);
				}
			}
			
			// create trail
			if (rand.Next(10) <= 1)
			{
				float ra = ((float)rand.NextDouble() * 40.0f - 20.0f) * 0.017453292f;
				trans = Matrix.Multiply(Matrix.Identity, Matrix.CreateTranslation(0.0f, 0.5f, 0.0f));
				trans = Matrix.Multiply(trans, Matrix.CreateRotationZ(rot.Z + ra));
				particleEngine.NewParticle(pos, new Vector3(-trans.M41, -trans.M42, -trans.M43), 
                                           (float)rand.NextDouble() * 0.25f, rand.Next(20) + 40, 
                                           Color.Lime);
			}
						
			spinPos += (spin * 2.0f);			
		}
		
		// ship model
		public Model enemy1Model;
		/// <summary>
		/// One model per drawn type: draw0 to draw3 use enemy1Model to enemy4Model, and draw13 uses
		/// enemy5Model.
		/// </summary>
		public Model enemy2Model;
		public Model enemy3Model;
		public Model enemy4Model;
		public Model enemy5Model;
		/// <summary>
		/// Per-update tumble rates, random within ±0.05 rad on each axis, added into spinPos by the
		/// update routines.
		/// </summary>
		private Vector3 spin;
		private Vector3 spinPos;
		private Vector3 oldPos;
		
		/// <summary>
		/// Source of target positions for every type except 0.
		/// </summary>
		private Blob3DPlayer player;
		/// <summary>
		/// Starts null; update iterates its list after grow-in, so it must be assigned by then.
		/// </summary>
		public CubeClumps cubeClumps = null;
		
		public int AlienType;
		
		
		/// <summary>
		/// Copies the shared game objects into fields and starts at scale 0, so the alien begins in
		/// grow-in. The switch sets colour, full size, tumble, first target and score per type.
		/// Type 0 gets a random X/Y target; the others start aimed at the player's position at
		/// construction time.
		/// </summary>
		public Alien(ref Random rand, ref GraphicsDevice device, ref BasicEffect aBasicEffect, 
                     ref Model aModel, ref ParticleEngine1 particleEngine, ref Blob3DPlayer aPlayer, 
                     int aAlienType)
		{
			flickerFlag = 0;
			Active = false;
			
			this.basicEffect = aBasicEffect;
			this.ModelX = aModel;
			this.device = device;
			this.particleEngine = particleEngine;
			this.rand = rand;
			this.player = aPlayer;

			this.vel = 0.1f;
			this.AlienType = aAlienType;
			rot.Z = 0.0f;
			
			this.scale = 0.0f;
			
			// switch
			switch (AlienType)
			{
				case 0:
					explodeColour = Color.Red;
					drawScale = 1.0f;
					this.spinPos = Vector3.Zero;
					this.spin = XNAUtils.RandomVector3Float(rand, -0.05f, 0.05f);
					this.destination = XNAUtils.RandomVector3Float(rand, -100.0f, 100.0f);
					this.destination.Z = 0.0f;
					Score = 10;
					break;

				case 1:
					explodeColour = Color.Yellow;
					drawScale = 1.0f;
					this.spinPos = Vector3.Zero;
					this.spin = XNAUtils.RandomVector3Float(rand, -0.05f, 0.05f);
					this.destination = player.pos;
					Score = 20;
					break;
	
				case 2:
					explodeColour = Color.Red;
					drawScale = 1.0f;
					this.spinPos = Vector3.Zero;
					this.spin = XNAUtils.RandomVector3Float(rand, -0.05f, 0.05f);
					this.destination = player.pos;
					Score = 40;
					break;
													
				case 3:
					explodeColour = Color.Blue;
					drawScale = 4.0f;
					this.spinPos = Vector3.Zero;
					this.spin = XNAUtils.RandomVector3Float(rand, -0.05f, 0.05f);
					this.destination = player.pos;
					Score = 80;
					break;
					
				case 13:
					explodeColour = new Color(255, 128, 128);
					drawScale = 1.0f;
					this.spinPos = Vector3.Zero;
					this.spin = XNAUtils.RandomVector3Float(rand, -0.05f, 0.05f);
					this.destination = player.pos;
					Score = 160;
					break;	
			}
		}
		
		/// <summary>
		/// Scale first, then X, Y and Z tumble, then translation to pos: row-vector order, so the
		/// model spins about its own centre before being placed. The effect's World is saved and
		/// restored so this call leaves the shared effect as it was.
		/// </summary>
		public void draw0()
		{
			Matrix origEffectMatrix = basicEffect.World;
			
			// ship
			ModelX = enemy1Model;
			// Sized to the bone count of the model just chosen, because
			// CopyAbsoluteBoneTransformsTo fills one matrix per bone.
			modelTransforms = new Matrix[ModelX.Bones.Count];	
			worldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationX(spinPos.X));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationY(spinPos.Y));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationZ(spinPos.Z));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateTranslation(pos));
			
			ModelX.CopyAbsoluteBoneTransformsTo(modelTransforms);
			foreach (ModelMesh mesh in ModelX.Meshes)
			{
				foreach (BasicEffect beffect in mesh.Effects)
				{
					beffect.EnableDefaultLighting();
					// The bone's absolute transform is applied before the alien's world matrix, so
					// meshes keep their place inside the model. View and projection come from the
					// shared effect.
					beffect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
					beffect.View = basicEffect.View;
					beffect.Projection = basicEffect.Projection;
				}
				mesh.Draw();
			}
			
			basicEffect.World = origEffectMatrix;
		}
		
		public void draw1()
		{
			Matrix origEffectMatrix = basicEffect.World;
			
			// ship
			ModelX = enemy2Model;
			modelTransforms = new Matrix[ModelX.Bones.Count];	
			worldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationX(spinPos.X));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationY(spinPos.Y));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationZ(spinPos.Z));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateTranslation(pos));
			
			ModelX.CopyAbsoluteBoneTransformsTo(modelTransforms);
			foreach (ModelMesh mesh in ModelX.Meshes)
			{
				foreach (BasicEffect beffect in mesh.Effects)
				{
					beffect.EnableDefaultLighting();
					beffect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
					beffect.View = basicEffect.View;
					beffect.Projection = basicEffect.Projection;
				}
				mesh.Draw();
			}	
			
			basicEffect.World = origEffectMatrix;	
		}
		
		/// <summary>
		/// Same as draw0 but with Z tumble only, so this model spins flat in the play plane.
		/// </summary>
		public void draw2()
		{
			Matrix origEffectMatrix = basicEffect.World;
			
			// ship
			ModelX = enemy3Model;
			modelTransforms = new Matrix[ModelX.Bones.Count];	
			worldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationZ(spinPos.Z));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateTranslation(pos));
			
			ModelX.CopyAbsoluteBoneTransformsTo(modelTransforms);
			foreach (ModelMesh mesh in ModelX.Meshes)
			{
				foreach (BasicEffect beffect in mesh.Effects)
				{
					beffect.EnableDefaultLighting();
					beffect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
					beffect.View = basicEffect.View;
					beffect.Projection = basicEffect.Projection;
				}
				mesh.Draw();
			}
			
			basicEffect.World = origEffectMatrix;
		}
		
		public void draw3()
		{
			Matrix origEffectMatrix = basicEffect.World;
			
			// ship
			ModelX = enemy4Model;
			modelTransforms = new Matrix[ModelX.Bones.Count];	
			worldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationZ(spinPos.Z));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateTranslation(pos));
			
			ModelX.CopyAbsoluteBoneTransformsTo(modelTransforms);
			
			// Sets counter-clockwise back-face culling on the device for this model's meshes.
			device.RasterizerState = RasterizerState.CullCounterClockwise;
			
			foreach (ModelMesh mesh in ModelX.Meshes)
			{
				foreach (BasicEffect beffect in mesh.Effects)
				{
					beffect.EnableDefaultLighting();
					beffect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
					beffect.View = basicEffect.View;
					beffect.Projection = basicEffect.Projection;
				}
				mesh.Draw();
			}
			
			device.RasterizerState = RasterizerState.CullCounterClockwise;
			basicEffect.World = origEffectMatrix;	
		}	
		
		public void draw13()
		{
			Matrix origEffectMatrix = basicEffect.World;
			
			// ship
			ModelX = enemy5Model;
			modelTransforms = new Matrix[ModelX.Bones.Count];	
			worldMatrix = Matrix.Multiply(Matrix.CreateScale(scale), Matrix.Identity);
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateRotationZ(spinPos.Z));
			worldMatrix = Matrix.Multiply(worldMatrix, Matrix.CreateTranslation(pos));
			
			ModelX.CopyAbsoluteBoneTransformsTo(modelTransforms);
			
			device.RasterizerState = RasterizerState.CullCounterClockwise;
			
			foreach (ModelMesh mesh in ModelX.Meshes)
			{
				foreach (BasicEffect beffect in mesh.Effects)
				{
					beffect.EnableDefaultLighting();
					beffect.World = modelTransforms[mesh.ParentBone.Index] * worldMatrix;
					beffect.View = basicEffect.View;
					beffect.Projection = basicEffect.Projection;
				}
				mesh.Draw();
			}
			
			device.RasterizerState = RasterizerState.CullCounterClockwise;
			basicEffect.World = origEffectMatrix;	
		}			
		
		// virtual function overrides
		public override void draw()
		{
			// During grow-in the counter cycles through 1 to 5: the alien draws only at 1 and is
			// hidden at 2 to 5, after which the counter resets to 0. That gives one visible frame
			// in five. At full size it draws every frame.
			bool draw = true;
			
			if (scale < drawScale)
			{
				flickerFlag++;
				if (flickerFlag < 2)
				{
					draw = true;
				}
				else
				{
					draw = false;
				}
		
				if (flickerFlag > 4)
				{
					flickerFlag = 0;
				}
			}
			
			if (draw)
			{
				switch (AlienType)
				{
					case 0:
						draw0();
						break;
						
					case 1:
						draw1();
						break;	
						
					case 2:
						draw2();
						break;	
													
					case 3:
						draw3();
						break;	
						
					case 13:
						draw13();
						break;	
				}
			}
		}
		
		/// <summary>
		/// Respawn: inactive with scale 0 so it grows in and blinks again, back to speed 0.1, and
		/// moved to a random X/Y in -100..100 on Z 0. destination and heading are left as they
		/// were.
		/// </summary>
		public void Hit()
		{
			Active = false;
			flickerFlag = 0;
			scale = 0.0f;
			vel = 0.1f;
			pos = XNAUtils.RandomVector3Float(rand, -100.0f, 100.0f);
			pos.Z = 0.0f;
		}
	}
}
