using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using XForm = Microsoft.Xna.Framework.Matrix;

namespace Galaxy.Common.Assets.Imports
{
    /// <summary>
    /// Wraps a ModelBone so the hierarchy can be pruned and flattened before bones are written.
    /// </summary>
    public class ImportData_Node
    {
        public ModelBone node_xna;
        public ImportData_Node node_parent;
        public List<ImportData_Node> node_children;
        public XForm node_transform;

        bool mesh_branch;
        /// <summary>
        /// Setting the flag, true or false, pushes the value down the whole subtree.
        /// </summary>
        public bool IsMeshBranch {
            get
            {
                return mesh_branch;
            }
            set
            {
                mesh_branch = value;
                foreach(var child in node_children)
                {
                    child.IsMeshBranch = value;
                }
            }
        }

        /// <summary>
        /// True if this is the first node in the model
        /// </summary>
        public bool IsRoot;

        /// <summary>
        /// True if this node has a mesh directly attached
        /// </summary>
        public bool IsMeshParent;

        bool should_delete;
        /// <summary>
        /// Setting true marks the whole subtree. Setting false clears only this node, and children
        /// keep their flag.
        /// </summary>
        public bool ShouldDelete
        {
            get
            {
                return should_delete;
            }
            set
            {
                should_delete = value;
                if (should_delete)
                {
                    foreach (var child in node_children)
                    {
                        child.ShouldDelete = true;
                    }
                }
            }
        }

        /// <summary>
        /// Number of nodes in this tree
        /// </summary>
        public int NodeCount
        {
            get
            {
                // Counts this node plus all descendants; a leaf counts as 1.
                int count = 1;
                foreach(var child in node_children)
                {
                    count += child.NodeCount;
                }
                return count;
            }
        }

        /// <summary>
        /// Only meaningful for nodes not marked ShouldDelete; assigned in
        /// ImportModel.Import_ProcessNodes.
        /// </summary>
        public short FinalIndex;

        public ImportData_Node(ModelBone node)
        {
            node_xna = node;
            node_children = new List<ImportData_Node>();
            // The bone at index 0 is treated as the root.
            if(node_xna.Index==0)
            {
                IsRoot = true;
            }
            else
            {
                IsRoot = false;
            }
            // Matrix is a struct, so flattening changes this copy and leaves the ModelBone
            // untouched.
            node_transform = node.Transform;
        }

        internal bool TestNodeBranchHasMesh()
        {
            if (node_xna.Meshes.Count > 0)
            {
                return true;
            }

            foreach (var child in node_children)
            {
                if (child.TestNodeBranchHasMesh())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes nodes with no meshes from the structure. 
        /// Recursive. find entire mesh branch, work from bottom upwards
        /// </summary>
        internal void TrimMeshBranch_FindEnd(bool ShouldFlatten)
        {
            // Work-back starts from every leaf, so a node with several leaves below it can be
            // visited more than once.
            if (node_children.Count == 0)
            {
                //find the end of this branch and start working backwards
                TrimMeshBranchEnd_WorkBack(ShouldFlatten);
            }
            else
            {
                //not got to the end yet
                foreach (var child in node_children)
                {
                    child.TrimMeshBranch_FindEnd(ShouldFlatten);
                }
            }
        }
        internal void TrimMeshBranchEnd_WorkBack(bool ShouldFlatten)
        {
            // Walks upward deleting nodes with nothing meshed below. It stops at the first mesh
            // parent, or at any node whose branch still holds a mesh elsewhere.
            if (!IsMeshParent)
            {
                //not a mesh node -- delete unless a mesh hangs below it
                if (TestNodeBranchHasMesh()) return;
                ShouldDelete = true;
                node_parent.TrimMeshBranchEnd_WorkBack(ShouldFlatten);
            }
            else
            {
                //we're done here. Now we can flatten the branch
                if (ShouldFlatten && !IsRoot)
                {
                    node_parent.NodeFlatten(this);
                }
            }
        }

        /// <summary>
        /// Walks up to the root, folding each non-mesh ancestor's transform into LastMeshNode and
        /// deleting that ancestor. A mesh ancestor keeps its node and becomes the new target. The
        /// root's own transform is never folded.
        /// </summary>
        internal void NodeFlatten(ImportData_Node LastMeshNode)
        {
            if (!IsRoot)
            {
                //work through parents adding their transforms to the transform of the next child downwards
                LastMeshNode.node_transform = LastMeshNode.node_transform * this.node_transform;

                if (node_xna.Meshes.Count > 0)
                {
                    //this is a mesh node -- carry on flattening
                    node_parent.NodeFlatten(this);
                }
                else
                {
                    //not a mesh node -- delete. Job's done
                    ShouldDelete = true;
                    node_parent.NodeFlatten(LastMeshNode);
                }
            }
        }
    }
}
