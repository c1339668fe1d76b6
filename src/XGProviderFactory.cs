/*
 * Creates the provider's objects for generic DbProviderFactory code: Instance is a shared factory,
 * and each Create method returns a new, unconfigured command, connection, builder, adapter or
 * parameter.
 */
using System.Data.Common;

namespace DalviZo
{
    public class XGProviderFactory : DbProviderFactory
    {
        private XGConnection m_Conn;

        //constructor
        public XGProviderFactory() { }
        public override bool CanCreateDataSourceEnumerator
        {
            get
            {
                // Returning false tells callers this provider cannot list data sources.
                return false;
            }
        }

        public XGProviderFactory(DbConnection conn)
        {
            // Any connection that is not an XGConnection throws InvalidCastException here.
            m_Conn = (XGConnection)conn;
        }

        public static readonly XGProviderFactory Instance = new XGProviderFactory();

        public override DbCommand CreateCommand()
        {
            return new XGCommand();
        }

        public override DbConnection CreateConnection()
        {
            return new XGConnection();
        }

        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new XGCommandBuilder();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new XGConnectionStringBuilder();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new XGDataAdapter();
        }

        public override DbParameter CreateParameter()
        {
            return new XGParameters();
        }
    }
}
