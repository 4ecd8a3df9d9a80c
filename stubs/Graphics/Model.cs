// Stand-in for XNA Game Studio 3.1's Model and its mesh, part, bone and collection types. Every model
// is the same placeholder: one mesh with one part and one bone (identity transform) whose effect is a
// BasicEffect; Draw does nothing. Setting a part's Effect updates the mesh's Effects, as in 3.1. Leaves
// out vertex/index data, bounding spheres, names, tags, bone hierarchies and CopyBoneTransformsTo.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A placeholder model: one bone and one mesh with one part.</summary>
    public class Model
    {
        private readonly ModelBoneCollection bones;
        private readonly ModelMeshCollection meshes;

        internal Model()
        {
            ModelBone bone = new ModelBone(0);
            bones = new ModelBoneCollection(new List<ModelBone> { bone });
            meshes = new ModelMeshCollection(new List<ModelMesh> { new ModelMesh(bone, new BasicEffect(null, null)) });
        }

        public ModelBoneCollection Bones
        {
            get { return bones; }
        }

        public ModelMeshCollection Meshes
        {
            get { return meshes; }
        }

        /// <summary>Every bone's absolute transform is the identity.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < bones.Count; i++)
            {
                destinationBoneTransforms[i] = Matrix.Identity;
            }
        }
    }

    /// <summary>A bone of a model.</summary>
    public class ModelBone
    {
        private readonly int index;

        internal ModelBone(int index)
        {
            this.index = index;
        }

        public int Index
        {
            get { return index; }
        }
    }

    /// <summary>A mesh: parts drawn with effects, placed by a parent bone.</summary>
    public class ModelMesh
    {
        private readonly ModelBone parentBone;
        private readonly ModelMeshPartCollection meshParts;
        private readonly List<Effect> effects = new List<Effect>();
        private readonly ModelEffectCollection effectCollection;

        internal ModelMesh(ModelBone parentBone, Effect effect)
        {
            this.parentBone = parentBone;
            effectCollection = new ModelEffectCollection(effects);
            meshParts = new ModelMeshPartCollection(new List<ModelMeshPart> { new ModelMeshPart(this, effect) });
            RefreshEffects();
        }

        public ModelBone ParentBone
        {
            get { return parentBone; }
        }

        public ModelMeshPartCollection MeshParts
        {
            get { return meshParts; }
        }

        /// <summary>The distinct effects of the parts.</summary>
        public ModelEffectCollection Effects
        {
            get { return effectCollection; }
        }

        public void Draw()
        {
        }

        /// <summary>Rebuilds Effects from the parts' effects.</summary>
        internal void RefreshEffects()
        {
            effects.Clear();
            foreach (ModelMeshPart part in meshParts)
            {
                if (part.Effect != null && !effects.Contains(part.Effect))
                {
                    effects.Add(part.Effect);
                }
            }
        }
    }

    /// <summary>A part of a mesh, drawn with one effect.</summary>
    public class ModelMeshPart
    {
        private readonly ModelMesh mesh;
        private Effect effect;

        internal ModelMeshPart(ModelMesh mesh, Effect effect)
        {
            this.mesh = mesh;
            this.effect = effect;
        }

        public Effect Effect
        {
            get { return effect; }
            set
            {
                effect = value;
                mesh.RefreshEffects();
            }
        }
    }

    public class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list)
            : base(list)
        {
        }
    }

    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list)
            : base(list)
        {
        }
    }

    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list)
            : base(list)
        {
        }
    }

    /// <summary>A live view of a mesh's effects.</summary>
    public class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> list)
            : base(list)
        {
        }
    }
}
