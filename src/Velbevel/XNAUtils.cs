using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Velbevel
{
    /// <summary>
    /// Shared maths and content helpers. Angles follow the game's forward step: a translation of
    /// (0, v, 0) rotated about Z, so 0 radians points up (+Y).
    /// </summary>
    public static class XNAUtils
    {
        /// <summary>
        /// Loads the model, fills transforms with its absolute bone transforms and stores in Tag
        /// one BoundingSphere that encloses every mesh, each placed by its bone.
        /// </summary>
        public static Model LoadModelWithBoundingSphere(ref Matrix[] transforms, string asset, ContentManager content)
        {
            Model model = content.Load<Model>(asset);
            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            BoundingSphere sphere = new BoundingSphere();
            bool first = true;
            foreach (ModelMesh mesh in model.Meshes)
            {
                BoundingSphere meshSphere = mesh.BoundingSphere.Transform(transforms[mesh.ParentBone.Index]);
                sphere = first ? meshSphere : BoundingSphere.CreateMerged(sphere, meshSphere);
                first = false;
            }
            model.Tag = sphere;
            return model;
        }

        /// <summary>
        /// Moves the centre by the matrix and scales the radius by its largest axis scale.
        /// </summary>
        public static BoundingSphere TransformBoundingSphere(BoundingSphere sphere, Matrix transform)
        {
            return sphere.Transform(transform);
        }

        /// <summary>
        /// The Z rotation whose forward step points from 'from' towards 'to'.
        /// </summary>
        public static float VectorToAngle(Vector3 from, Vector3 to)
        {
            return (float)Math.Atan2(-(to.X - from.X), to.Y - from.Y);
        }

        public static Vector3 RandomVector3Float(Random rand, float min, float max)
        {
            float range = max - min;
            return new Vector3(min + (float)rand.NextDouble() * range, min + (float)rand.NextDouble() * range,
                min + (float)rand.NextDouble() * range);
        }

        /// <summary>
        /// True when the centres are closer than the sum of the radii.
        /// </summary>
        public static bool CollideSQRT(float radius1, Vector3 pos1, float radius2, Vector3 pos2)
        {
            return Vector3.Distance(pos1, pos2) < radius1 + radius2;
        }

        /// <summary>
        /// Lowers R, G and B by amount of full brightness each, stopping at 0; alpha is kept.
        /// </summary>
        public static Color FadeColour(Color colour, float amount)
        {
            Vector4 c = colour.ToVector4();
            return new Color(Math.Max(c.X - amount, 0), Math.Max(c.Y - amount, 0), Math.Max(c.Z - amount, 0), c.W);
        }

        /// <summary>
        /// Adds increment and clamps at max, unless value was already above max: such a value is
        /// not pulled back.
        /// </summary>
        public static float IncrementAndClamp(float value, float increment, float max)
        {
            float result = value + increment;
            if (value <= max && result > max)
                result = max;
            return result;
        }
    }
}
