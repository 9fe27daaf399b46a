/*
 * Viewer-wide enums for camera modes, coordinate systems, run order, edit form states, draw and
 * update sorting, quadtree children and neighbours, screen modes, threads and zone lifecycle
 * states.
 */
namespace Galaxy.Viewer
{
	internal enum Enum_CameraMode
	{
		FirstPerson,
		AvatarChase,
		BuildCamera,
	}

	internal enum Enum_CoordSystem
	{
		World,
		Model,
	}

	internal enum Enum_DRSOrder
	{
		RunFirst,
		Normal,
		RunLast,
	}

	internal enum Enum_EditFormEnable
	{
		NotSet,
		NotOwner,
		Model,
		MeshNone,
		MeshSingle,
		MeshMultiple,
		PartNone,
		PartSingle,
		PartMultiple,
	}

	internal enum Enum_EditRefType
	{
		Unknown,
		Texture,
		Material,
		Geometry,
	}

	internal enum Enum_MasterDrawSort
	{
		RenderTarget,
		Scene,
		MousePickMap,
		GUI,
	}

	internal enum Enum_ModelDragAction
	{
		DragNone,
		DragPosition,
		DragRotation,
		DragScale,
	}

	internal enum Enum_ModelEditMode
	{
		SelectNone,
		SelectModel,
		SelectMesh,
		SelectPart,
		SelectTriangle,
		SelectLine,
		SelectVertex,
	}

	internal enum Enum_NodeTypeChild
	{
		node_nw,
		node_ne,
		node_sw,
		node_se,
		/// <summary>
		/// Parent and root sit after the four quadrant children, so the children take values 0 to
		/// 3.
		/// </summary>
		node_parent,
		node_root,
	}

	internal enum Enum_NodeTypeNeighbour
	{
		node_n,
		node_e,
		node_s,
		node_w,
	}

	internal enum Enum_ScreenMode
	{
		LoginScreen,
		RenderWorld,
		Teleport,
		Disconnected,
	}

	internal enum Enum_Thread
	{
		Loop,
		Background,
		NetworkPool,
	}

	/// <summary>
	/// Values are explicit and not contiguous, so gaps are left for new entries; a member added
	/// without a value takes the previous value plus one, e.g. 502 after InputMouse.
	/// </summary>
	internal enum Enum_UpdateEventSort
	{
		TaskQueue = 0,
		Assets = 1,
		Scene = 2,
		SceneAvatars = 3,
		DevStats = 5,
		GUI = 100,
		InputKeyboard = 500,
		InputMouse = 501,
	}

	internal enum Enum_UpdateType
	{
		Frame,
		TimeSecond,
		SigMovement,
	}

	internal enum Enum_ZoneState
	{
		zs_new,
		zs_loading,
		zs_render,
		zs_hidden,
		zs_unloading,
		zs_unloaded,
	}
}
