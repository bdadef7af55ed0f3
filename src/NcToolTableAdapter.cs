using CMS_CORE_Library;
using CMS_CORE_Library.Models;
using Step.Config;
using Step.Database.Controllers;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.ToolModels;
using Step.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Step.NC
{
	/// <summary>
	/// This class is used to hide the logic required to communicate with Nc in relation to the tool table
	/// </summary>
	public class NcToolTableAdapter : NcAdapter
	{
		#region ####### DTO Return ########
		/// <summary>
		/// Returns the list of tools from the tool table
		/// </summary>
		/// <param name="readOffsets">Boolean used to determine if the offsets should be read from Nc</param>
		/// <param name="dtoTools">The result list of tools</param>
		/// <returns>CmsError - CMS error list</returns>
		public CmsError GetToolsData(bool readOffsets, out List<DTONcToolModel> dtoTools)
		{
			dtoTools = new List<DTONcToolModel>();
			CmsError err = DataStructures.NO_ERROR;

			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				List<DbNcToolModel> tools = toolsManager.FindToolsWithDependencies();

				foreach (DbNcToolModel tool in tools)
				{
					// If reading offsets fails for one tool the loop goes on; the last error
					// is returned.
					DTONcToolModel data = (DTONcToolModel)tool;
					if (readOffsets)
					{
						CmsError offsetErr = GetToolOffsets(tool, ref data);  //Load the offsets
						if (offsetErr.IsError())
							err = offsetErr;
					}

					dtoTools.Add(data);
				}
			}
			return err;
		}
		/// <summary>
		/// Reads the offsets associated with the provided tool
		/// </summary>
		///<param name="tool">The tool that stores the offset Id of each offset</param>
		///<param name="dtoTool">The tool with offsets read</param>
		/// <returns>CmsError - CMS error list</returns>
		public CmsError GetToolOffsets(DbNcToolModel tool, ref DTONcToolModel dtoTool)
		{
			dtoTool = (DTONcToolModel)tool;
			// The same OffsetModel instance is passed to each read, so all filled slots may refer
			// to one object.
			OffsetModel offsetData = new OffsetModel();
			CmsError err = DataStructures.NO_ERROR;

			// An offset id of null or 0 means the slot is empty and nothing is read from the
			// controller.
			if (tool.OffsetId1 != null && tool.OffsetId1 != 0)
			{
				err = numericalControl.TOOLS_ROffset((short)tool.OffsetId1, ref offsetData);
				if (err.IsError())
					return err;
				dtoTool.Offset1 = offsetData;
			}

			if (tool.OffsetId2 != null && tool.OffsetId2 != 0)
			{
				err = numericalControl.TOOLS_ROffset((short)tool.OffsetId2, ref offsetData);
				if (err.IsError())
					return err;
				dtoTool.Offset2 = offsetData;
			}

			if (tool.OffsetId3 != null && tool.OffsetId3 != 0)
			{
				err = numericalControl.TOOLS_ROffset((short)tool.OffsetId3, ref offsetData);
				if (err.IsError())
					return err;
				dtoTool.Offset3 = offsetData;
			}

			return err;
		}
		/// <summary>
		/// Adds the specified tool to the database
		/// </summary>
		/// <param name="tool">The description of the tool to be added to the database</param>
		/// <param name="toolId">The ID of the tool being added to the database</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError AddTool(DTONewNcToolModel tool, out DTONcToolModel dtoTool, short toolId)
		{
			dtoTool = new DTONcToolModel();
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				DbNcToolModel dbTool = toolsManager.AddTool(tool, toolId);

				// With the offset option off, offset slot 1 is tied to the tool id.
				// UpdateToolOffsetId opens its own context and transaction, so the new tool row is
				// already saved whatever happens there.
				if (!ServerConfig.ToolManagerConfig.OffsetOpt)
				{ 
					// The offsetId should be == toolId if the offset option is not set, otherwise it should be specified in the tool
					CmsError err = UpdateToolOffsetId(dbTool.ToolId, 1, dbTool.ToolId, out DTONcToolModel dtoOut);
					if (err.IsError())
						return err;
					dbTool.OffsetId1 = dbTool.ToolId;
				}
				// An error from reading offsets is returned, with the tool already stored.
				return GetToolOffsets(dbTool, ref dtoTool); // This returns the same tool as dbTool plus 0,1 or more offsets.
			}
		}
		/// <summary>
		/// The specified tool's information is replaced with one specified in 'tool'
		/// </summary>
		/// <param name="toolId">The Id of the tool that is supposed to be updated</param>
		/// <param name="newTool">The new tool data</param>
		/// <param name="dtoToolWithFamily">Tool with new family values to update family if no family is linked to selected tool</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateTool(int toolId, DTONewNcToolModel newTool, out DTONcToolModel toolWithOffsets, DTONewNcToolWithFamilyModel dtoToolWithFamily)
		{
			toolWithOffsets = new DTONcToolModel();
			CmsError err;

			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				using (DbContextTransaction transaction = toolsManager.dbCtx.Database.BeginTransaction())
				{
					if (!ServerConfig.ToolManagerConfig.FamilyOpt)
					{
						DTONewNcFamilyModel family = new DTONewNcFamilyModel();
						SupportFunctions.CopyProperties(dtoToolWithFamily, family);
						family = (DTONcFamilyModel)toolsManager.UpdateFamily((int)dtoToolWithFamily.FamilyId, family);
					}

					DbNcToolModel tool = toolsManager.UpdateTool(toolId, newTool);

					err = GetToolOffsets(tool, ref toolWithOffsets);
					if (err.IsError())
					{
						transaction.Rollback();
						return err;
					}

					bool ncStartIsActive = false;
					// The controller is locked and written only when the tool's shank sits in a
					// magazine; otherwise only the database changes, and they are committed with
					// no controller call.
					if(tool.ShankId != null)
					{
						var inShank = toolsManager.FindShankWithTools((int)tool.ShankId);
						if (inShank.MagazineId != null)
						{
							ncStartIsActive = true;
							// 1. Lock tools data+
							err = numericalControl.TOOLS_WStartEditData();
							if (err.IsError())
							{
								ManageErrorAndTransaction(err, transaction, ncStartIsActive);
								return err;
							}
							// 2. Send family data
							err = UpdateNcFamily(toolsManager);
							if (err.IsError())
							{
								ManageErrorAndTransaction(err, transaction, true);
								return err;
							}
							// 3. Send tool data
							err = UpdateNcTools(toolsManager);
						}
					}

					// err here holds the result of the tool send, which is returned.
					ManageErrorAndTransaction(err, transaction, ncStartIsActive);

					return err;
				}
			}
		}
		/// <summary>
		/// Sends to Nc the tools that are loaded in shanks placed in a magazine
		/// </summary>
		/// <param name="toolsManager">The database controller to be used, a new one is created if none is provided</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateNcTools(NcToolManagerController toolsManager = null)
		{
			// A controller created here is disposed once the tools are sent.
			if (toolsManager == null)
				using (toolsManager = new NcToolManagerController())
					return UpdateNcTools(toolsManager);

			// Same filter as in UpdateNcFamily: only tools in shanks that sit in a magazine are
			// sent.
			List<NcShankModel> shanks = toolsManager.FindShanks().Where(x => x.MagazineId != null).Select(x => (NcShankModel)x).ToList();
			List<NcToolModel> tools = toolsManager.FindTools().Select(x => (NcToolModel)x).Where(x => shanks.Any(y => y.ShankId == x.ShankId)).ToList();

			return numericalControl.TOOLS_WUpdateTools(tools);
		}
		/// <summary>
		/// Updates the provided offset with the provided data replacing the specified offset
		/// </summary>
		/// <param name="offsetId">The ID of the offset to be updated</param>
		/// <param name="offsetData">The new offset data</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateOffset(short offsetId, OffsetModel offsetData)
		{
			return numericalControl.TOOLS_WOffset(offsetId, ref offsetData);
		}
		/// <summary>
		/// Associates the provided offset to the specified tool
		/// </summary>
		/// <param name="toolId">The tool to be associated</param>
		/// <param name="positionId">The offset position [1,2 or 3]</param>
		/// <param name="offsetId">The offset to be associated to the tool. 
		/// The tool also stores a offsetId in order to track the names of the loaded offsets</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateToolOffsetId(int toolId, int positionId, short offsetId, out DTONcToolModel toolWithOffsets)
		{
			toolWithOffsets = new DTONcToolModel();
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				using (DbContextTransaction transaction = toolsManager.dbCtx.Database.BeginTransaction())
				{ 
					DbNcToolModel dbTool = toolsManager.UpdateToolOffset(toolId, positionId, offsetId);

					CmsError err = GetToolOffsets(dbTool, ref toolWithOffsets); // In order to return the created offset maps that the offset is the respective position
					if (err.IsError())
					{
						transaction.Rollback();
						return err;
					}

					bool ncStartIsActive = false;
					if (dbTool.ShankId != null)
					{
						var inShank = toolsManager.FindShankWithTools((int)dbTool.ShankId);
						if (inShank.MagazineId != null)
						{
							ncStartIsActive = true;
							// 1. Lock tools data+
							err = numericalControl.TOOLS_WStartEditData();
							if (err.IsError())
							{
								ManageErrorAndTransaction(err, transaction, ncStartIsActive);
								return err;
							}
							// 2. Send tool data
							err = UpdateNcTools(toolsManager);
						}
					}

					ManageErrorAndTransaction(err, transaction, ncStartIsActive);
					return err;
				}
			}
		}
		/// <summary>
		/// Deletes the tool, the family and the shank if necessary
		/// </summary>
		/// <param name="tool">The tool to be removed</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError DeleteNcTool(DbNcToolModel tool)
		{
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				using (DbContextTransaction transaction = toolsManager.dbCtx.Database.BeginTransaction())
				{
					// 1. Delete the family if the family option is activated and it is no longer used
					if (!ServerConfig.ToolManagerConfig.FamilyOpt)
					{
						// The family is removed together with its last tool; the count includes
						// the tool being deleted here, so 1 means no other tool remains.
						var familyToDelete = toolsManager.FindFamily((int)tool.FamilyId);
						if (familyToDelete != null && familyToDelete.Tools.Count() == 1)
						{ //If its the last tool on the family delete it
							toolsManager.DeleteFamily(familyToDelete.FamilyId);
						}
					}

					// 2. Delete the shank if the shank option is activated and it is no longer used
					DbNcShankModel shank = null;
					// With the shank option off each tool has its own shank, so the shank is
					// deleted with the tool.
					if (!ServerConfig.ToolManagerConfig.ShankOpt && tool.ShankId != null)
					{
						shank = toolsManager.FindShankWithTools((int)tool.ShankId);
						toolsManager.DeleteNcShank(shank.ShankId);
					}

					// 3. Delete the tool itself
					// If there are no shanks then the tool points to 0 in the shank, this means that the same tool can be inserted
					// on several shanks, because different shanks can point to the same tool
					toolsManager.DeleteTool(tool.ToolId);

					bool ncStartIsActive = false;
					CmsError err = DataStructures.NO_ERROR;
					// The controller is updated only when a shank was deleted and it sat in a
					// magazine.
					if (tool.ShankId != null && shank != null)
					{
						if (shank.MagazineId != null)
						{
							ncStartIsActive = true;

							// 1. Lock tools data+
							err = numericalControl.TOOLS_WStartEditData();
							if (err.IsError())
							{
								ManageErrorAndTransaction(err, transaction, ncStartIsActive);
								return err;
							}
							// 2. Send tool data
							err = UpdateNcTools(toolsManager);
							// 3. Send shank and family data
							if (!err.IsError())
								err = UpdateNcShanks(toolsManager);
							if (!err.IsError())
								err = UpdateNcFamily(toolsManager);
						}
					}

					ManageErrorAndTransaction(err, transaction, ncStartIsActive);
					return err;
				}
			}
		}
		/// <summary>
		/// Update the given shank with the given data
		/// </summary>
		/// <param name="shankId">The ID for the shank to be updated</param>
		/// <param name="dtoShank">The shank with the new data</param>
		/// <param name="shank">The updated shank</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateShank(int shankId, DTONewNcShankModel dtoShank, out DTONcShankModel shank)
		{
			shank = new DTONcShankModel();
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				using (DbContextTransaction transaction = toolsManager.dbCtx.Database.BeginTransaction())
				{
					bool ncStartIsActive = false;
					CmsError err = DataStructures.NO_ERROR;

					bool wasInMagazine = toolsManager.FindShankWithTools(shankId)?.MagazineId != null;
					shank = (DTONcShankModel)toolsManager.UpdateShank(shankId, dtoShank);
					// A shank in a magazine before or after the update is sent.
					if (shank.MagazineId != null || wasInMagazine)
					{
						ncStartIsActive = true;
						// 1. Lock tools data+
						err = numericalControl.TOOLS_WStartEditData();
						if (err.IsError())
						{
							ManageErrorAndTransaction(err, transaction, ncStartIsActive);
							return err;
						}
						// 2. Send tool data
						err = UpdateNcShanks(toolsManager);
					}

					ManageErrorAndTransaction(err, transaction, ncStartIsActive);
					return err;
				}
			}
		}
		/// <summary>
		/// Removes the associated shank from all the tools and deletes the shank from the database
		/// </summary>
		/// <param name="shankId">The shank to be deleted</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError DeleteNcShank(int shankId)
		{
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				CmsError err = DataStructures.NO_ERROR;
				using (DbContextTransaction transaction = toolsManager.dbCtx.Database.BeginTransaction())
				{
					DbNcShankModel shank = toolsManager.DeleteNcShank(shankId);

					bool ncStartIsActive = false;
					if (shank.MagazineId != null)
					{
						ncStartIsActive = true;
						// 1. Lock tools data+
						err = numericalControl.TOOLS_WStartEditData();
						if (err.IsError())
						{
							ManageErrorAndTransaction(err, transaction, ncStartIsActive);
							return err;
						}
						// 2. Send tool data
						err = UpdateNcShanks(toolsManager);
					}

					ManageErrorAndTransaction(err, transaction, ncStartIsActive);
					return err;
				}
			}
		}
		private CmsError UpdateNcShanks(NcToolManagerController toolsManager)
		{
			List<NcShankModel> shanks = toolsManager.FindShanks().Where(x => x.MagazineId != null).Select(x => (NcShankModel)x).ToList();

			return numericalControl.TOOLS_WUpdateShanks(shanks);
		}

		/// <summary>
		/// Adds the specified family to the database
		/// </summary>
		/// <param name="family">The family to be added to the database</param>
		/// <returns>Family created</returns>
		public DTONcFamilyModel AddFamily(DTONcFamilyModel family)
		{
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				return (DTONcFamilyModel)toolsManager.AddFamily(family);
			}
		}
		/// <summary>
		/// Replaces the values of the family specified in 'familyId' with the values specified in 'family'
		/// </summary>
		/// <param name="familyId">The Id of the family that is supposed to be updated</param>
		/// <param name="family">The new family data</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateFamily(int familyId, DTONewNcFamilyModel family, out DTONcFamilyModel newFamily)
		{
			newFamily = new DTONcFamilyModel();
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				using (DbContextTransaction transaction = toolsManager.dbCtx.Database.BeginTransaction())
				{
					// Family edits always lock and write to the controller, whatever the magazines
					// hold.
					newFamily = (DTONcFamilyModel)toolsManager.UpdateFamily(familyId, family);
					//We first start data because when we stop data we pass stop editing and send data order

					// 1. Lock tools data+
					CmsError err = numericalControl.TOOLS_WStartEditData();
					if (err.IsError())
					{
						ManageErrorAndTransaction(err, transaction, true);
						return err;
					}

					err = UpdateNcFamily(toolsManager);

					ManageErrorAndTransaction(err, transaction, true);
					return err;
				}
			}
		}
		/// <summary>
		/// Removes all the shanks using a given family and then deletes the given family
		/// </summary>
		/// <param name="famId">The family to be deleted</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError DeleteNcFamily(int famId)
		{
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				using (DbContextTransaction transaction = toolsManager.dbCtx.Database.BeginTransaction())
				{
					// 1. Lock tools data+
					CmsError err = numericalControl.TOOLS_WStartEditData();
					// If the lock fails, the transaction is disposed without commit, so the
					// database changes are discarded.
					if (err.IsError())
						return err;

					// With the shank option off, the shanks of the family are deleted before the
					// family itself.
					if (!ServerConfig.ToolManagerConfig.ShankOpt)
					{
						List<DbNcShankModel> shanks = toolsManager.FindShanksByFamilyId(famId);
						foreach (DbNcShankModel shank in shanks)
						{
							if (shank != null)
								toolsManager.DeleteNcShank(shank.ShankId);
						}
					}
					toolsManager.DeleteFamily(famId);
					err = UpdateNcFamily(toolsManager);

					ManageErrorAndTransaction(err, transaction, true);
					return err;
				}
			}
		}
		private CmsError UpdateNcFamily(NcToolManagerController toolsManager)
		{
			// The usage of lists tools, shanks and families is done because this way we guaranty that all 3
			// lists have the same time of response, if we had query the list each time the method existed,
			// there are small changes between the functions that are called in this method
			List<NcShankModel> shanks = toolsManager.FindShanks().Where(x => x.MagazineId != null).Select(x => (NcShankModel)x).ToList();
			// Tools are kept only when their shank is in a magazine; tools without a shank, or in
			// a shank off any magazine, are not sent.
			List<NcToolModel> tools = toolsManager.FindTools().Select(x => (NcToolModel)x).Where(x => shanks.Any(y => y.ShankId == x.ShankId)).ToList();
			List<NcFamilyModel> families = toolsManager.FindFamilies().Select(x => (NcFamilyModel)x).Where(x => tools.Any(y => y.FamilyId == x.FamilyId)).ToList();

			// 3. Send family data
			return numericalControl.TOOLS_WUpdateFamilies(families);
		}

		/// <summary>
		/// Replaces the values of the magazine position specified in 'dbPos' with the values specified in 'dtoPos'
		/// </summary>
		/// <param name="dbPos">Object with ids for the respective position that is supposed to be updated</param>
		/// <param name="dtoPos">The new magazine position data</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateMagazinePosition(DbNcMagazinePositionModel dbPos, DTONcMagazinePositionModel dtoPos, out DTONcMagazinePositionModel magPos)
		{
			magPos = new DTONcMagazinePositionModel();
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				using (DbContextTransaction transaction = toolsManager.dbCtx.Database.BeginTransaction())
				{
					//We first start data because when we stop data we pass stop editing and send data order
					CmsError error = StartEditData();
					if (error.IsError())
					{
						ManageErrorAndTransaction(error, transaction, true);
						return error;
					}

					magPos = (DTONcMagazinePositionModel)toolsManager.UpdatePosition(dbPos, dtoPos);
					// All magazine positions are sent, not only the one that changed.
					List<NcMagazinePositionModel> positions = toolsManager.FindMagazinesPositions().Select(x => (NcMagazinePositionModel)x).ToList();
					error = numericalControl.TOOLS_WUpdateMagazinePositions(positions);

					ManageErrorAndTransaction(error, transaction, true);
					return error;
				}
			}
		}
		/// <summary>
		/// Manages the close-up of the process, if there is an error with the data base object or there is an error in 
		/// the communication of nc, a rollback is made in order to maintain consistency in the two environments. 
		/// If everything has gone as planned the transaction is committed confirming that the data changed up to this point.
		/// </summary>
		/// <param name="cmsError">Error produced at the end of an operation</param>
		/// <param name="ncStartIsActive">Boolean indicating if the nc start was used to modify data, case it is the data must be restored to not
		/// affect the correct functioning of Nc</param>
		private void ManageErrorAndTransaction(CmsError cmsError, DbContextTransaction dbContextTransaction, bool ncStartIsActive)
		{
			// The database is rolled back before the controller backup is restored. The controller
			// is touched only when the lock was taken, so the two sides end in the same state.
			if (cmsError.IsError())
			{
				dbContextTransaction.Rollback();
				if(ncStartIsActive)
					numericalControl.TOOLS_WRestoreBackup(); //restore backup only restores the last executed update
			}
			else
			{
				dbContextTransaction.Commit();
				if (ncStartIsActive)
					numericalControl.TOOLS_WStopEditData();
			}
		}
		#endregion

		#region  ####### DTO with cms CmsError output ########
		/// <summary>
		/// Sets the inclusion of the tool in the shank
		/// </summary>
		/// <param name="tool">The tool to be inserted</param>
		/// <param name="shankId">The shank into which the tool will be inserted</param>
		/// <returns>DTONcShankModel - will include the tool insert into it</returns>
		public DTONcShankModel LoadIntoShank(DbNcToolModel tool, short shankId)
		{
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				return toolsManager.LoadToolIntoShank(tool, shankId);
			}
		}
		/// <summary>
		/// Eliminates the inserted tool in the shank, making the shank empty
		/// </summary>
		/// <param name="tool">The tool to be removed</param>
		/// <returns>DTONcShankModel - a DTONcShankModel with ShankId = 0 since the shank is empty</returns>
		public DTONcShankModel UnloadFromShank(DbNcToolModel tool)
		{
			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				return toolsManager.UnloadToolFromShank(tool);
			}
		}
		/// <summary>
		/// Basic setup of the NC tool manager configurations
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError SetupNcToolManager()
		{
			// An empty position table means a new database; positions are then built from the
			// controller's magazine configuration.
			CmsError err = UpdateMagazinePositionConf(out bool newDb);
			if (err.IsError())
				return err;
			//Write option
			err = WriteOption();
			if (err.IsError())
				return err;
			//Create/Check data
			using (var toolsManager = new NcToolManagerController())
			{
				if (newDb)
				{
					List<NcToolModel> tools = new List<NcToolModel>();
					List<NcFamilyModel> families = new List<NcFamilyModel>();
					List<NcShankModel> shanks = new List<NcShankModel>();

					err = numericalControl.TOOLS_RStoredData(ref tools, ref families, ref shanks);
					if (err.IsError())
						return err;

					// A new database is filled from the table already stored on the controller, so
					// its current tooling is kept.
					if (tools.Count > 0 || families.Count > 0 || shanks.Count > 0)
					{ // The Database is init with the Nc stored toolTable Data.
						DTOExportToolTableModel data = new DTOExportToolTableModel
						{
							Tools = tools.Select(x => (DbNcToolModel)x).ToList(),
							Families = families.Select(x =>
							{
								DbNcFamilyModel family = (DbNcFamilyModel)x;
								// Imported families get the name "Fam" plus their id, for example
								// "Fam7".
								family.Name = "Fam" + family.FamilyId.ToString();
								return family;
							}).ToList(),
							Shanks = shanks.Select(x => (DbNcShankModel)x).ToList()
						};
						toolsManager.ImportData(data);
					}
				}


				List<DTONcToolModel> storedTools = toolsManager.GetTools();
				bool problemExists = false;
				// Each stored tool must follow the id rules of the options that are off, for
				// example a shank id equal to the tool id when the shank option is off. Any tool
				// that breaks them stops the setup with OPTION_NOT_CONSISTENT_ERROR.
				if (storedTools != null && storedTools.Count() > 0)
					problemExists = storedTools.Exists(x => {
						if (ServerConfig.ToolManagerConfig.FamilyOpt || x.FamilyId == x.Id)
						{
							if (!ServerConfig.ToolManagerConfig.ShankOpt)
							{
								if (x.ShankId != x.Id)
									return true;
							}
							if (!ServerConfig.ToolManagerConfig.OffsetOpt)
							{
								if (x.OffsetId1 != x.Id || (x.OffsetId2 != null && x.OffsetId3 != null))
									return true;
							}
							return false;
						}

						return true;
					});
				if (problemExists)
					return DataStructures.OPTION_NOT_CONSISTENT_ERROR;

				// Any magazine left locked by a previous session is released once the data checks
				// pass.
				err = RestoreTableLock();
				if (err.IsError())
					return err;
			}

			return DataStructures.NO_ERROR;
		}
		/// <summary>
		/// Update the Magazine positon configuration with the configuration of the magazine
		/// Bool - newDb signal is true when a new Db is created
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateMagazinePositionConf(out bool newDb)
		{
			newDb = false;
			using (var toolsManager = new NcToolManagerController())
			{
				List<DbNcMagazinePositionModel> magazinePositions = toolsManager.FindMagazinesPositions();
				if (magazinePositions.Count <= 0)
				{
					newDb = true;
					CmsError err = GetMagazineConfiguration(out List<NcMagazineConfigModel> config);
					if (err.IsError())
						return err;

					List<DbNcMagazinePositionModel> magConf = new List<DbNcMagazinePositionModel>();
					foreach (var magConfig in config)
					{
						// One row for each position from 1 to MaxPositions, all enabled and typed
						// straight. The byte counter would never pass 255, so a magazine with more
						// positions would make this loop endless.
						for (byte i = 1; i <= magConfig.MaxPositions; i++)
						{
							magConf.Add(new DbNcMagazinePositionModel
							{
								MagazineId = magConfig.Id,
								PositionId = i,
								Disabled = false,
								Type = (byte)DataStructures.NC_MAGAZINE_TYPE.STRAIGHT
							});
						}
					}
					toolsManager.SetupMagazinePositions(magConf);
					return err;
				}
			}

			return DataStructures.NO_ERROR;
		}
		/// <summary>
		/// Informing NC about the options configuration parameters chosen by the user
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError WriteOption()
		{
			ToolManagerOptionsModel option = new ToolManagerOptionsModel();
			SupportFunctions.CopyProperties(ServerConfig.ToolManagerConfig, option);
			return numericalControl.TOOLS_WOptions(option);
		}
		/// <summary>
		/// Request the magazine configuration from Nc
		/// </summary>
		/// <param name="config">The Nc magazine configuration</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError GetMagazineConfiguration(out List<NcMagazineConfigModel> config)
		{
			config = new List<NcMagazineConfigModel>();
			return numericalControl.TOOLS_RMagazineConfig(ref config);
		}
		/// <summary>
		/// Starts the Edit data state
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError StartEditData()
		{
			return numericalControl.TOOLS_WStartEditData();
		}
		/// <summary>
		/// Terminates the Edit data state
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError StopEditData()
		{
			return numericalControl.TOOLS_WStopEditData();
		}
		/// <summary>
		/// Starts the Edit tooling state
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError StartEditTooling(int magazineId)
		{
			return numericalControl.TOOLS_WStartEditTooling(magazineId);
		}
		/// <summary>
		/// Terminates the Edit tooling state
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError StopEditTooling(int magazineId)
		{
			// 1. Update the tools tools with Nc
			CmsError err = UpdateNcToolTable();
			if (err.IsError())
				return err;

			// 2. Stop tools data edit
			return numericalControl.TOOLS_WStopEditTooling(magazineId);
		}
		/// <summary>
		/// Tells Nc that the assisted procedure has ended with some specific error
		/// </summary>
		/// <param name="error">The error to be written on Nc</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError TerminateMovementProcedure(DataStructures.MOVEMENT_RESPONSE error)
		{
			return numericalControl.PLC_WTerminateMovementProcedure(error);
		}

		/// <summary>
		/// Sends the shanks, magazine positions, tools and families stored in the database to Nc
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError UpdateNcToolTable()
		{
			// The sending order is shanks, positions, tools, then families. Tools are filtered by
			// the shanks sent, and families by the tools sent.
			CmsError err;

			using (var toolsManager = new NcToolManagerController())
			{
				var shanks = toolsManager.FindShanks().Where(x => x.MagazineId != null).Select(x => (NcShankModel)x).ToList();
				err = numericalControl.TOOLS_WUpdateShanks(shanks);
				if (err.IsError())
					return err;

				List<NcMagazinePositionModel> magPos= toolsManager.FindMagazinesPositions().Select(x => (NcMagazinePositionModel)x).ToList();
				err = numericalControl.TOOLS_WUpdateMagazinePositions(magPos);
				if (err.IsError())
					return err;

				List<NcToolModel> tools = toolsManager.FindTools().Select(x => (NcToolModel)x).Where(x => shanks.Any(y => y.ShankId == x.ShankId)).ToList();
				err = numericalControl.TOOLS_WUpdateTools(tools);
				if (err.IsError())
					return err;

				List<NcFamilyModel> families = toolsManager.FindFamilies().Select(x => (NcFamilyModel)x).Where(x => tools.Any(y => y.FamilyId == x.FamilyId)).ToList();
				err = numericalControl.TOOLS_WUpdateFamilies(families);
			}

			return err;
		}
		/// <summary>
		/// Reads the tool data and verifies if there is any tool that is not reflected correctly in the database
		/// </summary>
		/// <param name="updatedStatus">Dictionary containing the pair toolId status</param>
		/// <param name="updatedLives">Dictionary containing the pair toolId life</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError GetUpdatedToolsData(out Dictionary<int, byte> updatedStatus, out Dictionary<int, uint> updatedLives)
		{
			updatedStatus = new Dictionary<int, byte>();
			updatedLives = new Dictionary<int, uint>();
			return numericalControl.TOOLS_RUpdatedToolsData(ref updatedStatus, ref updatedLives);
		}
		/// <summary>
		/// Check if the provided shank can be placed it the provided magazine position
		/// It is taken in account the size of the shank and if it is or not a tool
		/// </summary>
		/// <param name="magazineId">The ID of the magazine to which the shank is to be inserted</param>
		/// <param name="positionId">The positionId that it will occupy</param>
		/// <param name="shankToBeLoaded">The shank to be inserted</param>
		/// <returns>CmsError - return an CmsError signalizing if something is wrong</returns>
		public CmsError CheckIfShankCanFit(int magazineId, int positionId, DbNcShankModel shankToBeLoaded)
		{
			CmsError err = GetMagazineConfiguration(out List<NcMagazineConfigModel> config);
			if (err.IsError())
				return err;

			// An unknown magazine id is a parameter error, because its type and MaxPositions are
			// needed for the size checks.
			var mag = config.FirstOrDefault(x => x.Id == magazineId);
			if (mag == null)
				return DataStructures.INCORRECT_PARAMETERS_ERROR;

			using (NcToolManagerController toolsManager = new NcToolManagerController())
			{
				List<DbNcToolModel> tools = toolsManager.GetMountedTools();

				// A mounted tool already at the exact target position blocks the load before any
				// size check is done.
				DbNcToolModel toolOnPlace = tools.FirstOrDefault(x => x.Shank.MagazineId == magazineId && x.Shank.PositionId == positionId);
				if (toolOnPlace != null)
					return DataStructures.MAGAZINE_POSITION_OCCUPIED_ERROR;

				//Compute size to rotate on a carrousel
				toolsManager.GetShankMaxSpaceOccupied(shankToBeLoaded.ShankId, out int leftSize, out int rightSize);

				foreach (DbNcToolModel tool in tools)
				{
					// Only other positions in the same magazine can collide; the target position
					// itself was rejected above.
					if (tool.Shank.PositionId != positionId && tool.Shank.MagazineId == magazineId)
					{
						int toolPos = tool.Shank.PositionId.Value;
						// Positions are compared on a linear scale; on a circular magazine the
						// neighbour is shifted by MaxPositions so the nearer side wins. Example
						// with MaxPositions 24 and the new shank at 2: a neighbour at 23 gives max
						// 23 - 24 = -1, so it is treated as the tool just before position 2.
						int min = toolPos, max = toolPos;

						// On a straight magazine no wrap is applied, so min and max stay equal to
						// the neighbour's own position.
						if (mag.Type != DataStructures.NC_MAGAZINE_TYPE.STRAIGHT)
						{
							min = min < positionId ? min + mag.MaxPositions : min;
							max = max > positionId ? max - mag.MaxPositions : max;
						}

						// The neighbour sits after the new position: its left half-width must not
						// reach the right half-width of the shank being loaded.
						if (positionId < min) // Check if new tool fits before toolPos
						{
							// On a straight magazine a neighbour at position 1 is skipped by this
							// check.
							if (!(mag.Type == DataStructures.NC_MAGAZINE_TYPE.STRAIGHT && tool.Shank.PositionId == 1))
							{
								// Example: neighbour at 5 with LeftSize 2 reaches down to 4.0; a
								// new shank at 3 with rightSize 3 reaches up to 4.5, so 4.0 < 4.5 and the
								// position is refused.
								double check = min - (tool.Family?.LeftSize ?? 0) / 2.0;  //Far extreme
								double place = positionId + rightSize / 2.0; // My near extreme
								if (check < place)
								{
									return DataStructures.MAGAZINE_POSITION_OCCUPIED_ERROR;
								}
							}
						}

						// The neighbour sits before the new position: its right half-width is
						// checked against the left reach of the new shank.
						if (positionId > max) // Check if new tool fits after toolPos
						{
							// On a straight magazine a neighbour at the last position
							// (MaxPositions) is skipped by this check.
							if (!(mag.Type == DataStructures.NC_MAGAZINE_TYPE.STRAIGHT && tool.Shank.PositionId == mag.MaxPositions))
							{
								// Example: neighbour at 3 with RightSize 2 reaches up to 4.0; a
								// new shank at 5 with leftSize 1 reaches down to 4.5, so 4.0 < 4.5 and it
								// fits.
								double check = max + (tool.Family?.RightSize ?? 0) / 2.0;  //Far extreme
								double place = positionId - leftSize / 2.0; // My near extreme
								if (check > place)
								{
									return DataStructures.MAGAZINE_POSITION_OCCUPIED_ERROR;
								}
							}
						}
					}
				}
			}

			return DataStructures.NO_ERROR;
		}
		#endregion

		#region  ####### Magazine Preparation ########
		/// <summary>
		/// Reads the magazine status from nc, a magazine with an associated position on the value true 
		/// means that it is positioned and can be afforded
		/// </summary>
		/// <param name="status">Dictionary mapping information pair MagazineID:isPositioned</param>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError GetNcMagazineStatus(out Dictionary<int, bool> status)
		{
			status = new Dictionary<int, bool>();
			return numericalControl.TOOLS_RMagazineStatus(ref status);
		}

		public CmsError StartAssistedToolingProcedure(ushort toolId, ushort familyId, ushort shankId, ushort magazineId, ushort positionId, DataStructures.ASSISTED_TOOLING_ACTION action)
		{
			return numericalControl.PLC_WAssistedToolingCmd(toolId, familyId, shankId, magazineId, positionId, action);
		}

		public CmsError ReadAssistedToolingProcedure(out DTOAssistedToolingEndValueModel data)
		{
			data = new DTOAssistedToolingEndValueModel();
			var nData = new DataStructures.AssistedToolingModel();
			CmsError err = numericalControl.PLC_RAssistedToolingData(ref nData);
			if (err.IsError())
				return err;

			data = new DTOAssistedToolingEndValueModel(nData);

			return err;
		}

		public CmsError ReadMovementBetweenMagazines(out DTOMovementBetweenMagazinesModel data)
		{
			data = new DTOMovementBetweenMagazinesModel();
			var nData = new DataStructures.MovementBetweenMagazinesModel();
			CmsError err = numericalControl.PLC_RToolMovement(ref nData);
			if (err.IsError())
				return err;

			data = new DTOMovementBetweenMagazinesModel(nData);

			return err;
		}

		public CmsError TerminateAssistedProcedure(int magazineId, bool writeData)
		{
			if (writeData)
			{ // This must be done so the plc has the correct information, also the tables need to be update so the newly inserted tool is accounted for other magazines
				// start edit pm
				CmsError error = StartEditTooling(magazineId);
				if (!error.IsError())
				{
					//stop edit pm
					error = StopEditTooling(magazineId);
					if (!error.IsError())
					{
						// clear assisted procedure
						return numericalControl.PLC_WTerminateAssistedToolingProcedure();
					}
				}
				return error;
			}
			else
			{ // Clear without sending the data
				return numericalControl.PLC_WTerminateAssistedToolingProcedure();
			}
		}

		public CmsError GetSelfAdaptiveStep(out DTOSelfAdaptiveModel step)
		{
			step = new DTOSelfAdaptiveModel();

			byte ncStep = 0;
			CmsError err = numericalControl.TOOLS_RAdatpivePathStep(ref ncStep);
			step.Step = ncStep;

			return err;
		}

		public CmsError SetSelfAdaptiveStep(DTOSelfAdaptiveModel step)
		{
			// The step is clamped to the range 0 to 100 before it is written.
			if (step.Step > 100)
				step.Step = 100;
			if (step.Step < 0)
				step.Step = 0;

			return numericalControl.TOOLS_WAdatpivePathStep(step.Step);
		}
		#endregion

		#region ##### Block table operations #####
		/// <summary>
		/// Unlocks all the magazines and puts on false the tool table lock 
		/// this can be used if NC does not have the wish be backup data
		/// </summary>
		/// <returns>CMS_CORE_Library.Models.CmsError - CMS Error list</returns>
		public CmsError RestoreTableLock()
		{
			List<int> ids = new List<int>();
			CmsError err = numericalControl.TOOLS_RMagazineBlock(ref ids);

			if (err.IsError())
				return err;
			else if (ids.Count() > 0)
			{
				// stop edittooling +
				err = StopEditTooling(ids.FirstOrDefault());
				if (err.IsError())
					return err;

				// Free all magazines
				return numericalControl.TOOLS_WFreeMagazines();
			}

			return DataStructures.NO_ERROR;
		}
		#endregion

	}
}
