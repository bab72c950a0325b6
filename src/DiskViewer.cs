/*
 * Shows a disk image held in an IImageFormat as a folder tree beside a file list, and lets the
 * user view, edit, extract, delete, rename and drag files in and out of it. Tree node Names and
 * list item Names hold numbers that are passed straight back to disk.GetDirectory: a node's own
 * directory, or for a list item the directory that contains it. After a change, handlers refill
 * the list through Populate and rewrite the free-space label; folder changes clear the root's
 * children and rebuild them with PopulateTree, then find the old selection again by its number.
 * Drags out turn entries into DataObjectEx.SelectedItem records, and drops accept those or shell
 * file lists. Disks with IsOS9 set get folders, dates and owners; the others are handled as flat.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;


namespace EmuDisk
{
	/// <summary>
	/// The shared state is the disk field; every handler reads the tree selection or list selection
	/// to learn which directory it acts on.
	/// </summary>
	class DiskViewer : Form
	{
		#region Windows Designer Declarations

		/// <summary>
		/// Installed as the list's ItemSorter in the constructor; listView1_ColumnClick changes its
		/// column and order and then asks the list to sort.
		/// </summary>
		private ListViewColumnSorter lvwColumnSorter;
		public ToolStripMenuItem PartitionItems;
		private IContainer components;
		private StatusStrip statusStrip1;
		private SplitContainer splitContainer1;
		internal TreeView treeView1;
		internal ListView listView1;
		internal ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStripStatusLabel toolStripStatusLabel2;
		internal ToolStripStatusLabel toolStripStatusLabel3;
		private ToolStripMenuItem fileinfoToolStripMenuItem;
		private ToolStripMenuItem fileViewToolStripMenuItem;
		private ToolStripMenuItem fileHexViewToolStripMenuItem;
		private ToolStripMenuItem extractToolStripMenuItem;
		private ToolStripMenuItem deleteToolStripMenuItem;
		private ToolStripMenuItem renameToolStripMenuItem;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem treeDirinfoToolStripMenuItem;
		private ToolStripMenuItem treeCreateDirectoryToolStripMenuItem;
		private ToolStripMenuItem treeExtractToolStripMenuItem;
		private ToolStripMenuItem treeDeleteToolStripMenuItem;
		private ToolStripMenuItem treeRenameToolStripMenuItem;
		private ContextMenuStrip contextMenuStrip2;
		
		#endregion

		#region Source File Seek/Read/Write

		/// <summary>
		/// Set by the constructor or the Disk setter and read by every handler; nothing here checks
		/// it for null.
		/// </summary>
		private IImageFormat disk = null;

		/// <summary>
		/// Setting a new image reloads the whole view at once through DiskView_Load. For a disk
		/// with IsOS9 set, MdiParent must already be assigned, since the load reads and sets its
		/// cursor.
		/// </summary>
		public IImageFormat Disk
		{
			set
			{
				disk = value;
				DiskView_Load(this, new EventArgs());
			}

			get
			{
				return disk;
			}
		} 

		#endregion

		/// <summary>
		/// The disk is only stored here. The view is built later, when the Load event wired in
		/// InitializeComponent runs DiskView_Load.
		/// </summary>
		public DiskViewer(IImageFormat Disk)
		{
			InitializeComponent();
			disk = Disk;
			lvwColumnSorter = new ListViewColumnSorter();
			this.listView1.ListViewItemSorter = lvwColumnSorter;
		}

		#region Misc Events **********************************************************************

		/// <summary>
		/// Rebuilds everything from the current disk: the icon, columns, root node, status labels
		/// and the root's file list. The RS-DOS branch adds no child nodes; the OS-9 branch walks
		/// every directory under the root.
		/// </summary>
		private void DiskView_Load(object sender, EventArgs e)
		{
			// The two icons are looked up by name in this form's resource set.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiskViewer));

			if (disk.IsOS9)
				this.Icon = ((Icon)(resources.GetObject("OS9.icon")));
			else
				this.Icon = ((Icon)(resources.GetObject("RSDOS.icon")));

			treeView1.Nodes.Clear();
			listView1.Columns.Clear();
			// The root's key "0" is the number given to GetDirectory for the root, and handlers
			// test Name == "0" or LSN == 0 to recognise it.
			TreeNode tn = treeView1.Nodes.Add("0", "Root");
			if (!disk.IsOS9)
			{
				listView1.Columns.Add("Filename", 145);
				listView1.Columns.Add("Size");
				listView1.Columns.Add("Attributes");
			}
			else
			{
				listView1.Columns.Add("Filename", 145);
				listView1.Columns.Add("Size");
				listView1.Columns.Add("Attributes",70);
				listView1.Columns.Add("Created", 70);
				listView1.Columns.Add("Modified", 105);
				this.Width = 760;
				// The wait cursor is shown on the MDI parent while PopulateTree recurses over
				// every folder, and the old cursor is put back afterwards.
				Cursor cursor = MdiParent.Cursor;
				MdiParent.Cursor = Cursors.WaitCursor;
				PopulateTree(0, ref tn);
				MdiParent.Cursor = cursor;
				tn.Expand();
			}
			toolStripStatusLabel1.Text = disk.DiskLabel;
			toolStripStatusLabel2.Text = disk.ToString();
			toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
			// The root is selected, so the drop and menu handlers have a folder, and the handler
			// is called directly so the list is filled for the root on load.
			treeView1.SelectedNode = tn;
			treeView1_AfterSelect(this,new TreeViewEventArgs(tn));
		}

		/// <summary>
		/// The image is closed here, so nothing may use disk.DiskImage once the form is closing.
		/// </summary>
		private void DiskView_FormClosing(object sender, FormClosingEventArgs e)
		{
			disk.DiskImage.CloseDisk();
		}
		

		/// <summary>
		/// Colours the selection by hand: the old node is set back to window colours and the new
		/// one to highlight colours, so the chosen folder stays marked when the tree loses focus.
		/// </summary>
		private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			if (treeView1.SelectedNode != null)
			{
				treeView1.SelectedNode.ForeColor = SystemColors.WindowText;
				treeView1.SelectedNode.BackColor = SystemColors.Window;
			}
			e.Node.ForeColor = SystemColors.Window;
			e.Node.BackColor = SystemColors.Highlight;
		}

		/// <summary>
		/// A selected node drawn while the tree has no focus gets highlight colours; every other
		/// node is drawn by the control itself.
		/// </summary>
		private void treeView1_DrawNode(object sender, DrawTreeNodeEventArgs e)
		{
			if ((e.State & TreeNodeStates.Selected) != 0 && !treeView1.Focused)
			{ 
				e.Node.ForeColor = SystemColors.Window;
				e.Node.BackColor = SystemColors.Highlight;
			}
			else
				e.DrawDefault = true;
		} 

		/// <summary>
		/// The node's Name is the number of its directory. For example, selecting a node named "37"
		/// lists the entries of GetDirectory(37), and then refreshes the free space and label.
		/// </summary>
		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			int LSN = int.Parse(e.Node.Name);
			Populate(LSN);
			toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
			toolStripStatusLabel1.Text = disk.DiskLabel;

		} 

		/// <summary>
		/// Drags a whole folder out as a flat list built by ParseTree. The root of a partitioned
		/// RS-DOS image cannot be dragged, because it only holds the partition nodes.
		/// </summary>
		private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
		{

			if (disk.DiskImage.IsPartitioned && disk is RSDOSFormat)
				if (((TreeNode)e.Item).Name == "0")
					return;
			ArrayList sf = new ArrayList();

			// Dragging the root names the top folder after the image file without its extension;
			// any other folder keeps the node's text.
			if (int.Parse(((TreeNode)e.Item).Name) == 0)
				ParseTree(0, Path.GetFileNameWithoutExtension(disk.DiskImage.Filename), ref sf);
			else
				ParseTree(int.Parse(((TreeNode)e.Item).Name), ((TreeNode)e.Item).Text, ref sf);

			DataObjectEx.SelectedItem[] sa = (DataObjectEx.SelectedItem[])sf.ToArray(typeof(DataObjectEx.SelectedItem));
					

			DataObjectEx dao = new DataObjectEx(sa);

			// FileGroupDescriptorW and FileContents are the shell formats for dropping files that
			// have no path of their own. They are set here with null data, so a drop target sees
			// them listed.
			dao.SetData("FileGroupDescriptorW", null);
			dao.SetData("FileContents", null);
			
			dao.SetData("Performed DropEffect", null);

			// Copy and Move are both offered, but nothing here removes the source after a move.
			this.DoDragDrop(dao, DragDropEffects.Copy | DragDropEffects.Move);
		} 

		/// <summary>
		/// Delete removes the selected folder from its parent's directory. The root is skipped
		/// because it has no parent node.
		/// </summary>
		private void treeView1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				int LSN = int.Parse(treeView1.SelectedNode.Name);

				if (LSN == 0) return;

				// The entry is found by the node's text within the parent's directory, so the
				// parent's number is needed as well as the node's.
				int Parent = int.Parse(treeView1.SelectedNode.Parent.Name);

				Directory dir = disk.GetDirectory(Parent);


				disk.DeleteDirectory(Parent, dir[treeView1.SelectedNode.Text]);
				// Folders below the deleted one disappear too, so the root's children are rebuilt
				// from disk. The parent is then found again by its key; Find with true searches
				// every level of the tree.
				TreeNode tn = treeView1.Nodes[0];
				tn.Nodes.Clear();
				PopulateTree(0, ref tn);
				treeView1.SelectedNode = treeView1.Nodes.Find(Parent.ToString(), true)[0];
				Populate(Parent);
				toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
			}
		} 
			
		/// <summary>
		/// A right click does not move the tree selection, so the menu acts on the node that was
		/// already selected.
		/// </summary>
		private void treeView1_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				UpdateTreeContextMenu();
			}			
		} 


		#endregion

		#region Tree Events **********************************************************************

		/// <summary>
		/// Handles two kinds of drop. Records from another viewer are placed with DropFolder; shell
		/// paths go into the selected folder. A file larger than the current free space stops the
		/// whole drop, and the items written before it stay on the disk.
		/// </summary>
		private void treeView1_DragDrop(object sender, DragEventArgs e)
		{
			bool folders = false;
			if (e.Data is DataObjectEx)
			{
				DataObjectEx dao = (DataObjectEx)e.Data;

				foreach(DataObjectEx.SelectedItem st in dao.m_SelectedItems)
				{
					if (!st.IsDirectory)
					{
						// Free space is checked one item at a time after the earlier writes. For
						// example, with 15000 bytes free and two 10000-byte files, the first is
						// written and the second ends the drop.
						if (st.FileSize > disk.FreeSpace)
						{
							MessageBox.Show("Not enough room on destination.", "File Drop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
						DirectoryEntry de = new DirectoryEntry();
						de.Filename = st.FileName;
						de.isDirectory = false;
						de.Size = (int)st.FileSize;
						de.CreateDate = st.CreateTime;
						de.ModifiedDate = st.WriteTime;
						// The target is always the directory selected in the tree, whichever node
						// the cursor is over, or the folder of the item's path below it.
						de.LSN = DropFolder(ref de.Filename);
						de.FileType = st.FileType;
						de.AsciiFlag = st.AsciiFlag;
						de.AttrByte = st.Attr;
						de.Owner = st.Owner;
				
						disk.PutFile(de.LSN,de, st.FileData);
						Populate(int.Parse(treeView1.SelectedNode.Name));
						toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
					}
					else
					{
						if (!disk.IsOS9)
						{ 
							MessageBox.Show("Destination does not support Folders", "File Drop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else
						{ 
							// Folder records come before their contents, as ParseTree lists them,
							// so DropFolder can find a new folder's parent before the files that
							// go inside it arrive.
							DirectoryEntry de = new DirectoryEntry();
							de.Filename = st.FileName;
							de.isDirectory = true;
							de.Size = (int)st.FileSize;
							de.CreateDate = st.CreateTime;
							de.ModifiedDate = st.WriteTime;
							de.LSN = DropFolder(ref de.Filename);
							de.AttrByte = st.Attr;
							de.Owner = st.Owner;
							
							disk.CreateDirectory(de.LSN, de);
							folders = true;
							
						
						} //if !disk.IsOS9

					}
				}//for each File group
 
			}
			else
			{
				// Shell drops ignore the node under the cursor: everything goes into the folder
				// selected in the tree.
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] s = (string[])e.Data.GetData(DataFormats.FileDrop);
					
					foreach(string filename in s)
					{ 
						if (File.Exists(filename))
						{	
							FileInfo fi = new FileInfo(filename);

							// The check here uses the raw file length with no extra sectors added.
							if (fi.Length  > disk.FreeSpace)
							{
								MessageBox.Show("Not enough room on destination.", "File Drop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return;
							}
							DirectoryEntry de = new DirectoryEntry();
							de.Filename = Path.GetFileName(filename);
							de.isDirectory = false;
							de.Size = (int)fi.Length;
							de.CreateDate = fi.CreationTime;
							de.ModifiedDate = fi.LastWriteTime;
							de.LSN = int.Parse(treeView1.SelectedNode.Name);
						


							FileStream InputFile = new FileStream(filename,FileMode.Open, FileAccess.Read, FileShare.Read);
							BinaryReader br = new BinaryReader(InputFile);

							// The whole file is read into memory. Size is the length cast to int,
							// so the read asks for exactly that many bytes.
							byte[] temp = br.ReadBytes(de.Size);
							
							br.Close();
							InputFile.Close();
							if (!disk.IsOS9)
							{ 
								// The dialog opens with file type 0 and the ASCII flag preset to
								// 0xff when IsASCII reports text, or 0x00 otherwise. The values
								// chosen in the dialog are what get stored.
								RSDOSFileInfoForm ff = new RSDOSFileInfoForm(fi.Name, (int)fi.Length, 0, (byte)(temp.IsASCII() ? 0xff : 0x00)); 
								DialogResult dres = ff.ShowDialog(); 
								// Cancel skips only this file; the loop goes on with the next
								// dropped path.
								if (dres == DialogResult.Cancel) continue; 
								de.FileType = ff.FileType; 
								de.AsciiFlag = ff.ASCIIFlag; 
							} 
							else
							{
								de.AttrByte = 0x3f;
								de.Owner = 0;
							}
							disk.PutFile(de.LSN,de, temp);
							Populate(int.Parse(treeView1.SelectedNode.Name));
							toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
						} // if exists
						else
						{
							// A dropped host folder becomes one empty directory on the disk; the
							// files inside it are not copied.
							if (System.IO.Directory.Exists(filename))
							{
								if (!disk.IsOS9)
								{ 
									MessageBox.Show("Destination does not support Folders", "File Drop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
								else
								{ 
									DirectoryInfo di = new DirectoryInfo(filename);

									DirectoryEntry de = new DirectoryEntry();
									de.Filename = di.Name;
									de.isDirectory = true;
									de.Size = 0;
									de.CreateDate = di.CreationTime;
									de.ModifiedDate = di.LastWriteTime;
									de.LSN = int.Parse(treeView1.SelectedNode.Name);
									de.AttrByte = 0xbf;
									de.Owner = 0;

									disk.CreateDirectory(de.LSN, de);
									folders = true;
								
								} //if !disk.IsOS9
							}

						}

					} // for each file
				} // if GetDataPresent
			} // Data is DataObjectEx

			// The tree is rebuilt once after the loop. File-only drops just refresh the list,
			// which each PutFile branch has already done.
			if (folders) ShowDroppedFolders();
	
		} 

		/// <summary>
		/// Only DataObjectEx records and shell file lists are accepted, and both are shown as Copy.
		/// </summary>
		private void treeView1_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data is DataObjectEx ||  e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		} 

	

		#endregion

		#region ListView Events ******************************************************************

		/// <summary>
		/// Builds one record per selected file. Each list item's Name is the number of its
		/// directory, and its Text is the entry's name within that directory.
		/// </summary>
		private void listView1_ItemDrag(object sender, ItemDragEventArgs e)
		{
			if (listView1.SelectedItems.Count == 0) return;

			DataObjectEx.SelectedItem[] sf = new DataObjectEx.SelectedItem[listView1.SelectedItems.Count];

			int ic = 0;
			foreach(ListViewItem item in listView1.SelectedItems)
			{
				DirectoryEntry de = disk.GetDirectory(int.Parse(item.Name))[item.Text];
				sf[ic].FileName = de.Filename;
				sf[ic].LSN = de.LSN;
				if (disk.IsOS9)
				{ 
					sf[ic].WriteTime = de.ModifiedDate;
					sf[ic].CreateTime = de.CreateDate;
				sf[ic].Attr	= de.AttrByte;
				sf[ic].Owner = de.Owner;
				}
				else 
				{ 
					// RS-DOS entries carry no dates here, so both times are set to the moment of
					// the drag.
					sf[ic].WriteTime = DateTime.Now;
					sf[ic].CreateTime = sf[ic].WriteTime;
				} //if disk.IsOS9
				sf[ic].FileSize = de.Size;
				// The file's full contents are read now, when the drag starts, not when the drop
				// happens.
				sf[ic].FileData = disk.GetFile(de); 
				sf[ic].FileType = (byte)de.FileType;
				sf[ic].AsciiFlag = (byte)de.AsciiFlag;
				sf[ic].Attr = de.AttrByte;
				sf[ic].Owner = de.Owner;
				ic++;
			
			} 

			DataObjectEx dao = new DataObjectEx(sf);

			dao.SetData("FileGroupDescriptorW", null);
			dao.SetData("FileContents", null);
			
			dao.SetData("Performed DropEffect", null);

			this.DoDragDrop(dao, DragDropEffects.Copy | DragDropEffects.Move);
		} 
			
		
		private void listView1_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				UpdateFileContextMenu();
			}
		} 

		/// <summary>
		/// Each entry is looked up again inside the loop, so earlier deletions are already
		/// reflected. The list is refilled once at the end.
		/// </summary>
		private void listView1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				if (listView1.SelectedItems.Count == 0) return;

				foreach(ListViewItem item in listView1.SelectedItems)
				{
					DirectoryEntry de = disk.GetDirectory(int.Parse(item.Name))[item.Text];  
					disk.DeleteFile(int.Parse(item.Name), de);
				}
				Populate(int.Parse(treeView1.SelectedNode.Name));
				toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
			}
		} 

		/// <summary>
		/// Works like treeView1_DragDrop. For shell files on an OS-9 disk, the free space must also
		/// cover one logical sector beyond the file's length, and the new entry gets a link count
		/// of 1.
		/// </summary>
		private void listView1_DragDrop(object sender, DragEventArgs e)
		{
			bool folders = false;
			if (e.Data is DataObjectEx)
			{
				DataObjectEx dao = (DataObjectEx)e.Data;

				foreach(DataObjectEx.SelectedItem st in dao.m_SelectedItems)
				{
					if (!st.IsDirectory)
					{
						if (st.FileSize > disk.FreeSpace)
						{
							MessageBox.Show("Not enough room on destination.", "File Drop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
						DirectoryEntry de = new DirectoryEntry();
						de.Filename = st.FileName;
						de.isDirectory = false;
						de.Size = (int)st.FileSize;
						de.CreateDate = st.CreateTime;
						de.ModifiedDate = st.WriteTime;
						de.LSN = DropFolder(ref de.Filename);
						de.FileType = st.FileType;
						de.AsciiFlag = st.AsciiFlag;
						de.AttrByte = st.Attr;
						de.Owner = st.Owner;
						disk.PutFile(de.LSN,de, st.FileData);
						Populate(int.Parse(treeView1.SelectedNode.Name));
						toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
					}
					else
					{ 
						if (!disk.IsOS9)
						{ 
							MessageBox.Show("Destination does not support Folders", "File Drop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else
						{ 
							DirectoryEntry de = new DirectoryEntry();
							de.Filename = st.FileName;
							de.isDirectory = true;
							de.Size = (int)st.FileSize;
							de.CreateDate = st.CreateTime;
							de.ModifiedDate = st.WriteTime;
							de.LSN = DropFolder(ref de.Filename);

							de.AttrByte = st.Attr;
							de.Owner = st.Owner;

							disk.CreateDirectory(de.LSN, de);
							folders = true;
						}
					}
				}


			}
			else
			{
				if(e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] s = (string[])e.Data.GetData(DataFormats.FileDrop);
					
					foreach(string filename in s)
					{ 
						if (File.Exists(filename))
						{	
							FileInfo fi = new FileInfo(filename);

							// For example, with a LogicalSectorSize of 256, a 1000-byte file needs
							// at least 1256 bytes free on an OS-9 disk; an RS-DOS disk needs only
							// 1000.
							if (fi.Length + (disk.IsOS9?disk.LogicalSectorSize:0) > disk.FreeSpace)
							{
								MessageBox.Show("Not enough room on destination.", "File Drop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return;
							}
							DirectoryEntry de = new DirectoryEntry();
							de.Filename = Path.GetFileName(filename);
							de.isDirectory = false;
							de.Size = (int)fi.Length;
							de.CreateDate = fi.CreationTime;
							de.ModifiedDate = fi.LastWriteTime;
							de.LSN = int.Parse(treeView1.SelectedNode.Name);
						
							FileStream InputFile = new FileStream(filename,FileMode.Open, FileAccess.Read, FileShare.Read);
							BinaryReader br = new BinaryReader(InputFile);

							byte[] temp = br.ReadBytes(de.Size);
							
							br.Close();
							InputFile.Close();
							if (!disk.IsOS9)
							{ 
								RSDOSFileInfoForm ff = new RSDOSFileInfoForm(fi.Name, (int)fi.Length, 0, (byte)(temp.IsASCII() ? 0xff : 0x00)); 
								DialogResult dres = ff.ShowDialog(); 
								if (dres == DialogResult.Cancel) continue; 
								de.FileType = ff.FileType; 
								de.AsciiFlag = ff.ASCIIFlag; 
							} 
							else
							{
								de.AttrByte = 0x3f;
								de.Owner = 0;
								de.LinkCount = 1;
							}
							disk.PutFile(de.LSN,de, temp);
							Populate(int.Parse(treeView1.SelectedNode.Name));
							toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
						} // if exists
						else
						{
							if (System.IO.Directory.Exists(filename))
							{
								if (!disk.IsOS9)
								{ 
									MessageBox.Show("Destination does not support Folders", "File Drop Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
								else
								{ 
									DirectoryInfo di = new DirectoryInfo(filename);

									DirectoryEntry de = new DirectoryEntry();
									de.Filename = di.Name;
									de.isDirectory = true;
									de.Size = 0;
									de.CreateDate = di.CreationTime;
									de.ModifiedDate = di.LastWriteTime;
									de.LSN = int.Parse(treeView1.SelectedNode.Name);
									de.AttrByte = 0xbf;
									de.Owner = 0;
							
									disk.CreateDirectory(de.LSN, de);	
									folders = true;
								}
							}

						}


					}

				}

			}

			
			if (folders) ShowDroppedFolders();
		} 

		/// <summary>
		/// Same acceptance rule as the tree, so the list and tree take the same drops.
		/// </summary>
		private void listView1_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data is DataObjectEx ||  e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		} 

		/// <summary>
		/// Clicking the column already sorted flips its order; clicking a new column sorts it
		/// ascending.
		/// </summary>
		private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Determine if clicked column is already the column that is being sorted.
			if ( e.Column == lvwColumnSorter.SortColumn )
			{
				// Reverse the current sort direction for this column.
				if (lvwColumnSorter.Order == SortOrder.Ascending) 
				{
					lvwColumnSorter.Order = SortOrder.Descending;
				}
				else
				{
					lvwColumnSorter.Order = SortOrder.Ascending;
				}
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = SortOrder.Ascending;
			}
			
			// Perform the sort with these new sort options.
			this.listView1.Sort();
		} 

		#endregion

		#region Menu Events **********************************************************************

		/// <summary>
		/// Lets the user edit an OS-9 folder's attributes, owner and dates. A non-root folder's
		/// entry is looked up by name in its parent's directory. The root has no such entry, so one
		/// is built from the root's file descriptor.
		/// </summary>
		private void treeDirinfoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!disk.IsOS9) return;

			int LSN = int.Parse(treeView1.SelectedNode.Name);

			Directory dir;
			DirectoryEntry de;
			if (LSN == 0)
			{
				dir = disk.GetDirectory(LSN);
				FileDescriptor fd = ((OS9Format)disk).GetFileDescriptor(LSN);

				de = new DirectoryEntry();
				de.Filename = "Root Directory";
				de.AttrByte = (byte)fd.ATTR;
				de.Size = fd.Size;
				// The descriptor's created and modified dates are converted with different helpers
				// before they reach the dialog.
				de.CreateDate = fd.CreatedDate.ToDateTime3();
				de.ModifiedDate = fd.ModifiedDate.ToDateTime5();
				de.Owner = fd.Owner;
				de.LSN = dir.LSN;

			}
			else
			{
				 dir = disk.GetDirectory(int.Parse(treeView1.SelectedNode.Parent.Name));
				de = dir[treeView1.SelectedNode.Text]; 
			}
			OS9FileInfoForm ff = new OS9FileInfoForm(treeView1.SelectedNode.Text, de); 
			DialogResult dres = ff.ShowDialog(); 
			if (dres == DialogResult.OK)
			{
				de.AttrByte = ff.Attr;
				de.Owner = ff.Owner;
				de.CreateDate = ff.CreatedDate;
				de.ModifiedDate = ff.ModifiedDate;
				// SetFileAttr writes the descriptor at de.LSN; for the root that is dir.LSN, the
				// root's own descriptor.
				disk.SetFileAttr(dir.LSN,de);
			}

			
		}
		

		/// <summary>
		/// Makes a new OS-9 folder inside the selected one. Free space must cover
		/// DefaultSectorAllocation sectors; for example, 8 sectors of 256 bytes need 2048 bytes
		/// free.
		/// </summary>
		private void treeCreateDirectoryToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!disk.IsOS9) return;

			string inputValue = "";
			if (disk.FreeSpace < disk.DefaultSectorAllocation * disk.LogicalSectorSize)
			{
				MessageBox.Show("Not enough space on disk", "Disk Full", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{ 
				// The maximum name length is passed to InputBox, and inputValue holds the typed
				// name on return.
				DialogResult d = Form1.InputBox("Create Folder", "New Folder Name", 29, ref inputValue);
				if (d == DialogResult.OK)
				{
					int LSN = int.Parse(treeView1.SelectedNode.Name);
			
					DirectoryEntry de = new DirectoryEntry();
					de.Filename = inputValue;;
					de.CreateDate = DateTime.Now;
					de.ModifiedDate = de.CreateDate;
					de.isDirectory = true;
					de.AttrByte = 0xbf;
					// A new folder starts with a link count of 2, unlike the 1 given to dropped
					// files.
					de.LinkCount = 2;
					de.isDirectory = true;
			
					disk.CreateDirectory(LSN, de);

					// The tree is rebuilt so the new folder appears, and the parent is selected
					// again by its number.
					TreeNode tn = treeView1.Nodes[0];
					tn.Nodes.Clear();
					PopulateTree(0, ref tn);
					treeView1.SelectedNode = treeView1.Nodes.Find(LSN.ToString(), true)[0];
					Populate(LSN);
					toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
				}
			}
		}

		/// <summary>
		/// Same steps as pressing Delete in the tree: the root is skipped, the tree is rebuilt, and
		/// the parent is selected.
		/// </summary>
		private void treeDeleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
		 	
			int LSN = int.Parse(treeView1.SelectedNode.Name);

			
			if (LSN == 0) return;

			int Parent =int.Parse(treeView1.SelectedNode.Parent.Name);

			Directory dir = disk.GetDirectory(Parent);


			disk.DeleteDirectory(Parent, dir[treeView1.SelectedNode.Text]);
			TreeNode tn = treeView1.Nodes[0];
			tn.Nodes.Clear();
			PopulateTree(0, ref tn);
			treeView1.SelectedNode = treeView1.Nodes.Find(Parent.ToString(), true)[0];
			Populate(Parent);
			toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
		}

		/// <summary>
		/// The wait cursor is set before the folder dialog opens and restored afterwards, even when
		/// the dialog is cancelled.
		/// </summary>
		private void treeExtractToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Cursor cursor = MdiParent.Cursor;
			MdiParent.Cursor = Cursors.WaitCursor;
			FolderBrowserDialog fd = new FolderBrowserDialog();
			DialogResult dlgres = fd.ShowDialog();
			if (dlgres == DialogResult.OK)
			{
				if (int.Parse(treeView1.SelectedNode.Name) == 0)
					SaveTree(0, fd.SelectedPath + @"\" + Path.GetFileNameWithoutExtension(disk.DiskImage.Filename));
				else
				{
					// The folder's name is checked with GetContainedPath. If it would land outside
					// the chosen folder, nothing is saved.
					string target = GetContainedPath(fd.SelectedPath, treeView1.SelectedNode.Text);
					if (target != null)
						SaveTree(int.Parse(treeView1.SelectedNode.Name), target);
				}
			}

			MdiParent.Cursor = cursor;

		}

		/// <summary>
		/// Only OS-9 folders below the root can be renamed; the root and RS-DOS disks return at
		/// once.
		/// </summary>
		private void treeRenameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (int.Parse(treeView1.SelectedNode.Name) == 0) return;

			if (disk is RSDOSFormat) return;

			string inputValue = treeView1.SelectedNode.Text;

			int maxFileLength = 29;

			DialogResult d = Form1.InputBox("Directory Rename", "New Directory Name", maxFileLength, ref inputValue);
			// An empty name is no rename: the folder keeps its name on disk and in the tree.
			if (d == DialogResult.OK && inputValue.Length > 0)
			{
				int Parent = int.Parse(treeView1.SelectedNode.Parent.Name);

				Directory dir = disk.GetDirectory(Parent);
					 
				disk.RenameDirectory(Parent, dir[treeView1.SelectedNode.Text], inputValue);
				// Only the node's text changes. Its Name key stays the same, so later lookups by
				// number still find it, while lookups by text use the new name.
				treeView1.SelectedNode.Text = inputValue;
			}
		}

		/// <summary>
		/// Acts on the first selected item; UpdateFileContextMenu enables this item only when
		/// exactly one file is selected. OS-9 files edit attributes, owner and dates; RS-DOS files
		/// edit the type and ASCII flag.
		/// </summary>
		private void fileinfoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (disk.IsOS9)
			{ 
				// The directory comes from the tree selection, which is the directory the list
				// shows.
				Directory dir = disk.GetDirectory(int.Parse(treeView1.SelectedNode.Name));
				DirectoryEntry de = dir[listView1.SelectedItems[0].Text]; 
				OS9FileInfoForm ff = new OS9FileInfoForm(listView1.SelectedItems[0].Text, de); 
				DialogResult dres = ff.ShowDialog(); 
				if (dres == DialogResult.OK)
				{
					de.AttrByte = ff.Attr;
					de.Owner = ff.Owner;
					de.CreateDate = ff.CreatedDate;
					de.ModifiedDate = ff.ModifiedDate;
					disk.SetFileAttr(dir.LSN,de);
					Populate(int.Parse(treeView1.SelectedNode.Name));
				}
			}
			else
			{
				Directory dir = disk.GetDirectory(int.Parse(treeView1.SelectedNode.Name));
				DirectoryEntry de = dir[listView1.SelectedItems[0].Text]; 
				RSDOSFileInfoForm ff = new RSDOSFileInfoForm(listView1.SelectedItems[0].Text, de.Size, (byte)de.FileType, (byte)de.AsciiFlag); 
				DialogResult dres = ff.ShowDialog(); 
				if (dres == DialogResult.OK)
				{
					de.FileType = ff.FileType;
					de.AsciiFlag = ff.ASCIIFlag;
					disk.SetFileAttr(dir.LSN,de);
					Populate(int.Parse(treeView1.SelectedNode.Name));
				}

			}
		}

		
		/// <summary>
		/// Picks a viewer by content. Text that passes IsASCII opens in the text viewer; RS-DOS
		/// files of type 0 open in FileViewer with true; everything else opens in the hex view.
		/// Edits are written back with SaveFile, and then the list and free space are refreshed.
		/// </summary>
		private void fileViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			
			
			DirectoryEntry de = disk.GetDirectory(int.Parse(listView1.SelectedItems[0].Name))[listView1.SelectedItems[0].Text]; 

			byte[] b = disk.GetFile(de);

			if (b.IsASCII())
			{
				FileViewer frm = new FileViewer(b, false);
				frm.ShowDialog();
				if (frm.dataChanged)
					disk.SaveFile(int.Parse(listView1.SelectedItems[0].Name), de , frm.data);
				
				
			}
			else
			{
				if (!disk.IsOS9)
				{
					if (de.FileType == 0)
					{
						FileViewer fileviewFrm;
						fileviewFrm = new FileViewer(b,true);
						fileviewFrm.ShowDialog();
						if (fileviewFrm.dataChanged)
							disk.SaveFile(int.Parse(listView1.SelectedItems[0].Name), de , fileviewFrm.data);
					}  
					else
					{
						FileHexView frm = new FileHexView(b);
						frm.ShowDialog();
						if (frm.dataChanged)
							disk.SaveFile(int.Parse(listView1.SelectedItems[0].Name), de , frm.data);
					}
				}
				else
				{
					FileHexView frm = new FileHexView(b);
					frm.ShowDialog();
					if (frm.dataChanged)
						disk.SaveFile(int.Parse(listView1.SelectedItems[0].Name), de , frm.data);
				}
			}
			Populate(int.Parse(treeView1.SelectedNode.Name));
			toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
		}

		/// <summary>
		/// Always opens the hex view. A change is saved, but the list and free space are not
		/// refreshed here.
		/// </summary>
		private void fileHexViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DirectoryEntry de = disk.GetDirectory(int.Parse(listView1.SelectedItems[0].Name))[listView1.SelectedItems[0].Text]; 
			 
			byte[] b;
			b = disk.GetFile(de);

			FileHexView frm = new FileHexView(b);
			frm.ShowDialog();

			if (frm.dataChanged)
			{
				 disk.SaveFile(int.Parse(listView1.SelectedItems[0].Name), de , frm.data);
			}
		}

		/// <summary>
		/// The same deletion as pressing Delete in the list.
		/// </summary>
		private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (listView1.SelectedItems.Count == 0) return;

 
			foreach(ListViewItem item in listView1.SelectedItems)
			{
				DirectoryEntry de = disk.GetDirectory(int.Parse(item.Name))[item.Text];  
				disk.DeleteFile(int.Parse(item.Name), de);
			}
			
			Populate(int.Parse(treeView1.SelectedNode.Name));
			toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
		}

		/// <summary>
		/// Writes each selected file into the chosen host folder and replaces any file of the same
		/// name. A name that would resolve outside the folder is skipped.
		/// </summary>
		private void extractToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (listView1.SelectedItems.Count == 0) return;

			FolderBrowserDialog fd = new FolderBrowserDialog();
			DialogResult dlgres = fd.ShowDialog(); 

			if (dlgres == DialogResult.OK)
			{ 
				foreach(ListViewItem item in listView1.SelectedItems)
				{
					DirectoryEntry de = disk.GetDirectory(int.Parse(item.Name))[item.Text];  

					string filePath = GetContainedPath(fd.SelectedPath, de.Filename);
					if (filePath == null) continue;

					FileStream tempfile = new FileStream(filePath, FileMode.Create, FileAccess.Write);
					BinaryWriter tempwriter = new BinaryWriter(tempfile);

					tempwriter.Write(disk.GetFile(de));
					tempwriter.Close();
					tempfile.Close();
					FileInfo fi = new FileInfo(filePath);
					if (disk.IsOS9)
					{ 
						fi.LastWriteTime = de.ModifiedDate;
						fi.CreationTime = de.CreateDate;
					}
					else
					{ 
						// RS-DOS files have no stored dates, so both host times are set to now.
						fi.LastWriteTime = DateTime.Now;
						fi.CreationTime = fi.LastWriteTime;
					} //if disk.IsOS9
			
				}
			}

		}

		
		/// <summary>
		/// On non-OS-9 disks the length limit is 12: 8 for the name, 1 for the dot and 3 for the
		/// extension.
		/// </summary>
		private void renameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string inputValue = listView1.SelectedItems[0].Text;

			int maxFileLength = 29;
			if (!disk.IsOS9) maxFileLength = 8+3+1;

			DialogResult d = Form1.InputBox("File Rename", "New File Name", maxFileLength, ref inputValue);
			if (d == DialogResult.OK)
			{
				// Split on dots. For example, "PROGRAM.BAS" gives two parts of 7 and 3 and passes.
				// "LONGNAME1.BAS" fails with a 9-character base, and "A.B.C" fails with three
				// parts.
				string[] fn = inputValue.Split(new string[] {"."}, StringSplitOptions.None);
				if (disk is RSDOSFormat && (fn.Length > 2 || fn[0].Length > 8 || (fn.Length > 1 && fn[1].Length > 3))) 
				{
					MessageBox.Show("Invalid Filename", "Filename Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					ListViewItem item = listView1.SelectedItems[0];
					DirectoryEntry de = disk.GetDirectory(int.Parse(item.Name))[item.Text];  
					disk.RenameFile(int.Parse(item.Name), de, inputValue);
					Populate(int.Parse(treeView1.SelectedNode.Name));
				}
			}
		
		}
		#endregion

		#region Misc Subs ************************************************************************
		
		
		/// <summary>
		/// On OS-9 disks the folders are left out, because the tree shows them. Each item's Name
		/// records the directory number, which the file handlers use to find the entry again.
		/// </summary>
		private void PopulateListView(Directory dir)
		{
			listView1.Items.Clear();
		
			if (disk.IsOS9)
			{
				foreach(DirectoryEntry de in dir)
				{
					if (!de.isDirectory)
					{
						string[] FileSpec = {de.Filename, de.Size.ToString(), de.ATTR, de.CreateDate.ToString("yyyy/MM/dd"), de.ModifiedDate.ToString("yyyy/MM/dd HH:mm") };
						ListViewItem lvi = new ListViewItem(FileSpec);
						lvi.Name = dir.LSN.ToString();
						listView1.Items.Add(lvi);
					}
				}
			}
			else
			{
				foreach(DirectoryEntry de in dir)
				{
						string[] FileSpec = {de.Filename, de.Size.ToString(), de.ATTR };
						ListViewItem lvi = new ListViewItem(FileSpec);
						lvi.Name = dir.LSN.ToString();
						listView1.Items.Add(lvi);
				}
			}
		}


		/// <summary>
		/// Adds a record for the folder at lsn, then recurses depth-first, skipping the "." and
		/// ".." entries. Every name is a backslash path under Path, so each folder comes before its
		/// contents. For example: DISK, DISK\A, DISK\CMDS, DISK\CMDS\B.
		/// </summary>
		private void ParseTree(int lsn, string Path, ref ArrayList list)
		{
			Directory dir = disk.GetDirectory(lsn);

			DataObjectEx.SelectedItem sta;
			sta = new DataObjectEx.SelectedItem();
			sta.FileName = Path;
			sta.LSN = lsn;
			sta.IsDirectory = true;
			sta.WriteTime = dir.ModifiedTime;
			sta.CreateTime = dir.CreatedTime;
			sta.Attr = dir.Attr;
			sta.Owner = dir.Owner;
			list.Add(sta);

			foreach(DirectoryEntry de in dir)
			{
				if (de.Filename == ".." || de.Filename == ".")
				{

				}
				else if (de.isDirectory)
				{
					ParseTree(de.LSN, Path + @"\" + de.Filename, ref list);
				}
				else
				{
					DataObjectEx.SelectedItem sta2;
					sta2 = new DataObjectEx.SelectedItem();
					sta2.FileName = Path + @"\" + de.Filename;
					sta2.LSN = de.LSN;
					if (disk.IsOS9)
					{ 
						sta2.WriteTime = de.ModifiedDate;
						sta2.CreateTime = de.CreateDate;
					}
					else
					{ 
						sta2.WriteTime = DateTime.Now;
						sta2.CreateTime = DateTime.Now;
					} //if disk.IsOS9
					sta2.FileSize = de.Size;
					// File contents are read into each record as the tree is walked, so a large
					// folder is held entirely in memory during the drag.
					sta2.FileData = disk.GetFile(de); 
					sta2.FileType = (byte)de.FileType;
					sta2.AsciiFlag = (byte)de.AsciiFlag;
					sta2.Attr = de.AttrByte;
					sta2.Owner = de.Owner;
					list.Add(sta2);
				}
			}    
		}

		/// <summary>
		/// Returns the folder that an item from another viewer goes into and leaves Name as the
		/// item's own name. Items are named by their path, each folder before its contents, so on
		/// OS-9 the path's folders below the selected folder are made already. RS-DOS has no
		/// folders: every file goes into the selected disk or partition.
		/// </summary>
		private int DropFolder(ref string Name)
		{
			int LSN = int.Parse(treeView1.SelectedNode.Name);
			// Traced: "DISK\CMDS\B" gives Name "B". On OS-9, DISK is looked up in the selected
			// folder and CMDS in DISK, and CMDS's number is returned. "DISK" alone returns the
			// selected folder.
			string[] path = Name.Split('\\');
			Name = path[path.Length - 1];
			if (disk.IsOS9)
				for (int i = 0; i < path.Length - 1; i++)
					LSN = disk.GetDirectory(LSN)[path[i]].LSN;
			return LSN;
		}

		/// <summary>
		/// Rebuilds the tree to show the folders a drop made, keeping the selected folder.
		/// </summary>
		private void ShowDroppedFolders()
		{
			// The selected folder's number is saved first, because rebuilding the root's children
			// discards the selected node.
			int LSN = int.Parse(treeView1.SelectedNode.Name);
			TreeNode tn = treeView1.Nodes[0];
			tn.Nodes.Clear();
			PopulateTree(0, ref tn);
			treeView1.SelectedNode = treeView1.Nodes.Find(LSN.ToString(), true)[0];
			Populate(LSN);
			toolStripStatusLabel3.Text = string.Format("{0} bytes free", disk.FreeSpace);
		}

		/// <summary>
		/// Makes the host folder at Path, then writes each file and recurses into subfolders.
		/// GetContainedPath checks every entry name so nothing is written outside Path.
		/// </summary>
		private void SaveTree(int lsn, string Path)
		{
			Directory dir = disk.GetDirectory(lsn);

			// CreateDirectory succeeds when the folder already exists, so extracting twice reuses
			// the same folder and overwrites the files in it.
			DirectoryInfo di = System.IO.Directory.CreateDirectory(Path);
			if (disk.IsOS9)
			{ 
				di.LastWriteTime = dir.ModifiedTime;
				di.CreationTime = dir.CreatedTime;
			}
			else
			{ 
				di.LastWriteTime = DateTime.Now;
				di.CreationTime = di.LastWriteTime;
			} //if disk.IsOS9

			foreach(DirectoryEntry de in dir)
			{
				if (de.Filename == ".." || de.Filename == ".")
				{

				}
				else if (de.isDirectory)
				{
					string subPath = GetContainedPath(Path, de.Filename);
					if (subPath != null)
						SaveTree(de.LSN, subPath);
				}
				else
				{
					string filePath = GetContainedPath(Path, de.Filename);
					if (filePath == null) continue;

					FileStream tempfile = new FileStream(filePath, FileMode.Create, FileAccess.Write);
					BinaryWriter tempwriter = new BinaryWriter(tempfile);

					tempwriter.Write(disk.GetFile(de));
					tempwriter.Close();
					tempfile.Close();
					FileInfo fi = new FileInfo(filePath);
					if (disk.IsOS9)
					{ 
						fi.LastWriteTime = de.ModifiedDate;
						fi.CreationTime = de.CreateDate;
					}
					else
					{ 
						fi.LastWriteTime = DateTime.Now;
						fi.CreationTime = fi.LastWriteTime;
					} //if disk.IsOS9

				}
			}			
		}

		/// <summary>
		/// Returns the full path of name under folder, or null if it resolves elsewhere. For
		/// example, folder C:\out with "sub" gives C:\out\sub, while "..\x" gives C:\x and returns
		/// null. A rooted name replaces the base in Combine, so it fails too.
		/// </summary>
		private static string GetContainedPath(string folder, string name)
		{
			string baseFull = Path.GetFullPath(folder);
			// The trailing separator stops C:\outside\x from matching the folder C:\out.
			string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(baseFull, name));
			if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				return null;
			return full;
		}

		/// <summary>
		/// All items are enabled first, then set by selection count: none with 0, all with 1, and
		/// only Extract and Delete with more than one. The menu then opens at the cursor.
		/// </summary>
		private void UpdateFileContextMenu()
		{

			fileinfoToolStripMenuItem.Enabled = true;
			fileViewToolStripMenuItem.Enabled = true;
			fileHexViewToolStripMenuItem.Enabled = true;
			extractToolStripMenuItem.Enabled = true;
			deleteToolStripMenuItem.Enabled = true;
			renameToolStripMenuItem.Enabled = true;

			switch(listView1.SelectedItems.Count)
			{
				case 0:
					fileinfoToolStripMenuItem.Enabled = false;
					fileViewToolStripMenuItem.Enabled = false;
					fileHexViewToolStripMenuItem.Enabled = false;
					extractToolStripMenuItem.Enabled = false;
					deleteToolStripMenuItem.Enabled = false;
					renameToolStripMenuItem.Enabled = false;
					break;

				case 1:
					fileinfoToolStripMenuItem.Enabled = true;
					fileViewToolStripMenuItem.Enabled = true;
					fileHexViewToolStripMenuItem.Enabled = true;
					extractToolStripMenuItem.Enabled = true;
					deleteToolStripMenuItem.Enabled = true;
					renameToolStripMenuItem.Enabled = true;
					break;

				default:
					fileinfoToolStripMenuItem.Enabled = false;
					fileViewToolStripMenuItem.Enabled = false;
					fileHexViewToolStripMenuItem.Enabled = false;
					extractToolStripMenuItem.Enabled = true;
					deleteToolStripMenuItem.Enabled = true;
					renameToolStripMenuItem.Enabled = false;
					break;
			}
			contextMenuStrip1.Show(Cursor.Position);

		} 

		/// <summary>
		/// On OS-9 disks, every item is enabled except Delete and Rename on the root. On other
		/// disks, only Extract is offered, and only for a node below the root.
		/// </summary>
		private void UpdateTreeContextMenu()
		{
			if (disk.IsOS9)
			{
				int LSN = int.Parse(treeView1.SelectedNode.Name);

				treeExtractToolStripMenuItem.Enabled = true;
				treeCreateDirectoryToolStripMenuItem.Enabled = true;
				treeDirinfoToolStripMenuItem.Enabled = true;
			
				if (LSN == 0) 
				{
					treeDeleteToolStripMenuItem.Enabled = false;
					treeRenameToolStripMenuItem.Enabled = false;
				}
				else
				{
					treeDeleteToolStripMenuItem.Enabled = true;
					treeRenameToolStripMenuItem.Enabled = true;
				}
			}
			else
			{
				if (int.Parse(treeView1.SelectedNode.Name) == 0) treeExtractToolStripMenuItem.Enabled = false; else treeExtractToolStripMenuItem.Enabled = true;
				treeDirinfoToolStripMenuItem.Enabled = false;
				treeCreateDirectoryToolStripMenuItem.Enabled = false;
				treeDeleteToolStripMenuItem.Enabled = false;
				treeRenameToolStripMenuItem.Enabled = false;
				treeDirinfoToolStripMenuItem.Enabled = false;
			}
			contextMenuStrip2.Show(Cursor.Position);
		} 


		/// <summary>
		/// Adds one child of the root per partition, keyed 1 to Partitions and named "Partition 0"
		/// upward.
		/// </summary>
		internal void PopulatePartitions()
		{
		 
			TreeNode tn = treeView1.Nodes[0];

			for (int i=1; i<=disk.DiskImage.Partitions; i++)
			{
				Directory dir = disk.GetDirectory(i);

				string ptname = string.Format("Partition {0}",i-1);

				byte[] labelSector = disk.DiskImage.ReadSector(0,17,17);

				// The label runs up to the first 0x00 or 0xff byte. If that byte is at position 0,
				// or no terminator is found, end stays 0 and the default name is kept.
				int end = 0;
				for(int pos=0; pos < labelSector.Length; pos++)
					if (labelSector[pos] == 0x00 || labelSector[pos] == 0xff)
					{
						end = pos;
						break;
					}

				if (end>0)
				{
					byte[] p = new byte[end];
					Array.Copy(labelSector, 0, p, 0, end);


					ptname = System.Text.Encoding.ASCII.GetString(p).Trim();
				}

				tn.Nodes.Add(i.ToString(), ptname);
			}
			
			tn.Expand();

		} 


		/// <summary>
		/// Adds a child node for each subfolder, keyed by its number, and recurses into it; "." and
		/// ".." are skipped so the walk does not loop. DoEvents after each directory lets the
		/// window repaint during a long scan.
		/// </summary>
		internal void PopulateTree(int LSN, ref TreeNode tn)
		{
			Directory dir;

			dir = disk.GetDirectory(LSN);
			

			foreach(DirectoryEntry de in dir)
			{
				if (de.isDirectory && de.Filename !=".." && de.Filename != ".")
				{	
					TreeNode sub = tn.Nodes.Add(de.LSN.ToString(), de.Filename);

					PopulateTree(de.LSN, ref sub);
				}
			}
			Application.DoEvents();
		}

		/// <summary>
		/// Fills the list with the entries of the directory at LSN and replaces what was shown
		/// before.
		/// </summary>
		internal void Populate(int LSN)

		{
        
			Directory dir;
			dir = disk.GetDirectory(LSN);
			PopulateListView(dir);

		}



		#endregion

		#region Windows Designer Generated Code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.treeDirinfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.treeCreateDirectoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.treeExtractToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.treeDeleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.treeRenameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.listView1 = new System.Windows.Forms.ListView();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.fileinfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fileViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fileHexViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.extractToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.contextMenuStrip2.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel3});
			this.statusStrip1.Location = new System.Drawing.Point(0, 275);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(540, 22);
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
			this.toolStripStatusLabel1.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(175, 17);
			this.toolStripStatusLabel1.Spring = true;
			this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// toolStripStatusLabel2
			// 
			this.toolStripStatusLabel2.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
			this.toolStripStatusLabel2.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
			this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
			this.toolStripStatusLabel2.Size = new System.Drawing.Size(175, 17);
			this.toolStripStatusLabel2.Spring = true;
			this.toolStripStatusLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// toolStripStatusLabel3
			// 
			this.toolStripStatusLabel3.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
			this.toolStripStatusLabel3.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
			this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
			this.toolStripStatusLabel3.Size = new System.Drawing.Size(175, 17);
			this.toolStripStatusLabel3.Spring = true;
			this.toolStripStatusLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeView1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.listView1);
			this.splitContainer1.Size = new System.Drawing.Size(540, 275);
			this.splitContainer1.SplitterDistance = 180;
			this.splitContainer1.TabIndex = 2;
			// 
			// treeView1
			// 
			this.treeView1.AllowDrop = true;
			this.treeView1.ContextMenuStrip = this.contextMenuStrip2;
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.Location = new System.Drawing.Point(0, 0);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(180, 275);
			this.treeView1.TabIndex = 0;
			this.treeView1.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.treeView1_DrawNode);
			this.treeView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView1_DragDrop);
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.treeView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseDown);
			this.treeView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView1_DragEnter);
			this.treeView1.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
			this.treeView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView1_KeyDown);
			this.treeView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView1_ItemDrag);
			// 
			// contextMenuStrip2
			// 
			this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.treeDirinfoToolStripMenuItem,
            this.treeCreateDirectoryToolStripMenuItem,
            this.treeExtractToolStripMenuItem,
            this.treeDeleteToolStripMenuItem,
            this.treeRenameToolStripMenuItem});
			this.contextMenuStrip2.Name = "contextMenuStrip2";
			this.contextMenuStrip2.Size = new System.Drawing.Size(132, 114);
			// 
			// treeDirinfoToolStripMenuItem
			// 
			this.treeDirinfoToolStripMenuItem.Name = "treeDirinfoToolStripMenuItem";
			this.treeDirinfoToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.treeDirinfoToolStripMenuItem.Text = "Folder &Info";
			this.treeDirinfoToolStripMenuItem.Click += new System.EventHandler(this.treeDirinfoToolStripMenuItem_Click);
			// 
			// treeCreateDirectoryToolStripMenuItem
			// 
			this.treeCreateDirectoryToolStripMenuItem.Name = "treeCreateDirectoryToolStripMenuItem";
			this.treeCreateDirectoryToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.treeCreateDirectoryToolStripMenuItem.Text = "&Create Dir";
			this.treeCreateDirectoryToolStripMenuItem.Click += new System.EventHandler(this.treeCreateDirectoryToolStripMenuItem_Click);
			// 
			// treeExtractToolStripMenuItem
			// 
			this.treeExtractToolStripMenuItem.Name = "treeExtractToolStripMenuItem";
			this.treeExtractToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.treeExtractToolStripMenuItem.Text = "&Extract";
			this.treeExtractToolStripMenuItem.Click += new System.EventHandler(this.treeExtractToolStripMenuItem_Click);
			// 
			// treeDeleteToolStripMenuItem
			// 
			this.treeDeleteToolStripMenuItem.Name = "treeDeleteToolStripMenuItem";
			this.treeDeleteToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.treeDeleteToolStripMenuItem.Text = "&Delete";
			this.treeDeleteToolStripMenuItem.Click += new System.EventHandler(this.treeDeleteToolStripMenuItem_Click);
			// 
			// treeRenameToolStripMenuItem
			// 
			this.treeRenameToolStripMenuItem.Name = "treeRenameToolStripMenuItem";
			this.treeRenameToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.treeRenameToolStripMenuItem.Text = "&Rename";
			this.treeRenameToolStripMenuItem.Click += new System.EventHandler(this.treeRenameToolStripMenuItem_Click);
			// 
			// listView1
			// 
			this.listView1.AllowDrop = true;
			this.listView1.ContextMenuStrip = this.contextMenuStrip1;
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(356, 275);
			this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listView1.TabIndex = 0;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView1_DragDrop);
			this.listView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDown);
			this.listView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView1_DragEnter);
			this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
			this.listView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listView1_ItemDrag);
			this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileinfoToolStripMenuItem,
            this.fileViewToolStripMenuItem,
            this.fileHexViewToolStripMenuItem,
            this.extractToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.renameToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(144, 136);
			// 
			// fileinfoToolStripMenuItem
			// 
			this.fileinfoToolStripMenuItem.Name = "fileinfoToolStripMenuItem";
			this.fileinfoToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.fileinfoToolStripMenuItem.Text = "File &Info";
			this.fileinfoToolStripMenuItem.Click += new System.EventHandler(this.fileinfoToolStripMenuItem_Click);
			// 
			// fileViewToolStripMenuItem
			// 
			this.fileViewToolStripMenuItem.Name = "fileViewToolStripMenuItem";
			this.fileViewToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.fileViewToolStripMenuItem.Text = "File &View";
			this.fileViewToolStripMenuItem.Click += new System.EventHandler(this.fileViewToolStripMenuItem_Click);
			// 
			// fileHexViewToolStripMenuItem
			// 
			this.fileHexViewToolStripMenuItem.Name = "fileHexViewToolStripMenuItem";
			this.fileHexViewToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.fileHexViewToolStripMenuItem.Text = "File &Hex View";
			this.fileHexViewToolStripMenuItem.Click += new System.EventHandler(this.fileHexViewToolStripMenuItem_Click);
			// 
			// extractToolStripMenuItem
			// 
			this.extractToolStripMenuItem.Name = "extractToolStripMenuItem";
			this.extractToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.extractToolStripMenuItem.Text = "&Extract";
			this.extractToolStripMenuItem.Click += new System.EventHandler(this.extractToolStripMenuItem_Click);
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.deleteToolStripMenuItem.Text = "&Delete";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// renameToolStripMenuItem
			// 
			this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
			this.renameToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.renameToolStripMenuItem.Text = "&Rename";
			this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
			// 
			// DiskViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(540, 297);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.statusStrip1);
			this.Name = "DiskViewer";
			this.Text = "Disk Viewer";
			this.Load += new System.EventHandler(this.DiskView_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DiskView_FormClosing);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.contextMenuStrip2.ResumeLayout(false);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion


	}
}
