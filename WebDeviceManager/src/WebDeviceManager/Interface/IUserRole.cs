/*
 * A role with its description, module lists and permission object; UserDAC reads only Id and
 * RoleName, through IUser.ObjUserRole.
 */
using WebDeviceManager.Common;

namespace WebDeviceManager.Interface
{
    public interface IUserRole:ICrud
    {
        #region Properties
        
        int Id { get; set; }
        int SPId { get; set; }
        string RoleName { get; set; }
        string RoleDescription { get; set; }
        string ModuleList { get; set; }
        string Operation { get; set; }
        bool BlGroup { get; set; }
        bool IsDomain { get; set; }
        string Langauge { get; set; }

        #region used in editing user role form. 
        /// <summary>
        /// These strings are kept apart from ModuleList. UserDAC reads none of them, so changing
        /// them does not affect the user data calls there.
        /// </summary>
        string RemoveModuleList { get; set; }
        string ModuleListXP {get;set;}
        string ModuleListLX { get; set; }
        string ModuleListCE { get; set; }
        string ModuleListApp { get; set; }
        string ModuleListUM { get; set; }
        string ModuleListReport { get; set; }
        string ModuleListDS { get; set; }

        #endregion used in editing user role form
        IPermisson ObjPermission { get; set; }

        #endregion

    }
}
