/*
 * Sync reply: status, expiry, next communication days, overflow lock, total and the list of
 * products.
 */
using System.Collections.Generic;

namespace SyreVia
{
    public class SyncResponse
    {
        public string expiresIn { get; set; }
        public int nextCommunicationDays { get; set; }
        public string status { get; set; }
        public bool overflowLock { get; set; }
        public int total { get; set; }
        public List<ProductSync> products { get; set; }
    }
}
