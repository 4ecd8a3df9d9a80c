// Stand-in for XNA Game Studio 3.1's Effect, BasicEffect, EffectPool and the parameter, technique and
// pass types. There are no shaders: an effect hands out a parameter or technique for any name asked
// (made on first request and kept), every technique has one pass, and SetValue, Begin, End and
// CommitChanges do nothing. Leaves out compiling, annotations, parameter reads, semantics, effect pools'
// sharing and BasicEffect's lights, fog, textures and the other material settings.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>An effect without shaders.</summary>
    public class Effect
    {
        private readonly EffectParameterCollection parameters = new EffectParameterCollection();
        private readonly EffectTechniqueCollection techniques = new EffectTechniqueCollection();
        internal Effect(GraphicsDevice graphicsDevice)
        {
            CurrentTechnique = new EffectTechnique();
        }

        public EffectParameterCollection Parameters
        {
            get { return parameters; }
        }

        public EffectTechniqueCollection Techniques
        {
            get { return techniques; }
        }

        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public void CommitChanges()
        {
        }

        /// <summary>A new effect of the same (empty) kind, with its own parameters and techniques.</summary>
        public Effect Clone(GraphicsDevice device)
        {
            return new Effect(device);
        }
    }

    /// <summary>Unused pool type; BasicEffect's constructor takes one (null).</summary>
    public class EffectPool
    {
    }

    /// <summary>The built-in effect that model meshes use; its settings are only stored.</summary>
    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(device)
        {
        }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Vector3 DiffuseColor { get; set; }

        public Vector3 SpecularColor { get; set; }

        public bool LightingEnabled { get; set; }

        public bool PreferPerPixelLighting { get; set; }

        public bool VertexColorEnabled { get; set; }

        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
        }
    }

    /// <summary>A named effect parameter; setting it does nothing.</summary>
    public class EffectParameter
    {
        internal EffectParameter()
        {
        }

        public void SetValue(bool value)
        {
        }

        public void SetValue(int value)
        {
        }

        public void SetValue(float value)
        {
        }

        public void SetValue(float[] value)
        {
        }

        public void SetValue(Vector2 value)
        {
        }

        public void SetValue(Vector2[] value)
        {
        }

        public void SetValue(Vector3 value)
        {
        }

        public void SetValue(Vector4 value)
        {
        }

        public void SetValue(Matrix value)
        {
        }

        public void SetValue(Texture value)
        {
        }
    }

    /// <summary>An effect's parameters by name; any name gives a parameter.</summary>
    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection()
        {
        }

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!parameters.TryGetValue(name, out parameter))
                {
                    parameter = new EffectParameter();
                    parameters.Add(name, parameter);
                }
                return parameter;
            }
        }
    }

    /// <summary>A technique with one pass.</summary>
    public class EffectTechnique
    {
        private readonly EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique()
        {
        }

        public EffectPassCollection Passes
        {
            get { return passes; }
        }
    }

    /// <summary>An effect's techniques by name; any name gives a technique.</summary>
    public class EffectTechniqueCollection
    {
        private readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        internal EffectTechniqueCollection()
        {
        }

        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique;
                if (!techniques.TryGetValue(name, out technique))
                {
                    technique = new EffectTechnique();
                    techniques.Add(name, technique);
                }
                return technique;
            }
        }
    }

    /// <summary>A pass; Begin and End do nothing.</summary>
    public class EffectPass
    {
        internal EffectPass()
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    /// <summary>A technique's passes (always one).</summary>
    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly List<EffectPass> passes = new List<EffectPass>();

        internal EffectPassCollection()
        {
            passes.Add(new EffectPass());
        }

        public EffectPass this[int index]
        {
            get { return passes[index]; }
        }

        public IEnumerator<EffectPass> GetEnumerator()
        {
            return passes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
