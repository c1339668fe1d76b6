/*
 * Gives a database handle a constructor, Dispose, Startup and ExecuteNonQuery whose bodies are
 * empty, so building or calling them has no effect and keeps no state.
 */
using System;

namespace DalviZo 
{
    public class XGDatabase
    {
        #region constructor

        public XGDatabase(string connstring)
        {
        }

        public void Dispose()
        {
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Each of the three Shutdown overloads returns false whatever arguments it is given.
        /// </summary>
        public bool Shutdown(int shutdownMode, Boolean bcloseDismountAndFinalize)
        {
            return false;
        }
        public bool Shutdown()
        {
            return false;
        }
        public bool Shutdown(int shutdownMode)
        {
            return false;
        }

        public void Startup()
        {
        }
        public void Startup(int StartupMode, String db, Boolean mode_)
        {
        }
        public void ExecuteNonQuery()
        {
        }

        #endregion
    }
}
