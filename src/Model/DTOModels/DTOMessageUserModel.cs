/*
 * Exposes a user's id and name, built from a database user by an explicit cast.
 */
using Step.Model.DatabaseModels;

namespace Step.Model.DTOModels
{
    public class DTOMessageUserModel
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public static explicit operator DTOMessageUserModel(DbUserModel user)
        {
            // A null user casts to null instead of throwing.
            if (user == null)
                return null;
            return new DTOMessageUserModel { Id = user.UserId, Name = user.Name };
        }
    }
}
