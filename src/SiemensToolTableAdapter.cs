/*
 * Connects the tool manager to the numerical control for the Siemens and OSAI style tool table.
 * Most of the logic is in GetToolTableConfiguration. It reads the vendor configuration from the
 * numerical control and wraps it in a ToolTableConfigurationModel. It then enables, disables or
 * removes fields according to ServerConfig.ToolManagerConfig and NcConfig.NcVendor. Most other
 * public methods are thin pass-throughs: they create the output object, hand it to the matching
 * TOOLS_ method on the inherited numericalControl, and return that call's CmsError unchanged.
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
    /// Classe che traduce i dati ricevuti dei vendor SIEMENS e OSAI 
    /// nella classe ToolTableConfiguration specifica della libreria
    /// </summary>
    public class SiemensToolTableAdapter : NcAdapter
    {

        #region Siemens / Osai Tool Manager GET

        /// <summary>
        /// Ricevo configurazione dati da portalizzare e, nel caso DEMO, vdm ottenuti da GetToolTableConfiguration, poi traduco i dati
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public CmsError GetToolTableConfiguration(out ToolTableConfigurationModel config)
        {
            // The out parameter must be assigned on every path, so an early error return or a
            // caught NcExceptions gives the caller an empty model rather than null.
            config = new ToolTableConfigurationModel();

            try
            {
                ToolTableConfiguration vendorConfig = new ToolTableConfiguration();
                // If the read reports an error, the method returns before any server-config
                // overlay is applied, so config stays the empty model.
                CmsError err = numericalControl.TOOLS_RConfiguration(ref vendorConfig);

                if (err.IsError()) return err;

                config = new ToolTableConfigurationModel(vendorConfig);

                // Each configured magazine is matched by id. Ids with no matching magazine are
                // skipped, and if two entries share an id the later one wins.
                foreach (MagazineNamesModel magConfig in ServerConfig.ToolManagerConfig.MagazineNames)
                {
                    SiemensMagazineConfigModel magazine = config.Magazines.FirstOrDefault(x => magConfig.MagazineId == x.Id);
                    if (magazine != null) magazine.AssistedToolingIsActive = magConfig.AssistedTooling;
                }

                // The comparison is exact and case-sensitive: "RADIUS" gives true, while "Radius"
                // or any other text gives false.
                config.RadiusMetricType = ServerConfig.ToolManagerConfig.ToolMetricType == "RADIUS";
                // The net effect is that SelfAdaptivePathOptionActive equals the
                // SelfAdaptivePathOpt flag.
                config.SelfAdaptivePathOptionActive = true;
                if (!ServerConfig.ToolManagerConfig.SelfAdaptivePathOpt) { config.SelfAdaptivePathOptionActive = false; }


                // The branch runs for any vendor string other than an exact "SIEMENS" or "DEMO",
                // which includes OSAI and any unrecognised value.
                if (ServerConfig.NcConfig.NcVendor != "SIEMENS" && ServerConfig.NcConfig.NcVendor != "DEMO") //OSAI
                {

                    // Every option starts active and is then switched off below by its
                    // configuration flag. The Balluf option is always off in this branch.
                    config.FamilyOptionActive = true;
                    config.MultitoolOptionActive = true;
                    config.OffsetOptionActive = true;
                    config.LifeOption = true;
                    config.SiemensBallufOption = false; //con osai non c'è mai 

                    // Names collected here are removed from the tool, family, shank and
                    // magazine-position field lists further down. A field is matched through its
                    // Category or SubCategory.
                    List<string> categories = new List<string>();

                    if (!ServerConfig.ToolManagerConfig.ShankOpt)
                    {
                        config.MultitoolOptionActive = false;

                        categories.Add("shankType");

                        // The shankId field is removed by name here, separately from the category
                        // filter applied later.
                        config.ToolsConfiguration = config.ToolsConfiguration.Where(x => x.Name != "shankId").ToList();
                    }

                    if (!ServerConfig.ToolManagerConfig.FamilyOpt)
                    {
                        config.FamilyOptionActive = false;

                        categories.Add("family");

                        // After familyId is removed, the family field descriptions are placed in
                        // front of the tool fields so they appear in the tool table. These moved
                        // fields still pass through the category filter below.
                        config.ToolsConfiguration = config.ToolsConfiguration.Where(x => x.Name != "familyId").ToList();

                        //sposto la descrizione degli elementi mostrati nella famiglia alla tool table 

                        config.ToolsConfiguration = config.FamiliesConfiguration.FamilyConfiguration.Concat(config.ToolsConfiguration).ToList();
                    }

                    if (!ServerConfig.ToolManagerConfig.OffsetOpt) config.OffsetOptionActive = false;

                    // Offset is added without a condition. OffsetOpt above only affects
                    // OffsetOptionActive.
                    categories.Add("offset");

                    //rimuovo le opzioni non attive nel config.tool.json 
                    if (!ServerConfig.ToolManagerConfig.TcpOpt) categories.Add("tcp");
                    if (!ServerConfig.ToolManagerConfig.CoolingOpt) categories.Add("cooling");
                    if (!ServerConfig.ToolManagerConfig.DynamicCompensationOpt) categories.Add("dynamicCompensation");
                    if (!ServerConfig.ToolManagerConfig.GammaOpt) categories.Add("gamma");
                    // LifeOpt both filters out life fields and clears LifeOption, which keeps the
                    // flag consistent with the visible fields.
                    if (!ServerConfig.ToolManagerConfig.LifeOpt)
                    {
                        categories.Add("life");
                        config.LifeOption = false;
                    }
                    if (!ServerConfig.ToolManagerConfig.MagPosTypeOpt) categories.Add("magPos");
                    if (!ServerConfig.ToolManagerConfig.MultidimensionalShankOpt) categories.Add("shankOpt");
                    if (!ServerConfig.ToolManagerConfig.SelfAdaptivePathOpt) categories.Add("selfAdaptive");

                    if (!ServerConfig.ToolManagerConfig.BallufOpt) categories.Add("balluf");
                    if (!ServerConfig.ToolManagerConfig.ReviveOpt) categories.Add("revive");
                    if (!ServerConfig.ToolManagerConfig.IntegrityCheckOpt) categories.Add("integrityCheck");




                    // A tool field is dropped if either its category or its subcategory is listed.
                    // For example, with LifeOpt false, a field whose Category is "tool" and
                    // SubCategory is "life" is removed.
                    config.ToolsConfiguration = config.ToolsConfiguration.Where(x => !categories.Contains(x.Category) && !categories.Contains(x.SubCategory)).ToList();

                    // Family fields are filtered by Category only, and read-only family fields by
                    // SubCategory only.
                    config.FamiliesConfiguration.FamilyConfiguration = config.FamiliesConfiguration.FamilyConfiguration
                        .Where(x => !categories.Contains(x.Category)).ToList();

                    config.FamiliesConfiguration.FamilyReadOnlyConfiguration = config.FamiliesConfiguration.FamilyReadOnlyConfiguration
                        .Where(x => !categories.Contains(x.SubCategory)).ToList();

                    // Shank fields and magazine-position fields are both filtered by Category
                    // only.
                    config.ShanksConfiguration.ShankConfiguration = config.ShanksConfiguration.ShankConfiguration
                        .Where(x => !categories.Contains(x.Category)).ToList();

                    config.MagazinePosConfiguration = config.MagazinePosConfiguration
                        .Where(x => !categories.Contains(x.Category)).ToList();

                    //tipo tool
                    Dictionary<int, string> toolList = GetToolTypeList();

                    // The same dictionary instance is assigned to both the family toolType select
                    // and the magazine-position type select.
                    config.FamiliesConfiguration.FamilyConfiguration
                        .Where(x => x.Name == "toolType").FirstOrDefault().SelectValues = toolList;

                    config.MagazinePosConfiguration
                        .Where(x => x.Name == "type").FirstOrDefault().SelectValues = toolList;

                }
                else if (ServerConfig.NcConfig.NcVendor == "SIEMENS")
                {
                    // On Siemens the tool-type list goes on the tool table's toolTypeCode field
                    // instead. DEMO receives neither assignment.
                    config.ToolsConfiguration
                        .Where(x => x.Name == "toolTypeCode").FirstOrDefault().SelectValues = GetToolTypeList();

                }

                // A new instance is created on each loop iteration, so every dictionary entry gets
                // its own object.
                CustomFieldConfiguration customFieldConfig = new CustomFieldConfiguration();

                if (ServerConfig.NcConfig.NcVendor == "OSAI" || ServerConfig.NcConfig.NcVendor == "DEMO")
                {
                    // This runs only for OSAI and DEMO. The dictionary is replaced, so any entries
                    // supplied by the vendor configuration are discarded. Dictionary.Add throws on
                    // a duplicate Id, and that exception is not caught by the NcExceptions
                    // handler.
                    config.EdgesConfiguration.OffsetCustomFields = new Dictionary<int, CustomFieldConfiguration>();
                    foreach (OffsetCustomFieldConfigModel offsetCustomFieldConfig in ServerConfig.ToolManagerConfig.OffsetCustomFields)
                    {
                        customFieldConfig = new CustomFieldConfiguration();
                        customFieldConfig.plcId = offsetCustomFieldConfig.PlcId;
                        customFieldConfig.type = offsetCustomFieldConfig.Type;
                        config.EdgesConfiguration.OffsetCustomFields.Add(offsetCustomFieldConfig.Id, customFieldConfig);


                    }
                }
                // Reaching this line means the read succeeded, so the error object returned is the
                // one from TOOLS_RConfiguration.
                return err;
            }
            catch (NcExceptions e)
            {
                // Only NcExceptions are converted into a CmsError; any other exception propagates.
                // If the throw happened after the wrap, config holds the partly adjusted model.
                return e.CmsError;
            }
        }

        /// <summary>
        /// Builds a dictionary of the enabled tool types, keyed by Id with the Id text as the
        /// value. For example, Ids 1, 3 (disabled) and 7 give {1:"1", 7:"7"}. Duplicate Ids would
        /// make ToDictionary throw.
        /// </summary>
        private Dictionary<int, string> GetToolTypeList()
        {
            return ServerConfig.ToolManagerConfig.ToolTypes.Where(x => !x.Disabled)
                    .ToDictionary(x => x.Id, x => x.Id.ToString());

        }

        /// <summary>
        /// Richiamo i dati della tool table, senza dati di famiglie, shank e features magazzino
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>

        public CmsError GetToolTableData(out List<SiemensToolModel> config)
        {
            // The list is created first because it is passed by ref to the call that fills it. The
            // same pattern is used by the readers that follow.
            config = new List<SiemensToolModel>();
            return numericalControl.TOOLS_RToolsData(ref config);
        }
        public CmsError GetShanksData(out List<ShankModel> shanks)
        {
            shanks = new List<ShankModel>();
            return numericalControl.TOOLS_RShanksData(ref shanks);
        }
        public CmsError GetFamiliesData(out List<FamilyModel> families)
        {
            families = new List<FamilyModel>();
            return numericalControl.TOOLS_RFamilyData(ref families);
        }
        public CmsError GetMagazinesPositionsData(out List<PositionModel> magazinesPositions)
        {
            magazinesPositions = new List<PositionModel>();
            return numericalControl.TOOLS_RMagazinePositions(ref magazinesPositions);
        }
        public CmsError GetMagazineStatus(out DTOMagazineActionModel magazineStatus)
        {
            magazineStatus = new DTOMagazineActionModel();

            // The status is read into the core model and then converted to the DTO by an explicit
            // cast. On error, magazineStatus stays the empty DTO.
            MagazineActionModel magStatus = new MagazineActionModel();
            CmsError err = numericalControl.TOOLS_RMagazineAction(ref magStatus);
            if (err.IsError()) return err;
            magazineStatus = (DTOMagazineActionModel)magStatus;
            return err;
        }
        #endregion

        #region Siemens / Osai Tool Manager POST

        /// <summary>
        /// The tool is passed by ref, so whatever the numerical control writes back into it reaches
        /// the caller.
        /// </summary>
        public CmsError AddTool(ref SiemensToolModel tool)
        {

            return numericalControl.TOOLS_WAddTool(ref tool);
        }

        public CmsError UpdateTool(ref SiemensToolModel tool)
        {
            return numericalControl.TOOLS_WUpdateTool(ref tool);
        }

        public CmsError AddFamily(string name, out FamilyModel family)
        {
            // Only Name is set here. Passing the model by ref lets the call complete it, and the
            // caller receives it through family.
            family = new FamilyModel() { Name = name };
            return numericalControl.TOOLS_WAddFamily(ref family);

        }

        public CmsError AddShank(ref ShankModel shank)
        {

            return numericalControl.TOOLS_WAddShank(ref shank);
        }
        public CmsError UpdateShank(ref ShankModel shank)
        {

            return numericalControl.TOOLS_WUpdateShank(ref shank);
        }

        /// <summary>
        /// Families are addressed by name rather than by numeric id, here and in DeleteFamily.
        /// </summary>
        public CmsError UpdateFamilyName(string oldName, string newName)
        {
            return numericalControl.TOOLS_WUpdateFamilyData(oldName, newName);
        }

        public CmsError UpdateMagazinePosition(PositionModel magazinePosition)
        {
            return numericalControl.TOOLS_WUpdatePosition(magazinePosition);
        }

        public CmsError DeleteTool(int id)
        { return numericalControl.TOOLS_WDeleteTool(id); }

        public CmsError DeleteShank(int id)
        { return numericalControl.TOOLS_WDeleteShank(id); }

        public CmsError DeleteFamily(string name)
        { return numericalControl.TOOLS_WDeleteFamily(name); }
        #endregion

        #region Siemens/Osai Tool:Edges Manager

        /// <summary>
        /// Edges are always addressed through the id of the tool that owns them.
        /// </summary>
        public CmsError AddEdge(int toolId, ref EdgeModel edge)
        {
            return numericalControl.TOOLS_WAddEdge(toolId, ref edge);
        }
        public CmsError UpdateEdge(int toolId, ref EdgeModel edge)
        {
            return numericalControl.TOOLS_WUpdateEdge(toolId, ref edge);
        }

        public CmsError DeleteEdge(int toolId, int edgeId)
        { return numericalControl.TOOLS_WDeleteEdge(toolId, edgeId); }


        #endregion

        #region Siemens/Osai Magazine and components available
        public CmsError GetMagazinePositionsAndTools(int magazineId, out List<MountedToolModel> magazinePos)
        {
            magazinePos = new List<MountedToolModel>();
            return numericalControl.TOOLS_RMountedTools(magazineId, ref magazinePos);
        }

        /// <summary>
        /// A single call fills both lists, one with shanks and one with single tools.
        /// </summary>
        public CmsError GetNotInMagazinesTools(out List<ShankModel> multiTools, out List<SiemensToolModel> tools)
        {
            multiTools = new List<ShankModel>();
            tools = new List<SiemensToolModel>();
            return numericalControl.TOOLS_RAvailableTools(ref multiTools, ref tools);
        }

        #endregion

        #region Siemens / Osai in Magazine
        /// <summary>
        /// The mounted model starts empty and is filled by ref when the load succeeds.
        /// </summary>
        public CmsError LoadToolInMagazine(int magazineId, NewToolInMagazineModel newMag, out MountedToolModel mounted)
        {
            mounted = new MountedToolModel();

            return numericalControl.TOOLS_WLoadToolInMagazine(magazineId, newMag, ref mounted);
        }
        public CmsError UnloadToolInMagazine(int magazineId, int positionId)
        {
            return numericalControl.TOOLS_WUnloadToolFromMagazine(magazineId, positionId);
        }
        #endregion

        #region Siemens/Osai SHANK

        public CmsError LoadTooolIntoShank(int shankId, int positionId, int toolId)
        {
            return numericalControl.TOOLS_WLoadToolIntoShank(shankId, positionId, toolId);
        }

        public CmsError UnloadTooolFromShank(int shankId, int positionId)
        {
            return numericalControl.TOOLS_WUnloadToolFromShank(shankId, positionId);
        }
        /// <summary>
        /// The TDI and tablet operations take ushort ids, which limits them to 0–65535, unlike the
        /// int ids used elsewhere.
        /// </summary>
        public CmsError TDILoad(ushort magazineId, ushort positionId)
        {
            return numericalControl.TOOLS_WStartTDILoading(magazineId, positionId);
        }

        public CmsError TDIUnload(ushort magazineId, ushort positionId, ushort toolId)
        {
            return numericalControl.TOOLS_WStartTDIUnloading(magazineId, positionId, toolId);
        }

        /// <summary>
        /// The whole tool model is handed to the numerical control as a value; nothing is returned
        /// through it.
        /// </summary>
        public CmsError WriteEmptyBalluf(SiemensToolModel tool)
        {
            return numericalControl.TOOLS_WEmptyBallufTablet(tool);
        }
        public CmsError AbortEmptyBalluf()
        {
            return numericalControl.TOOLS_WAbortBallufTablet();
        }
        public CmsError ClearBallufTablet(ushort magazineId, ushort positionId, ushort toolId)
        {
            return numericalControl.TOOLS_WClearBallufTablet(magazineId, positionId, toolId);
        }

        #endregion
    }
}
