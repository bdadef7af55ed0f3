using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    // A functionality of the operator panel; PlcFunctionId is the PLC function that grants access to it.
    [Table("Functionalities")]
    public class DbFunctionalityModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int FunctionalityId { get; set; }
        public string Name { get; set; }
        public int? PlcFunctionId { get; set; }
    }
}
