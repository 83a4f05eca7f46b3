/*
 * Runs SQL Server queries with the "market" connection string from configuration and a password
 * passed in on each call; each call opens and disposes its own connection.
 */
namespace calnorex
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;

    public class DAL
    {
        private SqlConnection connection(string password)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["market"].ConnectionString);
            // Replaces only the password, keeping server, database and user from configuration.
            builder.Password = password;
            return new SqlConnection(builder.ConnectionString);
        }

        public DataSet Queryuser(string sql, string password)
        {
            DataSet set = new DataSet();
            using (SqlConnection connection = this.connection(password))
            {
                new SqlDataAdapter(sql, connection).Fill(set);
            }
            return set;
        }

        public string querycode(string code, string password)
        {
            using (SqlConnection connection = this.connection(password))
            {
                SqlCommand command = new SqlCommand("select Inscode from infonamad where LVal18AFC=@code", connection);
                // Trimmed so that padding around the code does not stop a match.
                command.Parameters.AddWithValue("@code", code.Trim());
                connection.Open();
                // Returns the first column of the first row; with no row, ExecuteScalar gives null
                // and Convert.ToString turns it into an empty string.
                return Convert.ToString(command.ExecuteScalar());
            }
        }
    }
}
