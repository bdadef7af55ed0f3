/*
 * Maps the Roles table, where each role has a caller-set id, a name, a rank and a flag marking a
 * CMS admin role.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    [Table("Roles")]
    public class DbRoleModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int RoleId { get; set; }
        public string Name { get; set; }
        // A higher rank outranks a lower one.
        public int Rank { get; set; }
        public bool IsCmsAdmin { get; set; }
    }
}
