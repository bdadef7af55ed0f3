/*
 * Adds a shank's id and its tools to the shank's magazine place, built from a database shank by an
 * explicit cast that turns null into null.
 */
using Step.Model.DatabaseModels;
using System.Collections.Generic;
using System.Linq;

namespace Step.Model.DTOModels.ToolModels
{
    public class DTONcShankModel : DTONewNcShankModel
    {
        public short ShankId { get; set; }
        public List<DTONcToolModel> Tools { get; set; } = new List<DTONcToolModel>();

        public static explicit operator DTONcShankModel(DbNcShankModel shank)
        {
            if (shank == null)
                return null;
            // Each tool goes through the DTONcToolModel cast, and a null Tools list on the entity
            // becomes an empty list here.
            return new DTONcShankModel
            {
                ShankId = shank.ShankId,
                MagazineId = shank.MagazineId,
                PositionId = shank.PositionId,
                Tools = shank.Tools == null ? new List<DTONcToolModel>() : shank.Tools.Select(x => (DTONcToolModel)x).ToList()
            };
        }
    }
}
