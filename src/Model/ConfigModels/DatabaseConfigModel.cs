namespace Step.Model.ConfigModels
{
    public class DatabaseConfigModel
    {
        // The SQLite file; a relative name is taken from AppContext.BaseDirectory.
        public string FileName { get; set; }
    }
}
