/*
 * Exposes tool-table reads and writes (tools, edges, shanks, families, magazine positions and
 * mounted tools) by forwarding each request to numericalControl and returning its CmsError
 * unchanged. Most methods create an empty out container and pass it by ref to a TOOLS_R read or
 * TOOLS_W write call. GetToolTableConfiguration holds the only logic: it reads the configuration
 * from the control, overlays per-magazine assisted-tooling flags and the radius setting from
 * ServerConfig, and, for vendors other than SIEMENS and DEMO, sets option flags and drops fields
 * whose category belongs to a disabled option.
 */
using CMS_CORE_Library.Models;
using Step.Config;
using Step.Model.ConfigModels;
using Step.Model.DTOModels.ToolModels;
using System.Collections.Generic;
using System.Linq;

namespace Step.NC
{
    /// <summary>
    /// Has no state of its own; every call goes straight to the control, so callers decide the
    /// order of calls, such as adding a tool before loading it into a magazine or shank.
    /// </summary>
    public class SiemensToolTableHandler : NcHandler
    {
        public CmsError GetToolTableConfiguration(out ToolTableConfiguration config)
        {
            // Assigned before the read so the out parameter is set even when the method returns
            // early with an error.
            config = new ToolTableConfiguration();

            CmsError res = this.numericalControl.TOOLS_RConfiguration(ref config);
            // On a failed read the ServerConfig overlay is skipped, and the caller gets the
            // configuration as the control left it.
            if (res.IsError())
            {
                return res;
            }

            // Configured magazine ids with no match in config.Magazines are ignored. If Magazines
            // repeats an id, only the first match is updated. If MagazineNames repeats an id, the
            // last entry wins.
            foreach (MagazineNamesModel magConfig in ServerConfig.ToolManagerConfig.MagazineNames)
            {
                SiemensMagazineConfigModel configMag = config.Magazines.FirstOrDefault(x => magConfig.MagazineId == x.Id);
                if (configMag != null)
                {
                    configMag.AssistedToolingIsActive = magConfig.AssistedTooling;
                }
            }

            // Exact, case-sensitive comparison, so "radius" or " RADIUS" leaves RadiusMetricType
            // false.
            config.RadiusMetricType = ServerConfig.ToolManagerConfig.ToolMetricType == "RADIUS";
            // For SIEMENS and DEMO, the option flags and field lists stay exactly as the control
            // returned them.
            if (ServerConfig.NcConfig.NcVendor != "SIEMENS" && ServerConfig.NcConfig.NcVendor != "DEMO")
            {
                //the NC VENDOR does not support this type of configuration
                config.FamilyOptionActive = true;
                // Each flag starts true and is cleared below only when its ServerConfig option is
                // off.
                config.MultitoolOptionActive = true;
                config.OffsetOptionActive = true;
                config.SelfAdaptivePathOptionActive = true;
                // Collects the category names whose fields are removed from every list at the end
                // of this block.
                List<string> categories = new List<string>();

                if (!ServerConfig.ToolManagerConfig.ShankOpt)
                {
                    config.MultitoolOptionActive = false;
                    categories.Add("shankType");
                    // With shanks off, the tool's shankId field goes too, besides every field in
                    // the shankType category.
                    config.ToolsConfiguration = config.ToolsConfiguration.Where(x => x.Name != "shankId").ToList();
                }

                if (!ServerConfig.ToolManagerConfig.FamilyOpt)
                {
                    config.FamilyOptionActive = false;
                    // familyId is filtered out before the family fields are prepended, so only the
                    // tools' own familyId is dropped. The prepended family fields still pass
                    // through the category filter below.
                    categories.Add("family");
                    //remove the about family prop in tool configuration
                    config.ToolsConfiguration = config.ToolsConfiguration.Where(x => x.Name != "familyId").ToList();
                    //Concat the family fields to the tool fileds
                    config.ToolsConfiguration = config.FamiliesConfiguration.FamilyConfiguration.Concat(config.ToolsConfiguration).ToList();
                }

                if (!ServerConfig.ToolManagerConfig.OffsetOpt)
                {
                    config.OffsetOptionActive = false;
                }

                if (!ServerConfig.ToolManagerConfig.SelfAdaptivePathOpt)
                {
                    config.SelfAdaptivePathOptionActive = false;
                }

                // The offset category is always removed here; OffsetOpt affects only
                // OffsetOptionActive.
                categories.Add("offset");
                if (!ServerConfig.ToolManagerConfig.TcpOpt)
                {
                    categories.Add("tcp");
                }

                if (!ServerConfig.ToolManagerConfig.CoolingOpt)
                {
                    categories.Add("cooling");
                }

                if (!ServerConfig.ToolManagerConfig.DynamicCompensationOpt)
                {
                    categories.Add("dynamicCompensation");
                }

                if (!ServerConfig.ToolManagerConfig.GammaOpt)
                {
                    categories.Add("gamma");
                }

                if (!ServerConfig.ToolManagerConfig.LifeOpt)
                {
                    categories.Add("life");
                }

                if (!ServerConfig.ToolManagerConfig.MagPosTypeOpt)
                {
                    categories.Add("magPos");
                }

                if (!ServerConfig.ToolManagerConfig.MultidimensionalShankOpt)
                {
                    categories.Add("shankOpt");
                }

                // The same SelfAdaptivePathOpt switch also cleared SelfAdaptivePathOptionActive
                // above; here it removes the selfAdaptive fields.
                if (!ServerConfig.ToolManagerConfig.SelfAdaptivePathOpt)
                {
                    categories.Add("selfAdaptive");
                }

                if (!ServerConfig.ToolManagerConfig.BallufOpt)
                {
                    categories.Add("balluf");
                }

                if (!ServerConfig.ToolManagerConfig.ReviveOpt)
                {
                    categories.Add("revive");
                }

                // Example: with ShankOpt and TcpOpt off and the other options on, categories is
                // {shankType, offset, tcp}, so any tool field in one of those three categories is
                // dropped.
                config.ToolsConfiguration = config.ToolsConfiguration.Where(x => !categories.Contains(x.Category)).ToList();
                config.FamiliesConfiguration.FamilyConfiguration = config.FamiliesConfiguration.FamilyConfiguration.Where(x => !categories.Contains(x.Category)).ToList();
                // Read-only family fields are matched on SubCategory, not Category.
                config.FamiliesConfiguration.FamilyReadOnlyConfiguration = config.FamiliesConfiguration.FamilyReadOnlyConfiguration.Where(x => !categories.Contains(x.SubCategory)).ToList();
                config.ShanksConfiguration.ShankConfiguration = config.ShanksConfiguration.ShankConfiguration.Where(x => !categories.Contains(x.Category)).ToList();
                config.MagazinePosConfiguration = config.MagazinePosConfiguration.Where(x => !categories.Contains(x.Category)).ToList();
            }

            // Reached only after a successful read, so this returns the control's non-error
            // result.
            return res;
        }

