namespace Talrenix.Database
{
    /// <summary>
    /// Identifies the type of database in use.
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// Indicates the database is SQLite.
        /// </summary>
        SQLite=0x00000000,
        /// <summary>
        /// Indicates the database is Microsoft SqlServer.
        /// </summary>
        SqlServer=0x00000001
    }   
}
