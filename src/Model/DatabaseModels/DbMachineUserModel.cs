/*
 * Maps the MachinesUsers table, whose key is user and machine together, so each user and machine
 * pair has at most one row and one role.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    // The role a user holds on one machine.
    [Table("MachinesUsers")]
    public class DbMachineUserModel
    {
        /// <summary>
        /// The key order is UserId first, then MachineId, and both ids are supplied rather than
        /// generated by the database.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int UserId { get; set; }
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int MachineId { get; set; }
        public int RoleId { get; set; }

        /// <summary>
        /// Role is tied to this row through the RoleId foreign key.
        /// </summary>
        [ForeignKey("RoleId")]
        public DbRoleModel Role { get; set; }
    }
}
