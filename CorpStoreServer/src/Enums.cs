/*
 * Lists the server's task kinds; unknown has value 0, so default(eTask) is unknown.
 */
namespace CorpStoreServer
{
    public class Enums
    {
        public enum eTask
        {
            unknown,
            startWin32App,
            startStoreApp,
            startEnterpriseApp,
            updateMasterCatalog,
            checkCommonCatalog,
            setCommonCatalog
        }
    }
}
