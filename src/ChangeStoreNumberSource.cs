/*
 * Holds a table name, a column name and a truncate flag as one settings object, filled by its
 * constructors and still writable afterwards.
 */
namespace CydeRex
{ 
    public class ChangeStoreNumberSource
    {
        public bool TruncateData { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        
        /// <summary>
        /// Chains to the three-argument constructor, so TruncateData starts as false.
        /// </summary>
        public ChangeStoreNumberSource(string tableName, string columnName) 
            : this(tableName, columnName, false) { }

        public ChangeStoreNumberSource(string tableName, string columnName, bool truncateData)
        {
            TableName = tableName;
            ColumnName = columnName;
            TruncateData = truncateData;
        }
    }
}
