namespace OblaRo.Models
{
    public class Deposition
    {
        public string Id { get; set; } = string.Empty;
    }
}
