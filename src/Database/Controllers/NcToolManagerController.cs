using Step.Config;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.ToolModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Step.Database.Controllers
{
    // The tool table in the database. Every change is saved at once; the callers wrap calls in
    // dbCtx.Database.BeginTransaction() when they need them undone together.
    public class NcToolManagerController : IDisposable
    {
        public StepDbContext dbCtx = new StepDbContext();

        public List<DbNcToolModel> FindToolsWithDependencies()
        {
            return dbCtx.Tools.Include(x => x.Family).Include(x => x.Shank).ToList();
        }

        public List<DbNcToolModel> FindTools()
        {
            return dbCtx.Tools.ToList();
        }

        public List<DTONcToolModel> GetTools()
        {
            return dbCtx.Tools.ToList().Select(x => (DTONcToolModel)x).ToList();
        }

        // Tools whose shank sits in a magazine, with their shank and family.
        public List<DbNcToolModel> GetMountedTools()
        {
            return dbCtx.Tools.Include(x => x.Shank).Include(x => x.Family)
                .Where(x => x.Shank != null && x.Shank.MagazineId != null).ToList();
        }

        public DbNcToolModel AddTool(DTONewNcToolModel tool, short toolId)
        {
            DbNcToolModel dbTool = new DbNcToolModel { ToolId = toolId };
            SetToolData(dbTool, tool);
            dbCtx.Tools.Add(dbTool);
            dbCtx.SaveChanges();
            return dbTool;
        }

        public DbNcToolModel UpdateTool(int toolId, DTONewNcToolModel newTool)
        {
            DbNcToolModel dbTool = dbCtx.Tools.Find((short)toolId);
            if (dbTool == null)
                return null;
            SetToolData(dbTool, newTool);
            dbCtx.SaveChanges();
            return dbTool;
        }

        // positionId is the offset slot: 1, 2 or 3.
        public DbNcToolModel UpdateToolOffset(int toolId, int positionId, short offsetId)
        {
            DbNcToolModel dbTool = dbCtx.Tools.Find((short)toolId);
            if (dbTool == null)
                return null;
            switch (positionId)
            {
                case 1:
                    dbTool.OffsetId1 = offsetId;
                    break;
                case 2:
                    dbTool.OffsetId2 = offsetId;
                    break;
                case 3:
                    dbTool.OffsetId3 = offsetId;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(positionId));
            }
            dbCtx.SaveChanges();
            return dbTool;
        }

        public void DeleteTool(int toolId)
        {
            DbNcToolModel dbTool = dbCtx.Tools.Find((short)toolId);
            if (dbTool == null)
                return;
            dbCtx.Tools.Remove(dbTool);
            dbCtx.SaveChanges();
        }

        public List<DbNcShankModel> FindShanks()
        {
            return dbCtx.Shanks.ToList();
        }

        public DbNcShankModel FindShankWithTools(int shankId)
        {
            return dbCtx.Shanks.Include(x => x.Tools).FirstOrDefault(x => x.ShankId == shankId);
        }

        // The shanks of the family's tools, one element per tool (null for a tool with no shank).
        public List<DbNcShankModel> FindShanksByFamilyId(int familyId)
        {
            return dbCtx.Tools.Include(x => x.Shank).Where(x => x.FamilyId == familyId).ToList()
                .Select(x => x.Shank).ToList();
        }

        public DbNcShankModel UpdateShank(int shankId, DTONewNcShankModel dtoShank)
        {
            DbNcShankModel shank = dbCtx.Shanks.Find((short)shankId);
            if (shank == null)
                return null;
            shank.MagazineId = dtoShank.MagazineId;
            shank.PositionId = dtoShank.PositionId;
            dbCtx.SaveChanges();
            return shank;
        }

        // Takes the shank off its tools and deletes it; returns the deleted shank (null if unknown).
        public DbNcShankModel DeleteNcShank(int shankId)
        {
            DbNcShankModel shank = dbCtx.Shanks.Find((short)shankId);
            if (shank == null)
                return null;
            foreach (DbNcToolModel tool in dbCtx.Tools.Where(x => x.ShankId == shankId).ToList())
                tool.ShankId = null;
            dbCtx.Shanks.Remove(shank);
            dbCtx.SaveChanges();
            return shank;
        }

        // Links the tool to the shank, creating the shank when it is not stored yet.
        public DTONcShankModel LoadToolIntoShank(DbNcToolModel tool, short shankId)
        {
            DbNcToolModel dbTool = dbCtx.Tools.Find(tool.ToolId);
            if (dbTool == null)
                return null;
            if (dbCtx.Shanks.Find(shankId) == null)
                dbCtx.Shanks.Add(new DbNcShankModel { ShankId = shankId });
            dbTool.ShankId = shankId;
            dbCtx.SaveChanges();
            return (DTONcShankModel)FindShankWithTools(shankId);
        }

        public DTONcShankModel UnloadToolFromShank(DbNcToolModel tool)
        {
            DbNcToolModel dbTool = dbCtx.Tools.Find(tool.ToolId);
            if (dbTool != null)
            {
                dbTool.ShankId = null;
                dbCtx.SaveChanges();
            }
            return new DTONcShankModel { ShankId = 0 };
        }

        // The largest left and right sizes among the families of the shank's tools, in this order
        // (the right size faces the higher magazine positions). 0 for an empty or unknown shank.
        public void GetShankMaxSpaceOccupied(int shankId, out int leftSize, out int rightSize)
        {
            List<DbNcFamilyModel> families = dbCtx.Tools.Include(x => x.Family)
                .Where(x => x.ShankId == shankId && x.Family != null).ToList().Select(x => x.Family).ToList();
            rightSize = families.Count == 0 ? 0 : (int)Math.Ceiling(families.Max(x => x.RightSize));
            leftSize = families.Count == 0 ? 0 : (int)Math.Ceiling(families.Max(x => x.LeftSize));
        }

        public List<DbNcFamilyModel> FindFamilies()
        {
            return dbCtx.Families.ToList();
        }

        public DbNcFamilyModel FindFamily(int familyId)
        {
            return dbCtx.Families.Include(x => x.Tools).FirstOrDefault(x => x.FamilyId == familyId);
        }

        // Stores the family with its own id, or with the next free id when it has none (0).
        public DbNcFamilyModel AddFamily(DTONcFamilyModel family)
        {
            short familyId = family.FamilyId;
            if (familyId <= 0)
                familyId = (short)(dbCtx.Families.Select(x => (int?)x.FamilyId).Max().GetValueOrDefault() + 1);
            DbNcFamilyModel dbFamily = new DbNcFamilyModel
            {
                FamilyId = familyId,
                Name = family.Name,
                LeftSize = family.LeftSize,
                RightSize = family.RightSize
            };
            dbCtx.Families.Add(dbFamily);
            dbCtx.SaveChanges();
            return dbFamily;
        }

        public DbNcFamilyModel UpdateFamily(int familyId, DTONewNcFamilyModel family)
        {
            DbNcFamilyModel dbFamily = dbCtx.Families.Find((short)familyId);
            if (dbFamily == null)
                return null;
            dbFamily.Name = family.Name;
            dbFamily.LeftSize = family.LeftSize;
            dbFamily.RightSize = family.RightSize;
            dbCtx.SaveChanges();
            return dbFamily;
        }

        // Deletes the family; the tools that still use it are left with no family.
        public void DeleteFamily(int familyId)
        {
            DbNcFamilyModel dbFamily = dbCtx.Families.Find((short)familyId);
            if (dbFamily == null)
                return;
            foreach (DbNcToolModel tool in dbCtx.Tools.Where(x => x.FamilyId == familyId).ToList())
                tool.FamilyId = null;
            dbCtx.Families.Remove(dbFamily);
            dbCtx.SaveChanges();
        }

        public List<DbNcMagazinePositionModel> FindMagazinesPositions()
        {
            return dbCtx.MagazinePositions.OrderBy(x => x.MagazineId).ThenBy(x => x.PositionId).ToList();
        }

        public void SetupMagazinePositions(List<DbNcMagazinePositionModel> positions)
        {
            dbCtx.MagazinePositions.AddRange(positions);
            dbCtx.SaveChanges();
        }

        // Updates the position named by dbPos's ids with dtoPos's data.
        public DbNcMagazinePositionModel UpdatePosition(DbNcMagazinePositionModel dbPos, DTONcMagazinePositionModel dtoPos)
        {
            DbNcMagazinePositionModel position = dbCtx.MagazinePositions.Find(dbPos.MagazineId, dbPos.PositionId);
            if (position == null)
                return null;
            position.Disabled = dtoPos.Disabled;
            position.Type = dtoPos.Type;
            dbCtx.SaveChanges();
            return position;
        }

        // Fills a new database with the control's stored table, keeping the control's ids.
        public void ImportData(DTOExportToolTableModel data)
        {
            dbCtx.Families.AddRange(data.Families);
            dbCtx.Shanks.AddRange(data.Shanks);
            dbCtx.Tools.AddRange(data.Tools);
            dbCtx.SaveChanges();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        // With the family (shank) option off every tool has its own family (shank) with the tool's
        // id, created here when missing.
        private void SetToolData(DbNcToolModel dbTool, DTONewNcToolModel tool)
        {
            dbTool.Name = tool.Name;
            dbTool.FamilyId = tool.FamilyId;
            dbTool.ShankId = tool.ShankId;
            dbTool.OffsetId1 = tool.OffsetId1;
            dbTool.OffsetId2 = tool.OffsetId2;
            dbTool.OffsetId3 = tool.OffsetId3;
            if (!ServerConfig.ToolManagerConfig.FamilyOpt)
            {
                dbTool.FamilyId = dbTool.ToolId;
                if (dbCtx.Families.Find(dbTool.ToolId) == null)
                    dbCtx.Families.Add(new DbNcFamilyModel { FamilyId = dbTool.ToolId, Name = tool.Name });
            }
            if (!ServerConfig.ToolManagerConfig.ShankOpt)
            {
                dbTool.ShankId = dbTool.ToolId;
                if (dbCtx.Shanks.Find(dbTool.ToolId) == null)
                    dbCtx.Shanks.Add(new DbNcShankModel { ShankId = dbTool.ToolId });
            }
        }
    }
}
