/*
 * Holds a selected mesh, with EntityOffset taken from the translation of its MeshOffset matrix;
 * SelectionOffset starts at zero.
 */
using Galaxy.Viewer.Mesh;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Building
{
    internal class SelectedMesh
    {
        internal BaseMesh Mesh;
        internal Vector3 EntityOffset;
        internal Vector3 SelectionOffset;

        internal SelectedMesh(BaseMesh mesh)
        {
            Mesh = mesh;
            mesh.MeshOffset.Decompose(out var _, out var _, out EntityOffset);
        }
    }
}
