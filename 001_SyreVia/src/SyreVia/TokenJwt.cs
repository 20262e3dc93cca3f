/*
 * Token reply fields filled by carregarToken, each read through a Rest accessor.
 */
namespace SyreVia
{
    public class TokenJwt
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public int refresh_expires_in { get; set; }
        public string token_type { get; set; }
        public string scope { get; set; }
    }
}
