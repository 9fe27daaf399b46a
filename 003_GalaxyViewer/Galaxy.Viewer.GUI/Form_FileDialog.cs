using System.Collections.Generic;
using Microsoft.Xna.Framework;

using System;
using System.IO;

using Galaxy.Viewer.GUI.Theme;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Common.Assets;
using Galaxy.Viewer.Assets;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// Modal single-instance browser for picking one file. file_selected and SelectedFileData hold
	/// the result.
	/// </summary>
	class Form_FileDialog : UIWindow
	{
		static internal string form_name = "frmFileDialog";

		private GUI_ListView obListView;
		internal bool file_selected;

		private GUI_TextBox obTextBox_Selected;
		private GUI_TextBox obTextBox_Directory;

		internal FileData SelectedFileData;

		private string LastVerifiedPath = string.Empty;
		readonly private Asset_Texture Tex_FileSysIcons;

		private Rectangle clip_drive;
		private Rectangle clip_disk;
		private Rectangle clip_folder;
		private Rectangle clip_file_misc;
		private Rectangle clip_file_mesh;
		private Rectangle clip_file_texture;

		private string[] file_extentions;

		internal Form_FileDialog(string strTitle) : base(true)
		{
			cName = form_name;
			cText = strTitle;

			cWidth = 650;
			cHeight = 500;
			
			cTop = UIGlobals.ScreenHalfHeight - 250;
			cLeft = UIGlobals.ScreenHalfWidth - 325;
			
			cMinHeight = 450;
			cMinWidth = 400;

			WinCanResize = true;
			WinShowTitleBar = true;
			WinSingleInstance = true;
			WinZType = GUI_WinZType.win_modal;

			//Load Texture & Setup Clip Data
			Tex_FileSysIcons = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_gui_filesys, Manager_Assets.PathData); ;
			// This reference is taken here and released in OnWindowClosed; the two must stay
			// paired.
			Tex_FileSysIcons.GetRefCount += 1;

			// Icon clips come from 48 px cells, the same size passed to SetIcon.
			clip_folder = TextureClips.GetTileClipArea(0, 1, 1, 1, 48);
			clip_drive = TextureClips.GetTileClipArea(1, 1, 1, 1, 48);
			clip_disk = TextureClips.GetTileClipArea(2, 1, 1, 1, 48);
			clip_file_misc = TextureClips.GetTileClipArea(3, 1, 1, 1, 48);
			clip_file_mesh = TextureClips.GetTileClipArea(0, 2, 1, 1, 48);
			clip_file_texture = TextureClips.GetTileClipArea(1, 2, 1, 1, 48);

			Create_Controls();

			CalculateRenderArea(true);
			RenderTiles_Generate();
		}

		private void Create_Controls()
		{
			//BUTTONS
			GUI_Button obButton_Select = new GUI_Button("Select", ButtonType.standard, Event_ButtonSelect);
			GUI_Button obButton_Cancel = new GUI_Button("Cancel", ButtonType.standard, Event_ButtonCancel);

			obButton_Select.SetAnchorRight(10, 100);
			obButton_Select.SetAnchorBottom(10, 32);

			obButton_Cancel.SetAnchorRight(120, 100);
			obButton_Cancel.SetAnchorBottom(10, 32);

			Controls_AddChild(obButton_Select);
			Controls_AddChild(obButton_Cancel);

			//FILE LISTVIEW
			obListView = new GUI_ListView(true);
				obListView.SetAnchorLeftRight(120, 10);
				obListView.SetAnchorTopBottom(50, 50);
				obListView.Event_OnClick += Event_ItemSelected;
				obListView.Event_OnDoubleClick += Event_ItemActivated;
			Controls_AddChild(obListView);

			//TEXT BOX - PATH
			obTextBox_Directory = new GUI_TextBox();
				obTextBox_Directory.SetAnchorLeftRight(120, 10);
				obTextBox_Directory.SetAnchorTop(10, 32);
				obTextBox_Directory.Event_OnReturn += Event_DirectoryTyped;
			Controls_AddChild(obTextBox_Directory);

			//TEXT BOX - SELECTED ITEM
			obTextBox_Selected = new GUI_TextBox();
				obTextBox_Selected.SetAnchorLeftRight(120, 230);
				obTextBox_Selected.SetAnchorBottom(10, 32);
			Controls_AddChild(obTextBox_Selected);

			// Icons for the file Dialog's buttons
			Rectangle MyComputerIcoClip	= TextureClips.GetTileClipArea(0, 0, 1, 1, 48);
			Rectangle DesktopIcoClip	= TextureClips.GetTileClipArea(1, 0, 1, 1, 48);
			Rectangle MyDocumentsIcoClip = TextureClips.GetTileClipArea(2, 0, 1, 1, 48);
			Rectangle FavouritesIcoClip = TextureClips.GetTileClipArea(3, 0, 1, 1, 48);

			// Create side bar buttons
			GUI_ListViewItem item_btn_mycmp    = CreateSideButton(10, "My Computer", MyComputerIcoClip);
			GUI_ListViewItem item_btn_desktop  = CreateSideButton(110, "Desktop", DesktopIcoClip);
			GUI_ListViewItem item_btn_mydocs   = CreateSideButton(210, "My Documents", MyDocumentsIcoClip);
			GUI_ListViewItem item_btn_favorite = CreateSideButton(310, "Favourites", FavouritesIcoClip);

			// Add events onto the side bar buttons
			item_btn_mycmp.Event_OnClick    += Event_ButtonMyComputer;
			item_btn_mydocs.Event_OnClick   += Event_ButtonMyDocuments;
			item_btn_desktop.Event_OnClick  += Event_ButtonDesktop;
			item_btn_favorite.Event_OnClick += Event_ButtonFavourites;
		}
		
		private GUI_ListViewItem CreateSideButton(int OffsetY, string strText, Rectangle IcoClip)
		{
			GUI_ListViewItem item = new GUI_ListViewItem(strText);
				item.SetAnchorDefault(10, OffsetY, 100, 100);
				item.SetColour(UITileType.Default, UIGlobals.UITheme.ListItemColour_Enabled);
				item.SetColour(UITileType.Hover, UIGlobals.UITheme.ListItemColour_Hover);
				
				item.cTextVAlign = UICVerticalAlign.Bottom;
				item.cFont = UIGlobals.UITheme.Font_Bold;

			Controls_AddChild(item);
			item.SetIcon(Tex_FileSysIcons, IcoClip, 48, 15);
			return item;
		}

		internal void SetFileTypeFilter(string FilterString)
		{
			//Contains the FileTypes supplied (Ex. *.jpg|*.png) we need to split this up into seperate components
			//Then on AllowListing() we test item_extention to see if we approve the types
			file_extentions = FilterString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// A missing path is ignored, and the list stays as it was.
		/// </summary>
		internal void SetStartPath(string initialPath)
		{
			//Skip if the directory doesn't exist..
			if(Directory.Exists(initialPath) == false) { return; }

			//List the folder
			List_PopulateFolder(initialPath);
		}

		//==
		//========================================================================
		//	--	Controls Events --
		//========================================================================
		//==
		
		private void Event_DirectoryTyped(IUIControl source)
		{
			// Order matters. A typed valid folder wins, then the previous valid folder is restored
			// into the box (without relisting), and only then are the drives shown.
			if (Directory.Exists(obTextBox_Directory.cText))
			{
				//Text box contains a path to a folder so list it.
				List_PopulateFolder(obTextBox_Directory.cText);
			}
			else if (LastVerifiedPath != string.Empty && Directory.Exists(LastVerifiedPath))
			{
				//Set path back to the last valid directory
				obTextBox_Directory.cText = LastVerifiedPath;
			}
			else
			{
				//Can't find a valid directory to display so show the drives list.
				List_PopulateDrives();
			}
		}

		private void Event_ItemSelected(IUIControl source)
		{
			if (source is GUI_ListViewItem)
			{
				// ListItemTag must be a FileData or null; any other type makes this cast throw.
				SelectedFileData = (FileData)((GUI_ListViewItem)source).ListItemTag;

				if (SelectedFileData != null && SelectedFileData.item_type == Enum_DirectoryItem.File)
				{
					obTextBox_Selected.cText = SelectedFileData.item_name;
				}
			}
		}

		private void Event_ItemActivated(IUIControl source)
		{
			if (source is GUI_ListViewItem)
			{
				SelectedFileData = (FileData)((GUI_ListViewItem)source).ListItemTag;

				//Only traverse into folders..
				if (SelectedFileData != null && SelectedFileData.item_type != Enum_DirectoryItem.File)
				{
					//Path above drives is DRIVES. ..
					if (SelectedFileData.item_path == "DRIVES")
					{
						List_PopulateDrives();
					}
					else
					{
						//OK opening folder..
						List_PopulateFolder(SelectedFileData.item_path);
					}
				}
			}
		}

		private void Event_ButtonCancel(IUIControl source)
		{
			// Callers read file_selected and SelectedFileData after the dialog closes.
			file_selected = false;
			Window_CloseRequest(this);
		}

		private void Event_ButtonSelect(IUIControl source)
		{
			if (SelectedFileData != null)
			{
				//Only allow selection of valid files
				if (SelectedFileData.item_type == Enum_DirectoryItem.File)
				{
					// Existence is checked again at selection time, since the file may have gone
					// after it was listed.
					if (File.Exists(SelectedFileData.item_path) == true)
					{
						//Yes we are what we say we are, set selected to true and close form.
						file_selected = true;
						Window_CloseRequest(this);
					}
				}
				else
				{
					if (Directory.Exists(SelectedFileData.item_path) == true)
					{
						List_PopulateFolder(SelectedFileData.item_path);
					}
				}
			}
		}

		private void Event_ButtonMyComputer(IUIControl source)
		{
			List_PopulateDrives();
		}

		private void Event_ButtonMyDocuments(IUIControl source)
		{
			List_PopulateFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
		}

		private void Event_ButtonDesktop(IUIControl source)
		{
			List_PopulateFolder(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
		}

		private void Event_ButtonFavourites(IUIControl source)
		{
		}

		public override void DragDrop_DropAction(IUIControl source, IUIControl target)
		{
			// Dragging an item onto a folder item in the same dialog moves the file or folder into
			// it. IO and access errors are swallowed, and the listing is refreshed either way.
			if (source.cParentWindow == target.cParentWindow)
			{
				if (source is GUI_ListViewItem)
				{
					GUI_ListViewItem obSourceListItem = (GUI_ListViewItem)source;
					FileData obSourceData = (FileData)obSourceListItem.ListItemTag;

					//If target is the list view then do nothing
					if (target == obListView) { return; }

					//Assume Target is Move to.
					if (target is GUI_ListViewItem)
					{
						FileData obTargetData = ((GUI_ListViewItem)target).ListItemTag as FileData;

						if (obTargetData != null && obSourceData != null && obTargetData.item_type == Enum_DirectoryItem.Folder)
						{
							//Ignore the '..' label..
							if (obSourceListItem.cText != ".." && obTargetData.item_path != "DRIVES")
							{
								// Example: target "C:\Docs" and source "a.png" give
								// "C:\Docs\a.png".
								string new_path = obTargetData.item_path + Path.DirectorySeparatorChar + obSourceData.item_name;

								try
								{
									if (obSourceData.item_type == Enum_DirectoryItem.File)
									{ File.Move(obSourceData.item_path, new_path); }
									else if (obSourceData.item_type == Enum_DirectoryItem.Folder)
									{ Directory.Move(obSourceData.item_path, new_path); }
								}
								catch (IOException) { }
								catch (UnauthorizedAccessException) { }
								
								List_PopulateFolder(LastVerifiedPath);
							}
						}
					}
				}
			}
		}

		//==	====	====
		//==========================
		//	-- File List Control --
		//==========================
		//	--	====	==	

		private void List_Reset()
		{
			//Unselect item..
			obListView.List_Clear();
			obTextBox_Selected.cText = string.Empty;
			SelectedFileData = null;
		}

		internal void List_PopulateDrives()
		{
			//Clears all selected System objects..
			List_Reset();

			obTextBox_Directory.cText = "My Computer";
			// Cleared so that an invalid typed path in the drives view falls through to the drives
			// list again.
			LastVerifiedPath = string.Empty;
			

			//System Drives
			string strVolumeLabel;

			//Get drives..
			foreach (DriveInfo obDrive in DriveInfo.GetDrives())
			{
				//Have to check this way as DriveInfo.VolumeLabel throw exception when not ready (EG: Blank DVD-ROM Tray)

				if (obDrive.IsReady)
				{ strVolumeLabel = obDrive.VolumeLabel; }
				else
				{ strVolumeLabel = "Empty"; }

				FileData obFSEntry = new FileData(Enum_DirectoryItem.Drive, obDrive.Name);
					// A drive shows its root name, with the volume label (or "Empty") on a second
					// line.
					obFSEntry.item_name = obFSEntry.item_name_clean = obDrive.Name + "\n" + strVolumeLabel;

				// For list view to be displayed
				GUI_ListViewItem obListViewItem = new GUI_ListViewItem(obFSEntry.item_name_clean);

				FormatAddItem(obListViewItem, obFSEntry, 0);
				obListViewItem.cFont = UIGlobals.UITheme.Font_Bold;

				//Set Icon..
				if (obDrive.DriveType == DriveType.CDRom)
				{ obListViewItem.SetIcon(Tex_FileSysIcons, clip_disk, 48, 15); }
				else
				{ obListViewItem.SetIcon(Tex_FileSysIcons, clip_drive, 48, 15); }
			}

			//Update list..
			obListView.List_Update();
		}

		internal void List_PopulateFolder(string strPath)
		{
			if (Directory.Exists(strPath))
			{
				//Clears all selected System objects
				List_Reset();

				
				//User typed in a new directory so make sure text entry box is correct
				obTextBox_Directory.cText = strPath;
				// Stored before trimming, so LastVerifiedPath keeps the path exactly as it was
				// passed in.
				LastVerifiedPath = strPath;

				//we could be in a drive or a folder, either way in the list box it need to be above us
				strPath = strPath.TrimEnd(Path.DirectorySeparatorChar);

				//Root drives need to have a path + \ for DirectoryInfo(..)
				if (strPath.Length == 2) { strPath += Path.DirectorySeparatorChar; }
				
				string[] Folders;
				string[] Files;
				try
				{
					Folders = Directory.GetDirectories(strPath);
					Files = Directory.GetFiles(strPath);
				}
				catch (UnauthorizedAccessException)
				{
					// An unreadable folder lists as empty but still gets its ".." entry, so the
					// user can go back.
					Folders = new string[0];
					Files = new string[0];
				}

				//Add list item for folder traversal..

				int lastBackSlash = strPath.LastIndexOf(Path.DirectorySeparatorChar);
				string pathUp;

				if (lastBackSlash > 1) { pathUp = strPath.Substring(0, lastBackSlash); }
				else { pathUp = "DRIVES"; }

				FileData obFSEntry = new FileData(Enum_DirectoryItem.Folder, pathUp);
					obFSEntry.item_name_clean = obFSEntry.item_name = "..";

				GUI_ListViewItem obListViewItem = new GUI_ListViewItem(obFSEntry.item_name_clean);
					FormatAddItem(obListViewItem, obFSEntry, 0);
					obListViewItem.SetIcon(Tex_FileSysIcons, clip_folder, 48, 15);

				//Iterate through the folders..
				for (int i = 0; i < Folders.Length; i++)
				{
					FileData obFSEntryA = new FileData(Enum_DirectoryItem.Folder, Folders[i]);

					// Sort bias keeps ".." and drives (0) ahead of folders (1), and folders ahead
					// of files (2).
					if (AllowListing(obFSEntryA) == true)
					{
						//Setup ListItem..
						GUI_ListViewItem obListViewItemA = new GUI_ListViewItem(obFSEntryA.item_name_clean);
							FormatAddItem(obListViewItemA, obFSEntryA, 1);
							obListViewItemA.SetIcon(Tex_FileSysIcons, clip_folder, 48, 15);
					}
				}

				//Iterate through the files..
				for (int i = 0; i < Files.Length; i++)
				{
					FileData obFSEntryA = new FileData(Enum_DirectoryItem.File, Files[i]);

					if (AllowListing(obFSEntryA) == true)
					{
						GUI_ListViewItem obListViewItemA = new GUI_ListViewItem(obFSEntryA.item_name_clean);
							FormatAddItem(obListViewItemA, obFSEntryA, 2);

						//try to load a specific image into the ListView Icon..
						switch (obFSEntryA.item_extention)
						{
							case ".dae": case ".x": case ".fbx": case ".obj":
								obListViewItemA.SetIcon(Tex_FileSysIcons, clip_file_mesh, 48, 15);
								break;
							case ".jpg": case ".jpeg": case ".png": case ".tga": case ".bmp": case ".tif": case ".tiff":
								{
									obListViewItemA.SetIcon(Tex_FileSysIcons, clip_file_texture, 48, 15);
									break;
								}
							default:
								obListViewItemA.SetIcon(Tex_FileSysIcons, clip_file_misc, 48, 15);
								break;
						}
					}
				}

				//Update list..
				obListView.List_Update();
			}
		}

		//Applies common Format to GUI_ListViewItem that are for the File Dialog
		private void FormatAddItem(GUI_ListViewItem listItem, object tag, int sortBias)
		{
			listItem.cWidth = 100;
			listItem.cHeight = 100;
			listItem.cTextVAlign = UICVerticalAlign.Bottom;
			listItem.cEnableTextWrap = true;
			listItem.ListItemTag = tag;
			listItem.ListSortBias = sortBias;
			obListView.List_AddItem(listItem, false);
		}
		
		//Controls what we can see..
		internal bool AllowListing(FileData obFSEntry)
		{
			//No . or $ first characters..
			if(obFSEntry.item_name.StartsWith("$") || obFSEntry.item_name.StartsWith(".")) { return false; }

			if (obFSEntry.item_type == Enum_DirectoryItem.Folder)
			{
				//Hide folders flagged as hidden or system folders
				DirectoryInfo f = new DirectoryInfo(obFSEntry.item_path);
				if (f.Attributes.HasFlag(FileAttributes.Hidden) || f.Attributes.HasFlag(FileAttributes.System))
				{
					return false;
				}

				//No windows folder please..
				if (obFSEntry.item_name == "Windows")
				{ return false; }
			}
			else
			{
				//Check selected file extentions

				bool allowExt = false;
				if (file_extentions != null)
				{
					for (int e = 0; e < file_extentions.Length; e++)
					{
						// The leading '*' is removed, so "*.jpg" compares as ".jpg" with no regard
						// to case. Files without an extension have a null extension and never
						// match a filter.
						if (string.Equals(file_extentions[e].TrimStart('*'), obFSEntry.item_extention, StringComparison.OrdinalIgnoreCase))
						{
							allowExt = true; //you're allowed!
							break;
						}
					}
				}
				else
				{
					allowExt = true; //no file typing filter so context allow
				}

				//if we're not allowed..
				if (allowExt == false)
				{
					return false;
				}


				//Check File Attributes..
				FileInfo f = new FileInfo(obFSEntry.item_path);
				if (f.Attributes.HasFlag(FileAttributes.Hidden) || f.Attributes.HasFlag(FileAttributes.System))
				{
					return false;
				}

				//Dont show executables..
				if (obFSEntry.item_extention == ".exe" || obFSEntry.item_extention == ".dll")
				{
					return false;
				}
			}

			//Passed all tests..
			return true;
		}

		public override void OnWindowClosed()
		{
			Manager.Assets.AssetRelease(Tex_FileSysIcons.GetAssetID);
		}
	}

	//ListItem Tag Data Structure..
	class FileData
	{
		internal Enum_DirectoryItem item_type;
		internal string item_path;
		internal string item_name;
		internal string item_name_clean;
		internal string item_extention;

		internal FileData(Enum_DirectoryItem enItemtype, string strFilePath)
		{
			item_path = strFilePath;
			item_type = enItemtype;

			//Drives have no path and are just "myComputer"
			if (strFilePath == "DRIVES") { return; }

			//Path set, get other attributes..
			item_name = Path.GetFileName(item_path);

			// Names without a dot keep a null extension and use the full name as the clean name.
			if (enItemtype == Enum_DirectoryItem.File && item_name.Contains("."))
			{
				item_extention = Path.GetExtension(item_path).ToLower();
				item_name_clean = Path.GetFileNameWithoutExtension(item_path);
			}
			else
			{
				item_name_clean = item_name;
			}
		}
	}
}
