/*
 * Describes one module's access: its ids, module name and type, and the full, read and no-access
 * flags.
 */
using WebDeviceManager.Common;

namespace WebDeviceManager.Interface
{
    public interface IPermisson:ICrud
    {
        int Id { get; set; }
        int MasterModuleId { get; set; }
        bool BlFullAccess { get; set;}
        bool BlRead { get; set; }
        bool BlNoAccess { get; set; }
        string ModuleType { get; set; }
        string ModuleName {get;set;}
    }
}
