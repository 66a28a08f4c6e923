using System;
using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// The contents of a data store file (DataStore.xml): its computers and its event log.
    /// </summary>
    public class DataStoreModel
    {
        public List<Computer> Computers { get; set; } = new List<Computer>();

        public List<DataStoreLogItem> Log { get; set; } = new List<DataStoreLogItem>();

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }
    }

    /// <summary>
    /// One entry of the data store's event log.
    /// </summary>
    public class DataStoreLogItem
    {
        public DateTime TimeStamp { get; set; }

        public string Message { get; set; }
    }
}
