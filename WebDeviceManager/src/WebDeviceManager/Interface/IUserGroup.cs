/*
 * A user group with Id, SPId, GroupName, GroupList, RoleName, Operation and a role object; UserDAC
 * reads only its Id, through IUser.ObjUserGroup.
 */
using WebDeviceManager.Common;

namespace WebDeviceManager.Interface
{
    public interface IUserGroup:ICrud
    {
        #region Properties

        int Id { get; set; }
        int SPId { get; set; }
        string GroupName { get; set; }
        string GroupList { get; set; }
        string RoleName { get; set; }
        string Operation { get; set; }
        IUserRole ObjUserRole { get; set; }

        #endregion
    }
}
