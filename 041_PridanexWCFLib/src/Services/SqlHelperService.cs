/*
 * Lazily creates one SqlHelperService and, on the first GetSqlHelper call, one SQLHelper built
 * with the shared logger; later calls return the cached objects.
 */
using GarneVo.Basic;

namespace Pridanex.WCF.Lib.Services
{
    public class SqlHelperService
    {
        #region Private Members
        static SqlHelperService _instance;
        private SQLHelper _helper;
        #endregion

        #region Public Properties
        public static SqlHelperService Instance
        {
            get { return _instance ?? (_instance = new SqlHelperService()); }
        }
        #endregion

        #region Public Methods
        public SQLHelper GetSqlHelper()
        {
            // The helper is built only once, so all table classes using this call share it.
            if (_helper == null)
            {
                _helper = new SQLHelper(LoggerService.Instance.GetLogger());
            }
            return _helper;
        }
        #endregion
    }
}
