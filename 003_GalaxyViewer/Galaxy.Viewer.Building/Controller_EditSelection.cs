/*
 * Holds the meshes or parts selected in the model editor and derives the selection's shared
 * geometry. Each add or remove feeds entity offsets into CentreFinder. The found centre is
 * transformed by the editor's world matrix into GroupOffset, and the first selected entry supplies
 * PrimaryOffset. Each entry stores its SelectionOffset relative to that primary entry. Mesh
 * selections also grow SelectionBounds, from which six scale-box handle positions are placed;
 * GetAxis maps each handle index back to its axis.
 */
using Galaxy.Common.Utils;
using Galaxy.Viewer.Mesh;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Galaxy.Viewer.Building
{
  internal class Controller_EditSelection
  {
    private readonly Controller_ModelEdit Editor;
    internal List<SelectedMesh> Meshes;
    internal List<SelectedPart> Parts;
    internal CentreVectorFinder CentreFinder;

    internal bool IsModelRelative;
    internal Vector3 GroupOffset;
    internal Vector3 PrimaryOffset;
    internal Matrix OverlayMatrix;

    /// <summary>
    /// Starts as an inverted box, with Min at float.MaxValue and Max at float.MinValue, so the
    /// first Vector3.Max/Min union takes the added mesh's box exactly.
    /// </summary>
    internal BoundingBox SelectionBounds;
    internal Matrix MxBoxScale;
    internal Vector3[] SBoxPosArray;
    internal Matrix[] MxSBoxWorld;

    internal Controller_EditSelection(Controller_ModelEdit editor)
    {
      Editor = editor;
      Meshes = new();
      Parts = new();
      CentreFinder = new();

      SelectionBounds = new(new Vector3(float.MaxValue), new Vector3(float.MinValue));
      SBoxPosArray = new Vector3[6];
      MxSBoxWorld = new Matrix[6];
      SetScaleBoxPositions(Editor.ModelOriginal.GroupBounding.Bounding_AABox, Vector3.Zero, Vector3.Zero);
    }

    /// <summary>
    /// Bounding display is switched on before the duplicate check, so re-adding an already selected
    /// mesh still shows its box. After UpdateOffset, the new entry's SelectionOffset is
    /// Meshes[0].EntityOffset minus its own. For example, a primary at (2,0,0) and a new mesh at
    /// (5,0,0) give (-3,0,0).
    /// </summary>
    internal void AddMesh(BaseMesh mesh)
    {
      mesh.ShowBounding = true;
      foreach (SelectedMesh selMesh in Meshes)
        if (selMesh.Mesh.AssetMesh.MeshIndex == mesh.AssetMesh.MeshIndex)
          return;

      SelectedMesh meshNew = new(mesh);
      CentreFinder.IncludeVector(meshNew.EntityOffset);
      Meshes.Add(meshNew);
      UpdateOffset();
      meshNew.SelectionOffset = Meshes[0].EntityOffset - meshNew.EntityOffset;

      SelectionBounds.Max = Vector3.Max(SelectionBounds.Max, mesh.PartBounding.Bounding_AABox.Max);
      SelectionBounds.Min = Vector3.Min(SelectionBounds.Min, mesh.PartBounding.Bounding_AABox.Min);

      SetScaleBoxPositions(SelectionBounds, GroupOffset, CentreFinder.Centre);
    }

    /// <summary>
    /// Unlike AddMesh, this leaves SelectionBounds and the scale-box positions unchanged.
    /// </summary>
    internal void AddPart(BaseMeshPart part)
    {
      part.ParentMesh.ShowBounding = true;
      foreach (SelectedPart selPart in Parts)
        if (selPart.Part.CalculatePartIndex == part.CalculatePartIndex)
          return;

      SelectedPart partNew = new(part);
      CentreFinder.IncludeVector(partNew.EntityOffset);
      Parts.Add(partNew);
      UpdateOffset();
      partNew.SelectionOffset = Parts[0].EntityOffset - partNew.EntityOffset;
    }

    /// <summary>
    /// Rebuilds all offsets and bounds from the remaining meshes, even when the mesh was not
    /// selected.
    /// </summary>
    internal void RemoveMesh(BaseMesh mesh)
    {
      SelectedMesh selMeshNull = null;
      foreach (SelectedMesh selMesh in Meshes)
        if (selMesh.Mesh.AssetMesh.MeshIndex == mesh.AssetMesh.MeshIndex)
        {
          selMeshNull = selMesh;
          break;
        }
      if (selMeshNull != null)
      {
        mesh.ShowBounding = false;
        Meshes.Remove(selMeshNull);
      }
      RecalculateOffset();
    }

    /// <summary>
    /// CentreFinder is rebuilt from every other part in a single pass, and recountEmpty counts
    /// them. When it is zero, the removed part was the last one, so its parent mesh's bounding
    /// display is switched off.
    /// </summary>
    internal void RemovePart(BaseMeshPart part)
    {
      SelectedPart selMeshNull = null;

      CentreFinder.Reset();
      int recountEmpty = 0;
      foreach (SelectedPart selPart in Parts)
        if (selPart.Part.CalculatePartIndex == part.CalculatePartIndex)
          selMeshNull = selPart;
        else
        {
          CentreFinder.IncludeVector(selPart.EntityOffset);
          recountEmpty++;
        }

      if (selMeshNull != null)
      {
        // Pending geometry edits are pushed through the editor before the part leaves the list.
        if (selMeshNull.GeometryChanged)
          Editor.PartDeselectUpdateGeometry(selMeshNull);

        if (recountEmpty == 0)
          part.ParentMesh.ShowBounding = false;
        Parts.Remove(selMeshNull);
        selMeshNull.Part.DrawBuffered = true;
        selMeshNull.PolyEditor.Clear();
      }

      // SelectionOffset is recomputed for every remaining part, because the first part, and with
      // it PrimaryOffset, may have changed.
      GroupOffset = Vector3.Transform(CentreFinder.CalculateCentre(), Editor.CurrentWorldMatrix);
      if (Parts.Count > 0)
      {
        PrimaryOffset = Parts[0].EntityOffset;
        foreach (SelectedPart selPart in Parts)
          selPart.SelectionOffset = PrimaryOffset - selPart.EntityOffset;
      }
      else
        PrimaryOffset = Vector3.Zero;
    }

    /// <summary>
    /// Commits changed geometry and restores buffered drawing for each part before both lists are
    /// cleared. The scale boxes then reset around the edited model's full bounds.
    /// </summary>
    internal void DeselectAll()
    {
      foreach (SelectedPart selPart in Parts)
      {
        if (selPart.GeometryChanged)
          Editor.PartDeselectUpdateGeometry(selPart);

        selPart.Part.ParentMesh.ShowBounding = false;
        selPart.Part.DrawBuffered = true;
        selPart.PolyEditor.Clear();
      }

      foreach (SelectedMesh selMesh in Meshes)
        selMesh.Mesh.ShowBounding = false;

      ResetOffset();
      SetScaleBoxPositions(Editor.ModelEdited.GroupBounding.Bounding_AABox, Vector3.Zero, Vector3.Zero);
      Meshes.Clear();
      Parts.Clear();
    }

    /// <summary>
    /// In SelectModel mode the bounds become the whole edited model's box, and CentreFinder stays
    /// empty after the reset. Otherwise both are rebuilt from the selected meshes.
    /// </summary>
    internal void RecalculateOffset()
    {
      ResetOffset();

      if (Editor.SelectMode == Enum_ModelEditMode.SelectModel)
        SelectionBounds = Editor.ModelEdited.GroupBounding.Bounding_AABox;
      else
        foreach (SelectedMesh selMesh in Meshes)
        {
          CentreFinder.IncludeVector(selMesh.EntityOffset);

          SelectionBounds.Max = Vector3.Max(SelectionBounds.Max, selMesh.Mesh.PartBounding.Bounding_AABox.Max);
          SelectionBounds.Min = Vector3.Min(SelectionBounds.Min, selMesh.Mesh.PartBounding.Bounding_AABox.Min);
        }

      UpdateOffset();

      SetScaleBoxPositions(SelectionBounds, GroupOffset, CentreFinder.Centre);
      if (Meshes.Count > 0)
        foreach (SelectedMesh selMesh in Meshes)
          selMesh.SelectionOffset = PrimaryOffset - selMesh.EntityOffset;
      else
        PrimaryOffset = Vector3.Zero;
    }

    /// <summary>
    /// PrimaryOffset is left as is when no meshes are selected.
    /// </summary>
    internal void UpdateOffset()
    {
      GroupOffset = Vector3.Transform(CentreFinder.CalculateCentre(), Editor.CurrentWorldMatrix);
      if (Meshes.Count > 0)
        PrimaryOffset = Meshes[0].EntityOffset;
    }

    private void ResetOffset()
    {
      SelectionBounds = new BoundingBox(new Vector3(float.MaxValue), new Vector3(float.MinValue));
      GroupOffset = Vector3.Zero;
      PrimaryOffset = Vector3.Zero;
      CentreFinder.Reset();
    }

    /// <summary>
    /// Places two handles on each axis, at the selection's min and max along that axis and through
    /// the centre on the other two axes, minus offset. For example, Min (-1,-2,-3), Max (1,2,3) and
    /// zero centre and offset give [0]=(-1,0,0) and [3]=(0,2,0).
    /// </summary>
    internal void SetScaleBoxPositions(BoundingBox selection, Vector3 offset, Vector3 centre)
    {
      SBoxPosArray[0] = new Vector3(selection.Min.X, centre.Y, centre.Z) - offset;
      SBoxPosArray[1] = new Vector3(selection.Max.X, centre.Y, centre.Z) - offset;
      SBoxPosArray[2] = new Vector3(centre.X, selection.Min.Y, centre.Z) - offset;
      SBoxPosArray[3] = new Vector3(centre.X, selection.Max.Y, centre.Z) - offset;
      SBoxPosArray[4] = new Vector3(centre.X, centre.Y, selection.Min.Z) - offset;
      SBoxPosArray[5] = new Vector3(centre.X, centre.Y, selection.Max.Z) - offset;
    }

    /// <summary>
    /// Pairs 0–1, 2–3 and 4–5 match the X, Y and Z handles of SetScaleBoxPositions. Any other index
    /// gives None.
    /// </summary>
    internal static Enum_Axis GetAxis(int index)
    {
      switch (index)
      {
        case 0:
        case 1:
          return Enum_Axis.X;
        case 2:
        case 3:
          return Enum_Axis.Y;
        case 4:
        case 5:
          return Enum_Axis.Z;
        default:
          return Enum_Axis.None;
      }
    }
  }
}
