using System.Data.SqlClient;

namespace Cylevo.CS3.Engine.Common.Services
{
    /// <summary>
    /// Base for services that hold SQL Server connection settings; subclasses supply Name and
    /// Description. Every connection property reads and writes one SqlConnectionStringBuilder, so
    /// the parts and the full string stay in step.
    /// </summary>
    public abstract class SqlService : IService
    {
        #region IService

        public abstract string Name { get; }

        public abstract string Description { get; }

        #endregion

        #region Connection

        protected SqlService()
        {
            _builder = new SqlConnectionStringBuilder();
        }

        /// <summary>
        /// Узел подключения.
        /// </summary>
        public string Server
        {
            get { return _builder.DataSource; }
            set { _builder.DataSource = value; }
        }

        /// <summary>
        /// База данных по умолчанию. 
        /// </summary>
        public string DataBase
        {
            get { return _builder.InitialCatalog; }
            set { _builder.InitialCatalog = value; }
        }

        /// <summary>
        /// Имя пользователя SQL.
        /// </summary>
        public string Login
        {
            get { return _builder.UserID; }
            set { _builder.UserID = value; }
        }

        /// <summary>
        /// Пароль для входа SQL.
        /// </summary>
        public string Password
        {
            get { return _builder.Password; }
            set { _builder.Password = value; }
        }

        /// <summary>
        /// Строка подключения SQL.
        /// </summary>
        public string ConnectionString
        {
            get { return _builder.ToString(); }
            // Setting the whole string replaces all parts, including Server, DataBase, Login and
            // Password set earlier, so it is assigned before single parts are adjusted; the getter
            // rebuilds the string from the current parts.
            set { _builder.ConnectionString = value; }
        }
        #endregion

        #region Private members

        private SqlConnectionStringBuilder _builder;

        #endregion
    }
}
