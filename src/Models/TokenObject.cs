namespace RennoTo.Models
{
    /// <summary>
    /// Mercado Livre's oauth token reply.
    /// </summary>
    public class TokenObject
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public long user_id { get; set; }
        public int expires_in { get; set; }
    }
}
