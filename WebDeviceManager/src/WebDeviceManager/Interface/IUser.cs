/*
 * Carries every input UserDAC reads for a user request. Which properties matter depends entirely
 * on Operation_Name; the others are simply not read. Group and role data hang off ObjUserGroup and
 * ObjUserRole. The save, edit and role operations dereference these, so they must be set for those
 * keys.
 */
using System;
using System.Collections.Generic;
using WebDeviceManager.Common;

namespace WebDeviceManager.Interface
{
    public interface IUser:ICrud
    {

        #region Properties

        int Id { get; set; }
        int SPId { get; set; }
        string UserName { get; set; }
        /// <summary>
        /// Also sent as the second value for CheckUserRecoveryCode.
        /// </summary>
        string Password { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string EmailId { get; set; }
        string ContactNumber { get; set; }
        string MobileNumber { get; set; }
        string IsEnabled { get; set; }
        string Mode { get; set; }
        string PrevEmailId { get; set; }
        string ProfilePic { get; set; }
        string isUserOrUserGroup { get; set; }
        IUserGroup ObjUserGroup { get; set; }
        IUserRole ObjUserRole { get; set; }
        string ThemeName { get; set; }
        int CustomerId { get; set; }
        int SiteId { get; set; }
        int groupid { get; set; }
        bool isAssociation { get; set; }
        string Parameter { get; set; }
        int LoggedInUserID { get; set; }
        bool Is_In_Domain { get; set; }
        /// <summary>
        /// Read by ChkDomainUser and Validate_Domain_Users; DomainName below serves the other
        /// domain-aware keys.
        /// </summary>
        string Domain_Name { get; set; }
        List<int> customerIdList { get; set; }
        string DomainName { get; set; }
        string SessionId { get; set; }
        string ASPState_SessionId { get; set; }
        DateTime Start_Time { get; set; }
        DateTime Stop_Time { get; set; }
        string Destination_Server { get; set; }
        string Type { get; set; }
        string DefaultID { get; set; }
        string GroupList { get; set; }
        string Operation { get; set; }
        #endregion
    }
}
