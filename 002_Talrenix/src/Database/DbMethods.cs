using System.Data.Common;
using System.Linq;

namespace Talrenix.Database
{
    /// <summary>
    /// Builds the SQL text that the resource managers run.
    /// </summary>
    public static class DbMethods
    {
        /// <summary>
        /// Gives the CREATE TABLE text for the table, one column per name with the type of the same
        /// index. The table is only created when it does not exist yet (SQLite's form).
        /// </summary>
        public static string GetTableCreator(DatabaseType type, string table, string[] columns, string[] types)
        {
            return "CREATE TABLE IF NOT EXISTS " + table + " (" +
                string.Join(", ", columns.Select((c, i) => "\"" + c + "\" " + types[i])) + ")";
        }

        /// <summary>
        /// Sets a parameterised INSERT of the values into the named columns; a leading '@' on a
        /// column name is dropped.
        /// </summary>
        public static void SetInsertInto(this DbCommand command, string table, string[] columnNames, params object[] values)
        {
            command.Parameters.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i];
                command.Parameters.Add(parameter);
            }
            command.CommandText = "INSERT INTO " + table + " (" +
                string.Join(", ", columnNames.Select(c => "\"" + c.TrimStart('@') + "\"")) + ") VALUES (" +
                string.Join(", ", values.Select((v, i) => "@p" + i)) + ")";
        }
    }
}
