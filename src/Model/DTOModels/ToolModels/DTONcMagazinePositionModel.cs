/*
 * Reports a magazine position's ids, disabled flag and byte type, built from a database position
 * by an explicit cast.
 */
using Step.Model.DatabaseModels;

namespace Step.Model.DTOModels.ToolModels
{
    public class DTONcMagazinePositionModel
    {
        public int MagazineId { get; set; }
        public int PositionId { get; set; }
        public bool Disabled { get; set; }
        public byte Type { get; set; }

        public static explicit operator DTONcMagazinePositionModel(DbNcMagazinePositionModel position)
        {
            // A null position casts to null, so a missing record gives no model instead of an
            // exception.
            if (position == null)
                return null;
            return new DTONcMagazinePositionModel
            {
                MagazineId = position.MagazineId,
                PositionId = position.PositionId,
                Disabled = position.Disabled,
                Type = position.Type
            };
        }
    }
}
