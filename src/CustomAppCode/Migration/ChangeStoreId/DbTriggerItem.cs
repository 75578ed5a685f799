namespace CydeRex
{
    using System.Text;

    /// <summary>
    /// Trigger item
    /// </summary>
    public class DbTriggerItem
    {
        /// <summary>
        /// The corresponding table name
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>
        /// The name of the object.
        /// </value>
        public string ObjectName { get; set; }

        /// <summary>
        /// Gets or sets the type of the object.
        /// </summary>
        /// <value>
        /// The type of the object.
        /// </value>
        public DbObjectType DbObjectType { get; set; }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>Converts the object to String</returns>
        public override string ToString()
        {
            // Gives text such as "TableName: T1; ObjectName: O1; ObjectType: Trigger". The enum
            // prints by name, and a null name prints as empty text.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("TableName: {0}; ", TableName);
            sb.AppendFormat("ObjectName: {0}; ", ObjectName);
            sb.AppendFormat("ObjectType: {0}", DbObjectType);

            return sb.ToString();
        }
    }
}
