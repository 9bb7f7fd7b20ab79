namespace Calrara.App.Models
{
    /// <summary>
    /// What the guest screen asks for before a guest account is made.
    /// </summary>
    public class Guest
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
    }
}
