/*
 * One text and its language, listed under a product in a sync response.
 */
namespace SyreVia
{
    public class Message
    {
        public string language { get; set; }
        public string message  { get; set; }
    }

 

}
