/*
 * Maps the Users table of users, each with a caller-set id and a name, which performed
 * maintenances reference as their maintainer.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    [Table("Users")]
    public class DbUserModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int UserId { get; set; }
        public string Name { get; set; }
    }
}
