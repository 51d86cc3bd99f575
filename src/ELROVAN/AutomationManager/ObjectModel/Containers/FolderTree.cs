/*
 * Builds a folder hierarchy once, in the constructor, from a flat sequence of folder entities,
 * then answers lookups by folder ID and by parent. TreeCreator links the entities through the
 * shared FolderKeyProvider and returns a root node plus a dictionary of nodes keyed by Guid. Every
 * query reads only that dictionary. No member changes the tree after construction.
 */
using ELROVAN.AutomationManager.Entities.Jobs;
using GalvoMex.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELROVAN.AutomationManager.ObjectModel.Containers
{
	public abstract class FolderTree
	{
		/// <summary>
		/// Stateless, so one static instance serves every tree.
		/// </summary>
		private static readonly FolderKeyProvider _FolderKeyProvider = new FolderKeyProvider();

		private readonly ComplexTreeNode<IFolderEntity> _root;

		/// <summary>
		/// Filled by TreeCreator through the out parameter; the lookup methods treat its keys as
		/// folder IDs.
		/// </summary>
		private readonly Dictionary<Guid, ComplexTreeNode<IFolderEntity>> _folders;

		public int Count => _folders.Count;

		/// <summary>
		/// Nodes without a Subject are skipped, so this can yield fewer items than Count reports.
		/// </summary>
		public IEnumerable<IFolderEntity> Folders => from folderNode in _folders.Values
		where folderNode.Subject != null
		select folderNode.Subject;

		public bool TryGetFolder(Guid folderId, out IFolderEntity folder)
		{
			folder = null;
			ComplexTreeNode<IFolderEntity> value = default(ComplexTreeNode<IFolderEntity>);
			if (_folders.TryGetValue(folderId, out value))
			{
				folder = value.Subject;
			}
			// False both when the ID is absent and when its node carries no subject.
			return folder != null;
		}

		public bool TryGetParentFolder(IFolderEntity folder, out IFolderEntity parentFolder)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			return TryGetParentFolder(folder.FolderID, out parentFolder);
		}

		public bool TryGetParentFolderId(Guid folderId, out Guid parentFolderId)
		{
			// Stays Guid.Empty whenever no parent folder is found.
			parentFolderId = Guid.Empty;
			IFolderEntity parentFolder = default(IFolderEntity);
			if (TryGetParentFolder(folderId, out parentFolder))
			{
				parentFolderId = parentFolder.FolderID;
				return true;
			}
			return false;
		}

		public bool TryGetParentFolder(Guid folderId, out IFolderEntity parentFolder)
		{
			parentFolder = null;
			ComplexTreeNode<IFolderEntity> value = default(ComplexTreeNode<IFolderEntity>);
			if (_folders.TryGetValue(folderId, out value))
			{
				// A node with no parent, or whose parent has no subject, gives false.
				ComplexTreeNode<IFolderEntity> parent = value.Parent;
				if (parent != null)
				{
					parentFolder = parent.Subject;
				}
			}
			return parentFolder != null;
		}

		protected FolderTree(IEnumerable<IFolderEntity> folderEntities)
		{
			if (folderEntities == null)
			{
				throw new ArgumentNullException("folderEntities");
			}
			TreeCreator<IFolderEntity, Guid> treeCreator = new TreeCreator<IFolderEntity, Guid>();
			// A readonly field may be assigned through out here because this is the constructor.
			_root = treeCreator.CreateTree(folderEntities, _FolderKeyProvider, out _folders);
		}
	}
}
