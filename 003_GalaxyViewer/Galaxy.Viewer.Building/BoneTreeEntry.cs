/*
 * Links a tree view item to the model bone it shows. The constructor leaves Mesh and MeshPart
 * unset for callers to fill.
 */
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Mesh;

namespace Galaxy.Viewer.Building
{
  internal class BoneTreeEntry
  {
    internal GUI_TreeViewItem TreeItem;
    internal ModelBone Bone;
    internal BaseMesh Mesh;
    internal BaseMeshPart MeshPart;

    internal BoneTreeEntry(GUI_TreeViewItem item, ModelBone bone)
    {
      TreeItem = item;
      Bone = bone;
    }
  }
}
