using CMS_CORE_Library.Models;
using Step.Database.Controllers;
using Step.Model.ConfigModels;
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
    /// Class needed to manage the Numerical Control tool table for New STEP-NC machine.
    /// It provides functions for reading and setting the tooltable.
    /// </summary>
    public class NcToolTableHandler : NcHandler
    {
        /// <summary>
        /// Method to get all tools data
        /// </summary>
        /// <param name="dtoTools">List of Tools with their informations</param>
        /// <returns>Cms Error</returns>
        public CmsError GetToolsData(out List<DTONcToolModel> dtoTools)
        {
            // The error of a failed tool read is kept, so the returned value holds the last
            // error. A tool whose offsets failed to read is still added to the list.
            dtoTools = new List<DTONcToolModel>();
            CmsError err = DataStructures.NO_ERROR;
            using (NcToolManagerController dbController = new NcToolManagerController())
            {
                List<DbNcToolModel> tools = dbController.FindToolsWithDependencies();
                foreach (DbNcToolModel tool in tools)
                {
                    DTONcToolModel dtoTool = (DTONcToolModel)tool;
                    CmsError toolErr = GetToolData(tool, ref dtoTool);
                    if (toolErr.IsError())
                    {
                        err = toolErr;
                    }
                    dtoTools.Add(dtoTool);
                };
                return err;
            }
        }
        /// <summary>
        /// Method to get the data for the input tool
        /// </summary>
        /// <param name="tool">Tool to get</param>
        /// <param name="dtoTool">Tool returned</param>
        /// <returns>CmsError</returns>
        public CmsError GetToolData(DbNcToolModel tool, ref DTONcToolModel dtoTool)
        {
            dtoTool = (DTONcToolModel)tool;
            OffsetModel offset = new OffsetModel();
            CmsError err = DataStructures.NO_ERROR;
            // An offset id of null or 0 means no offset in that slot; that slot's offset is left
            // as it is and the NC is not read.
            if (tool.OffsetId1 != null)
            {
                if (((tool.OffsetId1 == null) ? new int?() : new int?((int)tool.OffsetId1.GetValueOrDefault())) != 0)
                {
                    // On a read failure the method returns at once, so later offset slots stay
                    // unread.
                    err = numericalControl.TOOLS_ROffset((short)tool.OffsetId1, ref offset);
                    if (err.IsError())
                    {
                        return err;
                    }
                    dtoTool.Offset1 = offset;
                }
            }
            if (tool.OffsetId2 != null)
            {
                if (((tool.OffsetId2 == null) ? new int?() : new int?((int)tool.OffsetId2.GetValueOrDefault())) != 0)
                {
                    err = numericalControl.TOOLS_ROffset((short)tool.OffsetId2, ref offset);
                    if (err.IsError())
                    {
                        return err;
                    }
                    dtoTool.Offset2 = offset;
                }
            }
            if (tool.OffsetId3 != null)
            {
                if (((tool.OffsetId3 == null) ? new int?() : new int?((int)tool.OffsetId3.GetValueOrDefault())) != 0)
                {
                    err = numericalControl.TOOLS_ROffset((short)tool.OffsetId3, ref offset);
                    if (err.IsError())
                    {
                        return err;
                    }
                    dtoTool.Offset3 = offset;
                }
            }
            return err;
        }
        /// <summary>
        /// Method to add a tool in the db
        /// </summary>
        /// <param name="tool">Tool without the position id</param>
        /// <param name="dtoTool">Added tool with offsets</param>
        /// <param name="toolId">Tool id</param>
        /// <returns>CmsError</returns>
        public CmsError AddTool(DTONewNcToolModel tool, out DTONcToolModel dtoTool, short toolId)
        {
            dtoTool = new DTONcToolModel();
            using (NcToolManagerController dbController = new NcToolManagerController())
            {
                DbNcToolModel dbTool = dbController.AddTool(tool, toolId);
                //if offset mngt not active, offset are equal to the tool id
                if (!Config.ServerConfig.ToolManagerConfig.OffsetOpt)
                {
                    // This opens its own context and transaction, so the tool added above already
                    // exists when its offset id is written.
                    CmsError err = UpdateToolOffsetId(dbTool.ToolId, 1, dbTool.ToolId, out DTONcToolModel dt);
                    if (err.IsError())
                    {
                        return err;
                    }
                    dbTool.OffsetId1 = dbTool.ToolId;
                }
                return GetToolData(dbTool, ref dtoTool);
            }
        }
        /// <summary>
        /// Method to update the data of a tool
        /// </summary>
        /// <param name="toolId">Tool id</param>
        /// <param name="newTool">Tool new data</param>
        /// <param name="toolWithOffsets">Updated tool with offsets</param>
        /// <param name="dtoToolWithFamily">Tool new data with family data</param>
        /// <returns>CmsError</returns>
        public CmsError UpdateTool(int toolId, DTONewNcToolModel newTool, out DTONcToolModel toolWithOffsets,
                                    DTONewNcToolWithFamilyModel dtoToolWithFamily)
        {
            toolWithOffsets = new DTONcToolModel();
            CmsError err = DataStructures.NO_ERROR;
            // Database changes and NC writes are paired. ManageErrorAndTransaction commits and
            // stops editing on success, or rolls back and restores the NC backup on failure.
            using (NcToolManagerController dbController = new NcToolManagerController())
            using (DbContextTransaction transaction = dbController.dbCtx.Database.BeginTransaction())
            {
                //if family opt disabled, update family
                if (!Config.ServerConfig.ToolManagerConfig.FamilyOpt)
                {

                    var fam = new DTONewNcFamilyModel();
                    SupportFunctions.CopyProperties<DTONewNcToolWithFamilyModel, DTONewNcFamilyModel>(dtoToolWithFamily, fam);
                    fam = (DTONcFamilyModel)dbController.UpdateFamily((int)dtoToolWithFamily.FamilyId, fam);
                }

                //update tool info
                var dbTool = dbController.UpdateTool(toolId, newTool);
                err = GetToolData(dbTool, ref toolWithOffsets);
                if (err.IsError())
                {
                    transaction.Rollback();
                    return err;
                }
                bool ncStartIsActive = false;
                // The NC only holds tools whose shank sits in a magazine. A tool with no shank, or
                // an unloaded shank, changes only the database.
                if (dbTool.ShankId != null)
                {
                    //if tool is loaded in the magazine
                    if (dbController.FindShankWithTools((int)dbTool.ShankId).MagazineId != null)
                    {
                        ncStartIsActive = true;
                        //start editing nc tool table
                        err = numericalControl.TOOLS_WStartEditData();
                        if (err.IsError())
                        {
                            ManageErrorAndTransaction(err, transaction, ncStartIsActive);
                            return err;
                        }
                        // Families are written before tools, because the family list sent to the
                        // NC is built from the tools that are loaded.
                        err = UpdateNcFamily(dbController);
                        if (err.IsError())
                        {
                            ManageErrorAndTransaction(err, transaction, true);
                            return err;
                        }
                        //update ncStart tools list
                        err = UpdateNcTools(dbController);
                    }
                }
                ManageErrorAndTransaction(err, transaction, ncStartIsActive);
                return err;
            }
        }
        /// <summary>
        /// Method to update the list of tools in the NcStart
        /// </summary>
        /// <returns>CmsError</returns>
        public CmsError UpdateNcTools(NcToolManagerController toolsManager = null)
        {
            // When no controller is passed, a new one is created here and is disposed once the
            // tools are sent.
            if (toolsManager == null)
            {
                using (toolsManager = new NcToolManagerController())
                {
                    return UpdateNcTools(toolsManager);
                }
            }
            List<NcShankModel> shanks = toolsManager.FindShanks().Where(x => x.MagazineId != null)
                                                  .Select(x => (NcShankModel)x).ToList();
            List<NcToolModel> tools = toolsManager.FindTools().Select(x => (NcToolModel)x)
                                                  .Where(x => shanks.Any(y => y.ShankId == x.ShankId)).ToList();
            return numericalControl.TOOLS_WUpdateTools(tools);
        }
        /// <summary>
        /// Method to update the offset for a given tool
        /// </summary>
        /// <param name="offsetId">Offset id to update</param>
        /// <param name="offsetData">Offset new values</param>
        /// <returns>CmsError</returns>
        public CmsError UpdateOffset(short offsetId, OffsetModel offsetData)
        {
            return numericalControl.TOOLS_WOffset(offsetId, ref offsetData);
        }
        /// <summary>
        /// Method to update the offset id for a tool
        /// </summary>
        /// <param name="toolId">Tool id</param>
        /// <param name="positionId">Offset position</param>
        /// <param name="offsetId">Offset id</param>
        /// <returns>CmsError</returns>
        public CmsError UpdateToolOffsetId(int toolId, int positionId, short offsetId, out DTONcToolModel toolWithOffsets)
        {
            toolWithOffsets = new DTONcToolModel();
            using (NcToolManagerController dbController = new NcToolManagerController())
            using (DbContextTransaction transaction = dbController.dbCtx.Database.BeginTransaction())
            {
                var dbTool = dbController.UpdateToolOffset(toolId, positionId, offsetId);
                CmsError err = GetToolData(dbTool, ref toolWithOffsets);
                if (err.IsError())
                {
                    transaction.Rollback();
                    return err;
                }
                // The NC edit session is opened only when the tool is mounted. The flag tells
                // ManageErrorAndTransaction whether to stop or restore it.
                bool ncEditIsActive = false;
                if (dbTool.ShankId != null)
                {
                    if (dbController.FindShankWithTools((int)dbTool.ShankId).MagazineId != null)
                    {
                        ncEditIsActive = true;
                        err = numericalControl.TOOLS_WStartEditData();
                        if (err.IsError())
                        {
                            ManageErrorAndTransaction(err, transaction, ncEditIsActive);
                            return err;
                        }
                        err = UpdateNcTools(dbController);
                    }
                }
                ManageErrorAndTransaction(err, transaction, ncEditIsActive);
                return err;
            }
        }
        /// <summary>
        /// Method to delete a tool from db
        /// </summary>
        /// <param name="tool">Tool to be deleted</param>
        /// <returns>CmsError</returns>
        public CmsError DeleteNcTool(DbNcToolModel tool)
        {
            using (NcToolManagerController dbController = new NcToolManagerController())
            using (DbContextTransaction transaction = dbController.dbCtx.Database.BeginTransaction())
            {

                // With family management off each family belongs to one tool, so the family goes
                // when its last tool is deleted.
                if (!Config.ServerConfig.ToolManagerConfig.FamilyOpt)
                {
                    var fam = dbController.FindFamily((int)tool.FamilyId);
                    if (fam != null && fam.Tools.Count() == 1)
                    {
                        dbController.DeleteFamily((int)fam.FamilyId);
                    }
                }


                DbNcShankModel shank = null;

                // With shank management off the shank belongs to the tool and is deleted with it.
                if (!Config.ServerConfig.ToolManagerConfig.ShankOpt)
                {
                    if (tool.ShankId != null)
                    {
                        shank = dbController.FindShankWithTools((int)tool.ShankId);
                        dbController.DeleteNcShank((int)shank.ShankId);
                    }
                }

                dbController.DeleteTool((int)tool.ToolId);
                bool ncEditIsActive = false;
                CmsError err = DataStructures.NO_ERROR;
                // The NC is updated only when the shank was fetched above, which happens only with
                // shank management off. Otherwise only the database changes.
                if (tool.ShankId != null && shank != null)
                {
                    if (shank.MagazineId != null)
                    {
                        ncEditIsActive = true;
                        err = numericalControl.TOOLS_WStartEditData();
                        if (err.IsError())
                        {
                            ManageErrorAndTransaction(err, transaction, ncEditIsActive);
                            return err;
                        }
                        err = UpdateNcTools(dbController);
                        if (!err.IsError())
                        {
                            err = UpdateNcShanks(dbController);
                        }
                        if (!err.IsError())
                        {
                            err = UpdateNcFamily(dbController);
                        }
                    }
                }
                ManageErrorAndTransaction(err, transaction, ncEditIsActive);
                return err;
            }
        }
        /// <summary>
        /// Method to update a shank
        /// </summary>
        /// <param name="shankId">Shank id to be updated</param>
        /// <param name="dtoShank">Shank new data</param>
        /// <param name="shank">Updated shank</param>
        /// <returns>CmsError</returns>
        public CmsError UpdateShank(int shankId, DTONewNcShankModel dtoShank, out DTONcShankModel shank)
        {
            shank = new DTONcShankModel();
            using (NcToolManagerController dbController = new NcToolManagerController())
            using (DbContextTransaction transaction = dbController.dbCtx.Database.BeginTransaction())
            {
                var ncEditIsActive = false;
                CmsError err = DataStructures.NO_ERROR;
                //update shank info
                bool wasInMagazine = dbController.FindShankWithTools(shankId)?.MagazineId != null;
                shank = (DTONcShankModel)dbController.UpdateShank(shankId, dtoShank);
                //if shank is or was loaded in a magazine
                if (shank.MagazineId != null || wasInMagazine)
                {
                    ncEditIsActive = true;
                    //start editing nc shanks table
                    err = numericalControl.TOOLS_WStartEditData();
                    if (err.IsError())
                    {
                        ManageErrorAndTransaction(err, transaction, ncEditIsActive);
                        return err;
                    }
                    //update ncStart shank list
                    err = UpdateNcShanks(dbController);
                }
                ManageErrorAndTransaction(err, transaction, ncEditIsActive);
                return err;
            }
        }
        /// <summary>
        /// Method to delete a shank from db
        /// </summary>
        /// <param name="shankId">Shank to be deleted</param>
        /// <returns>CmsError</returns>
        public CmsError DeleteNcShank(int shankId)
        {
            using (NcToolManagerController dbController = new NcToolManagerController())
            {
                CmsError err = DataStructures.NO_ERROR;
                using (DbContextTransaction transaction = dbController.dbCtx.Database.BeginTransaction())
                {
                    //delete shank from db
                    DbNcShankModel dbShank = dbController.DeleteNcShank(shankId);
                    var ncEditIsActive = false;
                    //if shank is loaded in a magazine
                    if (dbShank.MagazineId != null)
                    {
                        ncEditIsActive = true;
                        //start editing nc shanks table
                        err = numericalControl.TOOLS_WStartEditData();
                        if (err.IsError())
                        {
                            ManageErrorAndTransaction(err, transaction, ncEditIsActive);
                            return err;
                        }
                        //update ncStart shank list
                        err = UpdateNcShanks(dbController);

                    }
                    ManageErrorAndTransaction(err, transaction, ncEditIsActive);
                    return err;
                }
            }
        }

        /// <summary>
        /// Sends every shank that has a magazine. Shanks not loaded never reach the NC.
        /// </summary>
        CmsError UpdateNcShanks(NcToolManagerController toolsManager)
        {
            List<NcShankModel> shanks = toolsManager.FindShanks().Where(x => x.MagazineId != null).Select(x => (NcShankModel)x).ToList();
            return numericalControl.TOOLS_WUpdateShanks(shanks);
        }

        /// <summary>
        /// Method to add a family in the db
        /// </summary>
        /// <param name="family">Family to be added</param>
        /// <returns>Added family</returns>
        public DTONcFamilyModel AddFamily(DTONcFamilyModel family)
        {
            using (NcToolManagerController dbController = new NcToolManagerController())
            {
                return (DTONcFamilyModel)dbController.AddFamily(family);
            }
        }
        /// <summary>
        /// Method to update a family
        /// </summary>
        /// <param name="familyId">Family id to be updated</param>
        /// <param name="family">Family new data</param>
        /// <param name="newFamily">Updated family</param>
        /// <returns>CmsError</returns>
        public CmsError UpdateFamily(int familyId, DTONewNcFamilyModel family, out DTONcFamilyModel newFamily)
        {
            newFamily = new DTONcFamilyModel();
            using (NcToolManagerController dbController = new NcToolManagerController())
            using (DbContextTransaction transaction = dbController.dbCtx.Database.BeginTransaction())
            {
                newFamily = (DTONcFamilyModel)dbController.UpdateFamily(familyId, family);
                //start editing nc family table
                CmsError err = numericalControl.TOOLS_WStartEditData();
                if (err.IsError())
                {
                    ManageErrorAndTransaction(err, transaction, true);
                    return err;
                }

                err = UpdateNcFamily(dbController);
                ManageErrorAndTransaction(err, transaction, true);
                return err;
            }
        }
        /// <summary>
        /// Method to delete a family from db
        /// </summary>
        /// <param name="famId">Family to be deleted</param>
        /// <returns>CmsError</returns>
        public CmsError DeleteNcFamily(int famId)
        {
            using (NcToolManagerController dbController = new NcToolManagerController())
            using (DbContextTransaction transaction = dbController.dbCtx.Database.BeginTransaction())
            {
                // The edit session opens before any database change. When it fails the method
                // returns before anything is deleted.
                CmsError err = numericalControl.TOOLS_WStartEditData();
                if (err.IsError())
                {
                    return err;
                }
                //delete shanks if option is active
                if (!Config.ServerConfig.ToolManagerConfig.ShankOpt)
                {
                    List<DbNcShankModel> shanks = dbController.FindShanksByFamilyId(famId);
                    foreach (var shank in shanks)
                    {
                        if (shank != null)
                        {
                            dbController.DeleteNcShank((int)shank.ShankId);
                        }
                    }
                }
                //delete family from db
                dbController.DeleteFamily(famId);
                //update ncStart family list
                err = UpdateNcFamily(dbController);
                ManageErrorAndTransaction(err, transaction, true);
                return err;
            }
        }

        /// <summary>
        /// The family list is derived in two steps: mounted shanks, then tools on those shanks,
        /// then only the families used by those tools. An unused family is dropped from the NC
        /// list.
        /// </summary>
        CmsError UpdateNcFamily(NcToolManagerController toolsManager)
        {
            List<NcShankModel> shanks = toolsManager.FindShanks().Where(x => x.MagazineId != null).Select(x => (NcShankModel)x).ToList();
            List<NcToolModel> tools = toolsManager.FindTools().Select(x => (NcToolModel)x).Where(x => shanks.Any(y => y.ShankId == x.ShankId)).ToList();
            List<NcFamilyModel> families = toolsManager.FindFamilies().Select(x => (NcFamilyModel)x).Where(x => tools.Any(y => y.FamilyId == x.FamilyId)).ToList();
            return numericalControl.TOOLS_WUpdateFamilies(families);
        }

        /// <summary>
        /// Method to update a magazine position
        /// </summary>
        /// <param name="dbPos">Magazine pos in db</param>
        /// <param name="dtoPos">Magazine pos</param>
        /// <param name="magPos">Updated magazine pos</param>
        /// <returns>CmsError</returns>
        public CmsError UpdateMagazinePosition(DbNcMagazinePositionModel dbPos, DTONcMagazinePositionModel dtoPos, out DTONcMagazinePositionModel magPos)
        {
            magPos = new DTONcMagazinePositionModel();
            using (NcToolManagerController dbController = new NcToolManagerController())
            using (DbContextTransaction transaction = dbController.dbCtx.Database.BeginTransaction())
            {

                // Here the edit session opens before the database write, so an NC failure leaves
                // the position unchanged.
                CmsError err = StartEditData();
                if (err.IsError())
                {
                    ManageErrorAndTransaction(err, transaction, true);
                    return err;
                }
                magPos = (DTONcMagazinePositionModel)dbController.UpdatePosition(dbPos, dtoPos);
                // Every magazine position is sent, not only the edited one.
                List<NcMagazinePositionModel> magazinesPositions = dbController.FindMagazinesPositions()
                                                                               .Select(x => (NcMagazinePositionModel)x).ToList();
                err = numericalControl.TOOLS_WUpdateMagazinePositions(magazinesPositions);
                ManageErrorAndTransaction(err, transaction, true);
                return err;
            }
        }

        /// <summary>
        /// This is the one place that ends a paired edit. On error the transaction rolls back and,
        /// if an NC edit was opened, the NC backup is restored. On success it commits, then stops
        /// the NC edit.
        /// </summary>
        private void ManageErrorAndTransaction(CmsError cmsError, DbContextTransaction dbContextTransaction, bool ncStartIsActive)
        {
            //if error
            if (cmsError.IsError())
            {
                //rollback transaction
                dbContextTransaction.Rollback();
                if (ncStartIsActive)
                {
                    //restore Nc Start backup
                    numericalControl.TOOLS_WRestoreBackup();
                }
            }
            else
            {
                //commit transaction
                dbContextTransaction.Commit();
                if (ncStartIsActive)
                {
                    //stop editing tool table
                    numericalControl.TOOLS_WStopEditData();
                }
            }
        }
        /// <summary>
        /// Method to load a tool into a shank
        /// </summary>
        /// <param name="tool">Tool to be loaded</param>
        /// <param name="shankId">Shank id</param>
        /// <returns>Updated shank</returns>
        public DTONcShankModel LoadIntoShank(DbNcToolModel tool, short shankId)
        {
            using (NcToolManagerController dbController = new NcToolManagerController())
            {
                return dbController.LoadToolIntoShank(tool, shankId);
            }
        }
        /// <summary>
        /// Method to unload a tool from its shank
        /// </summary>
        /// <param name="tool">Tool to be unloaded</param>
        /// <returns>Updated shank</returns>
        public DTONcShankModel UnloadFromShank(DbNcToolModel tool)
        {
            using (NcToolManagerController dbController = new NcToolManagerController())
            {
                return dbController.UnloadToolFromShank(tool);
            }
        }
        /// <summary>
        /// Method to setup the nc tool manager
        /// </summary>
        /// <returns>CmsError</returns>
        public CmsError SetupNcToolManager()
        {
            // Must run first. An empty magazine position table is the only sign of a new database,
            // and that decides below whether NC data is imported.
            CmsError err = UpdateMagazinePositionConf(out bool databaseIsNew);
            if (err.IsError())
            {
                return err;
            }
            // Options are written to the NC before data is read from it or checked against it.
            err = WriteOption();
            if (err.IsError())
            {
                return err;
            }
            using (NcToolManagerController dbController = new NcToolManagerController())
            {
                if (databaseIsNew)
                {
                    List<NcToolModel> tlTable = new List<NcToolModel>();
                    List<NcFamilyModel> famTable = new List<NcFamilyModel>();
                    List<NcShankModel> shankTable = new List<NcShankModel>();
                    err = numericalControl.TOOLS_RStoredData(ref tlTable, ref famTable, ref shankTable);
                    if (err.IsError())
                    {
                        return err;
                    }
                    // Import only when the NC holds something. An empty NC leaves the new database
                    // empty.
                    if (tlTable.Count() > 0 || famTable.Count() > 0 || shankTable.Count() > 0)
                    {
                        DTOExportToolTableModel toolTable = new DTOExportToolTableModel()
                        {
                            Tools = tlTable.Select(x => (DbNcToolModel)x).ToList(),
                            Families = famTable.Select(x => {
                                var fam = (DbNcFamilyModel)x;
                                // Families read from the NC get a generated name, e.g. family 7
                                // becomes "Fam7".
                                fam.Name = "Fam" + fam.FamilyId;
                                return fam;
                            }).ToList(),
                            Shanks = shankTable.Select(x => (DbNcShankModel)x).ToList()
                        };
                        dbController.ImportData(toolTable);
                    }
                }


                //Check if option are respected
                List<DTONcToolModel> tools = dbController.GetTools();
                bool optAreNotConsistent = false;
                if (tools != null && tools.Count() > 0)
                {
                    // A tool breaks the options when family management is off and its family id
                    // differs from its id, or when shank management is off and its shank id
                    // differs from its id. It also breaks them when offset management is off and its
                    // first offset id differs from its id, or both other offset ids are set.
                    optAreNotConsistent = tools.Exists(x =>
                                                       !(Config.ServerConfig.ToolManagerConfig.FamilyOpt
                                                        || x.FamilyId == x.Id) ||
                                                       (!Config.ServerConfig.ToolManagerConfig.ShankOpt &&
                                                        x.ShankId != x.Id) ||
                                                       (!Config.ServerConfig.ToolManagerConfig.OffsetOpt &&
                                                        (x.OffsetId1 != x.Id ||
                                                        x.OffsetId2 != null &&
                                                        x.OffsetId3 != null)));
                }

                if (optAreNotConsistent)
                {
                    return DataStructures.OPTION_NOT_CONSISTENT_ERROR;
                }

                // Clears any magazine lock left on the NC after the consistency check passed.
                err = RestoreTableLock();
                if (err.IsError())
                {
                    return err;
                }
            }
            return DataStructures.NO_ERROR;
        }
        /// <summary>
        /// Method to update the magazine position configuration of nc start
        /// </summary>
        public CmsError UpdateMagazinePositionConf(out bool newDb)
        {
            newDb = false;
            using (NcToolManagerController dbController = new NcToolManagerController())
            {
                //if database tooltable has not ever been initialized
                if (dbController.FindMagazinesPositions().Count <= 0)
                {
                    //update it with ncStart configuration
                    newDb = true;
                    CmsError err = GetMagazineConfiguration(out List<NcMagazineConfigModel> magConf);
                    if (err.IsError())
                    {
                        return err;
                    }
                    List<DbNcMagazinePositionModel> magazinePositions = new List<DbNcMagazinePositionModel>();
                    foreach (NcMagazineConfigModel magazine in magConf)
                    {
                        // Positions are numbered from 1 to MaxPositions. A magazine with 20
                        // positions gives ids 1 through 20, all enabled and of type POT.
                        for (byte i = 1; i <= magazine.MaxPositions; i++)
                        {
                            magazinePositions.Add(new DbNcMagazinePositionModel()
                            {
                                MagazineId = magazine.Id,
                                PositionId = i,
                                Disabled = false,
                                Type = (byte)DataStructures.NC_MAGAZINE_TYPE.POT
                            });
                        }
                    }
                    dbController.SetupMagazinePositions(magazinePositions);
                    return err;
                }
                return DataStructures.NO_ERROR;
            }
        }

        /// <summary>
        /// Method to setup the NcStart tool manager options
        /// </summary>
        /// <returns>CmsError</returns>
        public CmsError WriteOption()
        {
            ToolManagerOptionsModel toolOptions = new ToolManagerOptionsModel();
            SupportFunctions.CopyProperties<ToolManagerConfigModel, ToolManagerOptionsModel>
                (Config.ServerConfig.ToolManagerConfig, toolOptions);
            return numericalControl.TOOLS_WOptions(toolOptions);
        }

        /// <summary>
        /// Method to get Numerical Control Tool magazine configuration
        /// </summary>
        /// <param name="config">Magazines configuration</param>
        /// <returns>CmsError</returns>
        public CmsError GetMagazineConfiguration(out List<NcMagazineConfigModel> config)
        {
            config = new List<NcMagazineConfigModel>();
            return numericalControl.TOOLS_RMagazineConfig(ref config);
        }

        /// <summary>
        /// Method to start editing Nc Tool manager data
        /// </summary>
        /// <returns>CmsError</returns>
        public CmsError StartEditData()
        {
            return numericalControl.TOOLS_WStartEditData();
        }

        /// <summary>
        /// Method to stop Nc Tool manager data
        /// </summary>
        /// <returns>CmsError</returns>
        public CmsError StopEditData()
        {
            return numericalControl.TOOLS_WStopEditData();
        }

        /// <summary>
        /// Method to start editing Nc Tool manager data
        /// </summary>
        /// <returns>CmsError</returns>
        public CmsError StartEditTooling(int magazineId)
        {
            return numericalControl.TOOLS_WStartEditTooling(magazineId);
        }

        /// <summary>
        /// Method to stop Nc Tool manager data
        /// </summary>
        /// <returns>CmsError</returns>
        public CmsError StopEditTooling(int magazineId)
        {
            //Update shanks
            using (var toolsManager = new NcToolManagerController())
            {
                var shank = toolsManager.FindShanks().Where(x => x.MagazineId != null).Select(x => (NcShankModel)x).ToList();
                var err = numericalControl.TOOLS_WUpdateShanks(shank);
                if (err.IsError())
                {
                    return err;
                }
                //Update magazine positions
                var magPos = toolsManager.FindMagazinesPositions().Select(x => (NcMagazinePositionModel)x).ToList();
                err = numericalControl.TOOLS_WUpdateMagazinePositions(magPos);
                if (err.IsError())
                {
                    return err;
                }
                //Update tools
                var tools = toolsManager.FindTools().Select(x => (NcToolModel)x)
                                                      .Where(x => shank.Any(y => y.ShankId == x.ShankId)).ToList();
                err = numericalControl.TOOLS_WUpdateTools(tools);
                if (err.IsError())
                {
                    return err;
                }
                //Update families
                var fam = toolsManager.FindFamilies().Select(x => (NcFamilyModel)x)
                                                     .Where(x => tools.Any(y => y.FamilyId == x.FamilyId)).ToList();
                err = numericalControl.TOOLS_WUpdateFamilies(fam);
                if (err.IsError())
                {
                    return err;
                }
            }
            return numericalControl.TOOLS_WStopEditTooling(magazineId);
        }

        /// <summary>
        /// Method to get Numerical Control tools updated status and lives
        /// </summary>
        /// <param name="updatedStatus">Tools status</param>
        /// <param name="updatedLives">Tools residual lives</param>
        /// <returns>CmsError</returns>
        public CmsError GetUpdatedToolsData(out Dictionary<int, byte> updatedStatus, out Dictionary<int, uint> updatedLives)
        {
            updatedStatus = new Dictionary<int, byte>();
            updatedLives = new Dictionary<int, uint>();
            return numericalControl.TOOLS_RUpdatedToolsData(ref updatedStatus, ref updatedLives);
        }

        /// <summary>
        /// Method to check if the shank to be loaded will fit into the magazine
        /// </summary>
        /// <param name="magazineId">Magazine to load the shank on</param>
        /// <param name="positionId">Position where load the shank</param>
        /// <param name="shankToBeLoaded">Shank to be loaded</param>
        /// <returns>CmsError</returns>
        public CmsError CheckIfShankCanFit(int magazineId, int positionId, DbNcShankModel shankToBeLoaded)
        {
            CmsError err = GetMagazineConfiguration(out List<NcMagazineConfigModel> magConfs);
            if (err.IsError())
            {
                return err;
            }
            NcMagazineConfigModel magConf = magConfs.FirstOrDefault(x => x.Id == magazineId);
            if (magConf == null)
            {
                return DataStructures.INCORRECT_PARAMETERS_ERROR;
            }
            using (var dbCtrl = new NcToolManagerController())
            {
                List<DbNcToolModel> toolsOfMagazine = dbCtrl.GetMountedTools();
                //return occupied magazine position error if magazine position has been found
                if (toolsOfMagazine.FirstOrDefault(x => x.Shank.MagazineId == magazineId &&
                                                    x.Shank.PositionId == positionId) != null)
                {
                    return DataStructures.MAGAZINE_POSITION_OCCUPIED_ERROR;
                }
                //get shank occupied positions
                dbCtrl.GetShankMaxSpaceOccupied((int)shankToBeLoaded.ShankId, out int shankOccupiedLeft,
                                               out int shankOccupiedRight);
                //for all tools in magazine
                foreach (DbNcToolModel toolInMagazine in toolsOfMagazine)
                {
                    // Tools at the target position were already rejected above, so only other
                    // positions of the same magazine are compared.
                    if (toolInMagazine.Shank.PositionId != positionId &&
                        toolInMagazine.Shank.MagazineId == magazineId)
                    {
                        int toolPosId = (int)toolInMagazine.Shank.PositionId;
                        int leftPosition = toolPosId, rightPosition = toolPosId;
                        //if magazine is a chain shift circularly the tools on the left and on the chain 
                        //left and right positions compared to the position to load the tools
                        if (magConf.Type != DataStructures.NC_MAGAZINE_TYPE.POT)
                        {
                            leftPosition = (leftPosition < positionId) ? leftPosition + magConf.MaxPositions : leftPosition;
                            rightPosition = (rightPosition > positionId) ? rightPosition - magConf.MaxPositions : rightPosition;
                        }
                        //if the tool will be loaded on the left of the tool in analysis and is not the position 1
                        if (positionId < leftPosition)
                        {
                            // On a POT magazine, position 1 has nothing to its left, so that edge
                            // is not checked.
                            if (!(magConf.Type == DataStructures.NC_MAGAZINE_TYPE.POT &&
                               toolInMagazine.Shank.PositionId == 1))
                            {
                                //if the leftmost end of the tool in analysis is overlapped with the rightmost end
                                //of the shank to be loaded in the magazine
                                if ((leftPosition - (toolInMagazine.Family?.LeftSize ?? 0) / 2.0) <
                                    (positionId + shankOccupiedRight / 2.0))
                                {
                                    return DataStructures.MAGAZINE_POSITION_OCCUPIED_ERROR;
                                }
                            }
                        }
                        //if the tool will be loaded on the right of the tool in analysis and is not the position last
                        if (positionId > rightPosition)
                        {
                            // On a POT magazine, the last position has nothing to its right, so
                            // that edge is not checked.
                            if (!(magConf.Type == DataStructures.NC_MAGAZINE_TYPE.POT &&
                               toolInMagazine.Shank.PositionId == magConf.MaxPositions))
                            {
                                //if the rightmost end of the tool in analysis is overlapped with the leftmost end
                                //of the shank to be loaded in the magazine
                                if ((rightPosition + (toolInMagazine.Family?.RightSize ?? 0) / 2.0) >
                                     (positionId - shankOccupiedLeft / 2.0))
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

        public CmsError GetNcMagazineStatus(out Dictionary<int, bool> status)
        {
            status = new Dictionary<int, bool>();
            return numericalControl.TOOLS_RMagazineStatus(ref status);
        }

        public CmsError StartAssistedToolingProcedure(ushort toolId, ushort familyId, ushort shankId, ushort magazineId,
                                                      ushort positionId, DataStructures.ASSISTED_TOOLING_ACTION action)
        {
            return numericalControl.PLC_WAssistedToolingCmd(toolId, familyId, shankId, magazineId, positionId, action);
        }

        public CmsError ReadAssistedToolingProcedure(out DTOAssistedToolingEndValueModel data)
        {
            data = new DTOAssistedToolingEndValueModel();
            DataStructures.AssistedToolingModel assistedTooling = new DataStructures.AssistedToolingModel();
            var err = numericalControl.PLC_RAssistedToolingData(ref assistedTooling);
            if (err.IsError())
            {
                return err;
            }
            data = new DTOAssistedToolingEndValueModel(assistedTooling);
            return err;
        }

        public CmsError TerminateAssistedProcedure(int magazineId, bool writeData)
        {
            // With writeData set, the database is pushed to the NC by an edit tooling cycle before
            // the procedure ends. If that fails, the procedure is not terminated and the error is
            // returned.
            if (writeData)
            {
                CmsError err = StartEditTooling(magazineId);
                if (!err.IsError())
                {
                    err = StopEditTooling(magazineId);
                    if (!err.IsError())
                    {
                        return numericalControl.PLC_WTerminateAssistedToolingProcedure();
                    }
                }
                return err;
            }
            return numericalControl.PLC_WTerminateAssistedToolingProcedure();
        }

        public CmsError GetSelfAdaptiveStep(out DTOSelfAdaptiveModel step)
        {
            step = new DTOSelfAdaptiveModel();
            byte stepValue = 0;
            CmsError err = numericalControl.TOOLS_RAdatpivePathStep(ref stepValue);
            step.Step = stepValue;
            return err;
        }

        public CmsError SetSelfAdaptiveStep(DTOSelfAdaptiveModel step)
        {
            // The NC step is limited to 0 to 100; values outside are clamped before writing, e.g.
            // 150 becomes 100.
            if (step.Step > 100)
            {
                step.Step = 100;
            }
            if (step.Step < 0)
            {
                step.Step = 0;
            }
            return numericalControl.TOOLS_WAdatpivePathStep(step.Step);
        }

        public CmsError RestoreTableLock()
        {
            List<int> toolIdList = new List<int>();
            // A non-empty list means the NC was left with a magazine locked for tooling.
            CmsError err = numericalControl.TOOLS_RMagazineBlock(ref toolIdList);
            if (err.IsError())
            {
                return err;
            }
            if (toolIdList.Count() > 0)
            {
                // The first id read is used as the magazine id for stopping tooling. This pushes
                // the database data to the NC before the magazines are freed.
                err = StopEditTooling(toolIdList.FirstOrDefault());
                if(err.IsError())
                {
                    return err;
                }
                return numericalControl.TOOLS_WFreeMagazines();
            }
            return DataStructures.NO_ERROR;
        }
    }
}
