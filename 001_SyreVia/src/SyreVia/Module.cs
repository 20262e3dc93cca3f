/*
 * A module id and version pair listed under a synced product and read through Rest's modulo_
 * accessors.
 */
namespace SyreVia
{
    public class Module
    {
        public Module() { }
        public Module(string moduleId, string version)
        {
            this.moduleId = moduleId;
            this.version = version;
        }

        public string moduleId { get; set; }
        public string version { get; set; }
    }
}