        public CmsError GetToolTableData(out List<SiemensToolModel> config)
        {
            config = new List<SiemensToolModel>();
            // The new list goes in by ref, so the control may fill it or replace it. An error
            // result still leaves config non-null.
            return this.numericalControl.TOOLS_RToolsData(ref config);
        }

        public CmsError GetShanksData(out List<ShankModel> shanks)
        {
            shanks = new List<ShankModel>();
            return this.numericalControl.TOOLS_RShanksData(ref shanks);
        }

        public CmsError GetFamiliesData(out List<FamilyModel> families)
        {
            families = new List<FamilyModel>();
            return this.numericalControl.TOOLS_RFamilyData(ref families);
        }

        public CmsError GetMagazinesPositionsData(out List<PositionModel> magazinesPositions)
        {
            magazinesPositions = new List<PositionModel>();
            return this.numericalControl.TOOLS_RMagazinePositions(ref magazinesPositions);
        }

        public CmsError GetMagazineStatus(out DTOMagazineActionModel magazineStatus)
        {
            magazineStatus = new DTOMagazineActionModel();
            MagazineActionModel magActionModle = new MagazineActionModel();
            // Reads into the control's own model type first. The DTO is produced only after a
            // successful read.
            CmsError res = this.numericalControl.TOOLS_RMagazineAction(ref magActionModle);
            if (res.IsError())
            {
                // On error the caller gets the empty DTO created above, not partial data.
                return res;
            }

            // The explicit cast converts the read model to the DTO type returned to the caller.
            magazineStatus = (DTOMagazineActionModel)magActionModle;
            return res;
        }

