/*
 * One product from a sync response, with its modules, laboratory equipment names and messages,
 * read by index through Rest.
 */
using System;
using System.Collections.Generic;

namespace SyreVia
{
    public class ProductSync
    {
        /// <summary>
        /// Starts all three lists empty, so a product whose JSON has none of these arrays reports
        /// Count 0 instead of failing.
        /// </summary>
        public ProductSync()
        {
            modules = new List<Module>();
            laboratoryEquipments = new List<String>();
            messages = new List<Message>();
        }

        public string productId { get; set; }
        public string versionId { get; set; }
        public string velvibexProductCode { get; set; }
        public int total { get; set; }
        public string licenseType { get; set; }
        public List<Module> modules { get; set; }
        public List<string> laboratoryEquipments { get; set; }
        public List<Message> messages { get; set; }

    }
}