        public CmsError AddTool(ref SiemensToolModel tool)
        {
            // By ref, so whatever the control writes into the tool reaches the caller's reference.
            return this.numericalControl.TOOLS_WAddTool(ref tool);
        }

        public CmsError UpdateTool(ref SiemensToolModel tool)
        {
            return this.numericalControl.TOOLS_WUpdateTool(ref tool);
        }

        public CmsError AddFamily(string name, out FamilyModel family)
        {
            // Only Name is set before the call; the control may fill in the rest through the ref.
            family = new FamilyModel() { Name = name };
            return this.numericalControl.TOOLS_WAddFamily(ref family);
        }

        public CmsError AddShank(ref ShankModel shank)
        {
            return this.numericalControl.TOOLS_WAddShank(ref shank);
        }

        public CmsError UpdateShank(ref ShankModel shank)
        {
            return this.numericalControl.TOOLS_WUpdateShank(ref shank);
        }

        public CmsError UpdateFamilyName(string oldName, string newName)
        {
            // Families are addressed by name, both when renaming here and when deleting.
            return this.numericalControl.TOOLS_WUpdateFamilyData(oldName, newName);
        }

        public CmsError UpdateMagazinePosition(PositionModel magazinePosition)
        {
            return this.numericalControl.TOOLS_WUpdatePosition(magazinePosition);
        }

        public CmsError DeleteTool(int id)
        {
            return this.numericalControl.TOOLS_WDeleteTool(id);
        }

        public CmsError DeleteShank(int id)
        {
            return this.numericalControl.TOOLS_WDeleteShank(id);
        }

        public CmsError DeleteFamily(string name)
        {
            return this.numericalControl.TOOLS_WDeleteFamily(name);
        }

        public CmsError AddEdge(int toolId, ref EdgeModel edge)
        {
            // Edges are always addressed through their owning tool's id.
            return this.numericalControl.TOOLS_WAddEdge(toolId, ref edge);
        }

        public CmsError UpdateEdge(int toolId, ref EdgeModel edge)
        {
            return this.numericalControl.TOOLS_WUpdateEdge(toolId, ref edge);
        }

        public CmsError DeleteEdge(int toolId, int edgeId)
        {
            return this.numericalControl.TOOLS_WDeleteEdge(toolId, edgeId);
        }

        public CmsError GetMagazinePositionsAndTools(int magazineId, out List<MountedToolModel> magazinePos)
        {
            magazinePos = new List<MountedToolModel>();
            // Reads the positions of one magazine, with the tools mounted in them, into the new
            // list.
            return this.numericalControl.TOOLS_RMountedTools(magazineId, ref magazinePos);
        }

        public CmsError GetNotInMagazinesTools(out List<ShankModel> multiTools, out List<SiemensToolModel> tools)
        {
            multiTools = new List<ShankModel>();
            tools = new List<SiemensToolModel>();
            // A single control call fills both lists: shanks and single tools that are not in any
            // magazine.
            return this.numericalControl.TOOLS_RAvailableTools(ref multiTools, ref tools);
        }

        public CmsError LoadToolInMagazine(int magazineId, NewToolInMagazineModel newMag, out MountedToolModel mounted)
        {
            mounted = new MountedToolModel();
            // mounted is created first so it is assigned even if the load fails.
            return this.numericalControl.TOOLS_WLoadToolInMagazine(magazineId, newMag, ref mounted);
        }

        public CmsError UnloadToolInMagazine(int magazineId, int positionId)
        {
            return this.numericalControl.TOOLS_WUnloadToolFromMagazine(magazineId, positionId);
        }

        public CmsError LoadTooolIntoShank(int shankId, int positionId, int toolId)
        {
            // Targets one position inside a shank; unloading uses the same shank and position
            // pair.
            return this.numericalControl.TOOLS_WLoadToolIntoShank(shankId, positionId, toolId);
        }

        public CmsError UnloadTooolFromShank(int shankId, int positionId)
        {
            return this.numericalControl.TOOLS_WUnloadToolFromShank(shankId, positionId);
        }
    }
}
