/*
 * Turns an IUser request into one database call. The caller sets Is_Procedure to PROCEDURE or
 * QUERY and Operation_Name to a known key. It then calls InsertToDatabase, ReadFromDatabase or
 * ReadSingleValueFromDatabase according to the result it wants. For PROCEDURE, setProcParams maps
 * the key to a stored procedure name and an ordered value array; for QUERY, GetQuery builds SQL
 * text from the same key. Each public method passes that name or text to a new DBHelper with its
 * connection string and returns a status string, a DataTable or DataSet, or a scalar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using WebDeviceManager.Interface;
using WebDeviceManager.Common;

namespace WebDeviceManager.DataAccess
{
    /// <summary>
    /// All members are static and each call creates its own DBHelper, so nothing is kept in this
    /// class between calls.
    /// </summary>
    public class UserDAC
    {
        /// <summary>
        /// Insert Method
        /// </summary>
        public static object InsertToDatabase(IUser iobjUser)
        {
            DBHelper objDbHelper = new DBHelper();
            try
            {
                string strResult = string.Empty;
                // A null Is_Procedure compares unequal here instead of throwing, so it ends in the
                // empty-string return.
                if (iobjUser.Is_Procedure == "PROCEDURE")
                {
                    string strPrcoName;
                    // For an unlisted Operation_Name, strPrcoName comes back empty and the array
                    // null, and both are passed on to the helper unchanged.
                    object[] prmValues = setProcParams(iobjUser, out strPrcoName);
                    int intResult = objDbHelper.ExecuteNonQuery(objDbHelper.Get_SqlConnstring(),
                                                           strPrcoName, prmValues);

                    if (intResult > 0)
                    {
                        strResult = "Success";
                    }
                    else
                    {
                        strResult = "NotSuccess";
                    }
                }
                return strResult;
            }
            catch (Exception ex)
            {
                // Failures are not turned into NotSuccess; they reach the caller as exceptions.
                throw ex;
            }
        }

        /// <summary>
        /// Read Datatable
        /// </summary>
        public static object ReadFromDatabase(IUser iobjUser)
        {
            // Both containers start empty so that paths which run no command still have something
            // to return.
            DataTable dtbl = new DataTable();
            DBHelper objDbhelper = new DBHelper();
            DataSet dset = new DataSet();
            try
            {

                if (iobjUser.Is_Procedure.ToUpper() == "PROCEDURE")
                {
                    string strPrcoName;
                    object[] prmValues = setProcParams(iobjUser, out strPrcoName);

                    // The key is tested twice, here and before returning. Both tests must use the
                    // same text, or the DataSet filled here would be dropped in favour of the
                    // empty table.
                    if (iobjUser.Operation_Name == "GeConfigAndToolViewData")
                    {
                        dset = objDbhelper.ExecuteDataset(objDbhelper.Get_SqlConnstring(),
                                                           strPrcoName, prmValues);
                    }
                    else
                    {
                        // Tables[0] assumes the command produced at least one result set; any
                        // later result sets are discarded.
                        dtbl = objDbhelper.ExecuteDataset(objDbhelper.Get_SqlConnstring(),
                                                              strPrcoName, prmValues).Tables[0];
                    }
                }
                else if (iobjUser.Is_Procedure.ToUpper() == "QUERY")
                {
                    // GetQuery returns an empty string for keys it does not list, and that text is
                    // still sent to the helper.
                    string strQueryName = GetQuery(iobjUser);
                    dtbl = objDbhelper.ExecuteDataset(objDbhelper.Get_SqlConnstring(),
                                                        CommandType.Text, strQueryName).Tables[0];
                }
                // A QUERY request under this key also lands here and returns the empty DataSet,
                // because GetQuery has no case for it.
                if (iobjUser.Operation_Name == "GeConfigAndToolViewData")
                {
                    return dset;
                }
                return dtbl;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Read Executescalar
        /// </summary>
        public static object ReadSingleValueFromDatabase(IUser iobjUser)
        {
            // The placeholder is a bare non-null object, and it is what comes back when
            // Is_Procedure is neither mode.
            object strResult = new object();
            DBHelper objDbhelper = new DBHelper();
            try
            {
                if (iobjUser.Is_Procedure.ToUpper() == "PROCEDURE")
                {
                    string strPrcoName;
                    object[] prmValues = setProcParams(iobjUser, out strPrcoName);
                    strResult = objDbhelper.ExecuteScalar(objDbhelper.Get_SqlConnstring(),
                                                            strPrcoName, prmValues);
                }
                else if (iobjUser.Is_Procedure.ToUpper() == "QUERY")
                {
                    string strQueryName = GetQuery(iobjUser);
                    strResult = objDbhelper.ExecuteScalar(objDbhelper.Get_SqlConnstring(), CommandType.Text,
                                 strQueryName);
                }
                // Holds the helper's scalar; if the command returned no rows, that is whatever the
                // helper produces for that case.
                return strResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal
        /// </summary>
        private static string EscapeSqlLiteral(string strValue)
        {
            if (strValue == null)
            {
                return null;
            }
            return strValue.Replace("'", "''");
        }

        /// <summary>
        /// Method that returns the query
        /// </summary>
        private static string GetQuery(IUser iobjUser)
        {
            string strQuery = string.Empty;
            // A null Operation_Name throws NullReferenceException at Trim before any text is
            // built.
            switch (iobjUser.Operation_Name.Trim())
            {
                case "GetSP_ID":
                    strQuery = "select SP_Id from WebRAM_SP_User where User_Id='" + iobjUser.SPId + "'";
                    break;
                case "listOSNames":
                    // Every XP inside OSName is shown as Windows in the result, and only rows
                    // whose Binding equals 'True' are listed.
                    strQuery = "Select Replace(OSName,'XP','Windows') as OSName from RAM_OS_Binding_Details Where Binding='True'";
                    break;
                case "Get_Users":
                    // Lists users linked to this SPId through webram_sp_user whose usertype is
                    // null, sorted by name.
                    strQuery = "select wru.id,wru.UserName from webram_user wru,webram_sp_user wrsu where wrsu.user_id=wru.id and wru.usertype is null and wrsu.sp_id='" + iobjUser.SPId + "' order by wru.UserName";
                    break;
                case "Get_Customer":
                    // Both the user Id and the SPId must match the link row, so the same customer
                    // linked under another SPId is left out.
                    strQuery = "select wrc.id,wrc.customer_name from webram_customer wrc,webram_user_customer wruc where wrc.id=wruc.custid and wruc.userid='" + iobjUser.Id + "' and wruc.spid='" + iobjUser.SPId + "' order by wrc.customer_name";
                    break;
                case "Update_EmailID":
                    // The new row gets the server clock through getdate() and a fixed Type of 'A';
                    // FirstName fills the Name column.
                    strQuery = "INSERT INTO Email_ContactMaster(Email_Id,Name,Type,CreatedDateTime) VALUES ('" + EscapeSqlLiteral(iobjUser.EmailId) + "','" + EscapeSqlLiteral(iobjUser.FirstName) + "','A',getdate())";
                    break;
                case "GetUserID":
                    // The N prefix makes the user name a Unicode literal. ISNULL turns a null
                    // Domain_name column into '', so an empty or null DomainName (e.g. user admin
                    // with no domain) matches rows stored without a domain.
                    strQuery = "Select id from WebRAM_User where UserName=N'" + EscapeSqlLiteral(iobjUser.UserName) + "' and ISNULL(Domain_name,'')='" + EscapeSqlLiteral(iobjUser.DomainName) + "'";
                    break;
                case "ChkDomainUser":
                    // Reads Domain_Name, not DomainName, and returns Is_In_Domain as text; a null
                    // flag comes back as the string False rather than DBNull.
                    strQuery = "select convert(varchar(10),isnull(Is_In_Domain,'False')) from WebRAM_User where UserName = '" + EscapeSqlLiteral(iobjUser.UserName) + "' and isnull(Domain_name,'') = '" + EscapeSqlLiteral(iobjUser.Domain_Name) + "'";
                    break;
                case "getAllGroups":
                    // Rows with a null Parent_ID are left out.
                    strQuery = "select * from Server_Tree_Group where Parent_ID is not null";
                    break;
                case "getAlreadyAssignAssociation":
                    // Joins groups to this user's associations on Group_ID = Groupid and then
                    // filters by user, customer and site. The appended filter starts with 'and',
                    // so it relies on the trailing space that ends the first part.
                    strQuery = "select * from Server_Tree_Group S,WebRAM_User_Group_Association G " +
                        " where S.Group_ID=G.Groupid ";
                    strQuery = strQuery + "and G.Userid='" + iobjUser.Id + "' and G.Custid='" + iobjUser.CustomerId + "' and G.Siteid='" + iobjUser.SiteId + "' ";
                    break;
            }
            return strQuery;
        }

        /// <summary>
        /// Method that returns the Procedure Parameters
        /// </summary>
        private static object[] setProcParams(IUser iobjUser, out string strPrcoName)
        {
            List<object> objLstParams = new List<object>();
            // A null Operation_Name throws NullReferenceException at Trim before any name is
            // assigned.
            switch (iobjUser.Operation_Name.Trim())
            {
                // Sends the same values as GetGroupAssociationForUser, but led by Operation and
                // without the user Id.
                case "GetGroupAssociation":
                    strPrcoName = "USP_GetGroupAssociation_Tree";
                    objLstParams.Add(iobjUser.Operation);
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.groupid);
                    break;
                case "GetGroupAssociationForUser":
                    strPrcoName = "USP_GetGroupAssociation_TreeForUSer";
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.groupid);
                    objLstParams.Add(iobjUser.Id);
                    break;
                // Sends only SPId, so the list is scoped to that SPId alone.
                case "GetUserList":
                    strPrcoName = "USP_GetUserList";
                    objLstParams.Add(iobjUser.SPId);
                    break;
                // Sends eighteen values ending with Id. ObjUserGroup must be set, or reading its
                // Id throws NullReferenceException while the array is built.
                case "UserDetails_Save":
                    strPrcoName = "USP_WebRAM_prcInsertUser";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    objLstParams.Add(iobjUser.FirstName);
                    objLstParams.Add(iobjUser.MiddleName);
                    objLstParams.Add(iobjUser.LastName);
                    objLstParams.Add(iobjUser.EmailId);
                    objLstParams.Add(iobjUser.ContactNumber);
                    objLstParams.Add(iobjUser.MobileNumber);
                    objLstParams.Add(iobjUser.IsEnabled);
                    objLstParams.Add(iobjUser.ObjUserGroup.Id);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.isUserOrUserGroup);
                    objLstParams.Add(iobjUser.ProfilePic);
                    objLstParams.Add(iobjUser.GroupList);
                    objLstParams.Add(iobjUser.Operation);
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "GetUser_Edit":
                    strPrcoName = "USP_WebRAM_prcGetUserbasedOnID";
                    objLstParams.Add(iobjUser.Id);
                    break;
                // Matches UserDetails_Save through SiteId, then adds a constant true and
                // DomainName before Id, for twenty values in all.
                case "UserDetails_Save_ADFS":
                    strPrcoName = "USP_WebRAM_prcInsertUser_ADFS";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    objLstParams.Add(iobjUser.FirstName);
                    objLstParams.Add(iobjUser.MiddleName);
                    objLstParams.Add(iobjUser.LastName);
                    objLstParams.Add(iobjUser.EmailId);
                    objLstParams.Add(iobjUser.ContactNumber);
                    objLstParams.Add(iobjUser.MobileNumber);
                    objLstParams.Add(iobjUser.IsEnabled);
                    objLstParams.Add(iobjUser.ObjUserGroup.Id);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.isUserOrUserGroup);
                    objLstParams.Add(iobjUser.ProfilePic);
                    objLstParams.Add(iobjUser.GroupList);
                    objLstParams.Add(iobjUser.Operation);
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(true);
                    objLstParams.Add(iobjUser.DomainName);
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "GetUser_View":
                    strPrcoName = "USP_ViewUserDetails";
                    objLstParams.Add(iobjUser.Id);
                    break;
                // Sends twelve values and stops after isUserOrUserGroup, with no ProfilePic,
                // GroupList, customer or site.
                case "User_Save":
                    //for insert
                    strPrcoName = "WebRAM_prcInsertUser";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    objLstParams.Add(iobjUser.FirstName);
                    objLstParams.Add(iobjUser.MiddleName);
                    objLstParams.Add(iobjUser.LastName);
                    objLstParams.Add(iobjUser.EmailId);
                    objLstParams.Add(iobjUser.ContactNumber);
                    objLstParams.Add(iobjUser.MobileNumber);
                    objLstParams.Add(iobjUser.IsEnabled);
                    objLstParams.Add(iobjUser.ObjUserGroup.Id);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.isUserOrUserGroup);
                    break;
                // The constant true and DomainName sit between SPId and isUserOrUserGroup, so
                // isUserOrUserGroup is the fourteenth value here, not the twelfth as in User_Save.
                case "User_Save_New":
                    //for insert
                    strPrcoName = "Prc_Insert_User_ADS";

                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    objLstParams.Add(iobjUser.FirstName);
                    objLstParams.Add(iobjUser.MiddleName);
                    objLstParams.Add(iobjUser.LastName);
                    objLstParams.Add(iobjUser.EmailId);
                    objLstParams.Add(iobjUser.ContactNumber);
                    objLstParams.Add(iobjUser.MobileNumber);
                    objLstParams.Add(iobjUser.IsEnabled);
                    objLstParams.Add(iobjUser.ObjUserGroup.Id);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(true);
                    objLstParams.Add(iobjUser.DomainName);
                    objLstParams.Add(iobjUser.isUserOrUserGroup);
                    break;
                // Same as User_Save_New, but with Type inserted before isUserOrUserGroup, which
                // moves to fifteenth place.
                case "User_Save_New_Type":
                    //for insert
                    strPrcoName = "Prc_Insert_User_ADS_New";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    objLstParams.Add(iobjUser.FirstName);
                    objLstParams.Add(iobjUser.MiddleName);
                    objLstParams.Add(iobjUser.LastName);
                    objLstParams.Add(iobjUser.EmailId);
                    objLstParams.Add(iobjUser.ContactNumber);
                    objLstParams.Add(iobjUser.MobileNumber);
                    objLstParams.Add(iobjUser.IsEnabled);
                    objLstParams.Add(iobjUser.ObjUserGroup.Id);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(true);
                    objLstParams.Add(iobjUser.DomainName);
                    objLstParams.Add(iobjUser.Type);
                    objLstParams.Add(iobjUser.isUserOrUserGroup);
                    break;
                // User_Load, User_Search and Check_User call one procedure with a three-value
                // layout. The key itself goes second, so it is the only difference between search
                // and check, and User_Load sends null in place of a user name.
                case "User_Load":
                    strPrcoName = "WebRAM_prcGetUsersTest";
                    objLstParams.Add(null);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SPId);
                    break;
                case "User_Search":
                    //for search
                    strPrcoName = "WebRAM_prcGetUsersTest";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SPId);
                    break;
                case "Check_User":
                    strPrcoName = "WebRAM_prcGetUsersTest";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SPId);
                    break;
                // Check_User_ADS and Check_User_ADS_Group differ only in the key sent as the
                // second value.
                case "Check_User_ADS":
                    strPrcoName = "PRC_Get_ADS_User";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.DomainName);
                    break;
                case "Check_User_ADS_Group":
                    strPrcoName = "PRC_Get_ADS_User";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.DomainName);
                    break;
                // User_Edit and GetUser_Edit both send only the Id, to two different procedures.
                case "User_Edit":
                    //for edit
                    strPrcoName = "WebRAM_prcGetUserbasedOnID";
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "ContactExists":
                    strPrcoName = "WebRAM_prcCheckEmailExist";
                    objLstParams.Add(iobjUser.EmailId);
                    break;
                case "UserRecoveryCodeDetails":
                    strPrcoName = "sp_Get_UserRecoveryDetails";
                    objLstParams.Add(iobjUser.EmailId);
                    break;
                // Password fills the second slot of a lookup by user name and code.
                case "CheckUserRecoveryCode":
                    strPrcoName = "sp_Get_UserRecoveryDetails_ByUserNameAndRCode";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    break;
                // Unlike the save cases, this sends no Password or SPId, and PrevEmailId goes last
                // after the group Id.
                case "User_Edit_Save":
                    strPrcoName = "WeRAM_prcEditUser";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.FirstName);
                    objLstParams.Add(iobjUser.MiddleName);
                    objLstParams.Add(iobjUser.LastName);
                    objLstParams.Add(iobjUser.EmailId);
                    objLstParams.Add(iobjUser.ContactNumber);
                    objLstParams.Add(iobjUser.MobileNumber);
                    objLstParams.Add(iobjUser.IsEnabled);
                    objLstParams.Add(iobjUser.ObjUserGroup.Id);
                    objLstParams.Add(iobjUser.PrevEmailId);
                    break;
                // Shares its procedure with UserRole_User_Delete. Here the third value is null and
                // PrevEmailId is a fourth; the role case sends the role Id third and no fourth
                // value.
                case "User_Delete":
                    strPrcoName = "WebRAM_prcDeleteUserwithGroup";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(null);
                    objLstParams.Add(iobjUser.PrevEmailId);
                    break;
                case "UserRole_Save":
                    strPrcoName = "WebRAM_prcUserRoleUserSaveEdit";
                    objLstParams.Add(iobjUser.Id);
                    // ObjUserRole must be set, or reading its Id throws NullReferenceException.
                    objLstParams.Add(iobjUser.ObjUserRole.Id);
                    break;
                case "Get_User_Id":
                    strPrcoName = "WebRAM_prcGetUserId";
                    objLstParams.Add(iobjUser.UserName);
                    break;
                case "Get_User_Name":
                    strPrcoName = "WebRAM_prcGetUserDetails";
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "Get_User_Roles_For_Edit":
                    strPrcoName = "WebRAM_prcGetUserRoles";
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.Id);
                    // Sends the role name, so ObjUserRole must be non-null for this key as well.
                    objLstParams.Add(iobjUser.ObjUserRole.RoleName);
                    break;
                case "UserRole_User_Delete":
                    strPrcoName = "WebRAM_prcDeleteUserwithGroup";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.ObjUserRole.Id);
                    break;
                case "Validate_User":
                    strPrcoName = "WebRAM_prcValidateUser";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    break;
                case "logged_User":
                    strPrcoName = "WebRAM_logged_User";
                    objLstParams.Add(iobjUser.Id);
                    break;
                // Change_Password and Get_Old_Password send identical values to one procedure;
                // only the key in the third slot tells them apart.
                case "Change_Password":
                    strPrcoName = "WebRAM_prcChangePassword";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    objLstParams.Add(iobjUser.Operation_Name);
                    break;
                case "Get_Old_Password":
                    strPrcoName = "WebRAM_prcChangePassword";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    objLstParams.Add(iobjUser.Operation_Name);
                    break;
                case "InsertCustomerSitesForUser":
                    strPrcoName = "WebRAM_prcInsertCustomerSitesForUser";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.SPId);
                    break;
                case "GetSiteOfUser":
                    strPrcoName = "WebRAM_prcGetSiteOfUser";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.SPId);
                    break;
                // Four keys reach WebRAM_prcgetCustomerOfUser with the same six-value layout and
                // the key in fourth place. All but listUsersCustomer send 0 as the last value,
                // where listUsersCustomer sends the user Id.
                case "GetCustomerSitesOfUser":
                    strPrcoName = "WebRAM_prcgetCustomerOfUser";
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(0);
                    break;
                case "DeleteCustomerSitesOfUser":
                    strPrcoName = "WebRAM_prcgetCustomerOfUser";
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(0);
                    break;
                case "GetCustomersOfUser":
                    strPrcoName = "WebRAM_prcgetCustomerOfUser";
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(0);
                    break;
                // Sends its own key as a literal, then five zero values, then the user Id in
                // seventh place.
                case "Chk_User":
                    strPrcoName = "WebRAM_prcCheckForDelete";
                    objLstParams.Add("Chk_User");
                    objLstParams.Add(0);
                    objLstParams.Add(0);
                    objLstParams.Add(0);
                    objLstParams.Add(0);
                    objLstParams.Add(0);
                    objLstParams.Add(iobjUser.Id);
                    break;
                // SPId comes first here, unlike the customer-site lookups, where CustomerId leads.
                case "DisassociationUserCustomer":
                    strPrcoName = "WebRAM_prcDisassociationUserCustomer";
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.CustomerId);
                    break;
                case "listUsersCustomer":
                    strPrcoName = "WebRAM_prcgetCustomerOfUser";
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Operation_Name);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "GetUserPermissions":
                    strPrcoName = "WEBRAM_prcGetUserRights";
                    objLstParams.Add(iobjUser.Id);
                    break;
                // Sends no values, so the method returns null, and ReadFromDatabase keeps the
                // whole DataSet for this key.
                case "GeConfigAndToolViewData":
                    strPrcoName = "prc_GetConfigAndToolsViewForLoad";
                    break;
                case "SaveTheme":
                    strPrcoName = "WebRAM_prcSaveUserwiseTheme";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.ThemeName);
                    break;
                case "Get_Domain_list":
                    strPrcoName = "Prc_Get_Domain_List";
                    break;
                case "Validate_Domain_Users":
                    strPrcoName = "PRC_Validate_Domain_Users";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Domain_Name);
                    break;
                // Start_Time is a DateTime and can never be null; an unset value is sent as
                // DateTime.MinValue.
                case "Inser_LoggedInUser_Details":
                    strPrcoName = "prcInserLoggedInUserDetails";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.ASPState_SessionId);
                    objLstParams.Add(iobjUser.SessionId);
                    objLstParams.Add(iobjUser.Start_Time);
                    objLstParams.Add(iobjUser.Destination_Server);
                    objLstParams.Add(iobjUser.Type);
                    break;
                // Mode goes first here but last in Get_CustomerList_GroupAsso. Stop_Time, like
                // Start_Time, sends DateTime.MinValue when unset.
                case "prcInsertSessionStatus":
                    strPrcoName = "prcInsertSessionStatus";
                    objLstParams.Add(iobjUser.Mode);
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.ASPState_SessionId);
                    objLstParams.Add(iobjUser.SessionId);
                    objLstParams.Add(iobjUser.Stop_Time);
                    objLstParams.Add(iobjUser.Type);
                    break;
                case "Update_LoggedInUser_Details":
                    strPrcoName = "prcUpdateLoggedInUserDetails";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.ASPState_SessionId);
                    objLstParams.Add(iobjUser.SessionId);
                    objLstParams.Add(iobjUser.Stop_Time);
                    objLstParams.Add(iobjUser.Type);
                    break;
                case "Update_LoggedInUserGroupDetails":
                    strPrcoName = "prcUpdateLoggedInUserGroupDetails";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.ASPState_SessionId);
                    objLstParams.Add(iobjUser.SessionId);
                    objLstParams.Add(iobjUser.Type);
                    break;
                case "GetCurrentLoggedInUsers":
                    strPrcoName = "prc_GetCurrentLoggedInUsers";
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "ClearOtherSessionOfUser":
                    strPrcoName = "prc_ClearOtherSessionOfUser";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.Type);
                    objLstParams.Add(iobjUser.ASPState_SessionId);
                    break;
                case "Get_CustomerList_GroupAsso":
                    strPrcoName = "prc_getCust_Site_GroupForUser";
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.Mode);
                    break;
                // isAssociation is a bool, so an unset value sends false.
                case "Save_Group_Association":
                    strPrcoName = "prc_SaveGroupAssociation";
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.groupid);
                    objLstParams.Add(iobjUser.isAssociation);
                    break;
                case "LoadLoggedinUser":
                    strPrcoName = "prcSelectLoggedInUserDetails";
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "DeleteuserSession":
                    strPrcoName = "prcDeleteLoggedInUserSession";
                    objLstParams.Add(iobjUser.UserName);
                    break;
                case "GetUserDetailsByUserName":
                    strPrcoName = "sp_Get_UserDetailsByUserName";
                    objLstParams.Add(iobjUser.UserName);
                    break;
                case "UpdateUserPassword":
                    strPrcoName = "sp_UpdateUserPassword";
                    objLstParams.Add(iobjUser.UserName);
                    objLstParams.Add(iobjUser.Password);
                    break;
                case "GetDefaultMacAddress":
                    strPrcoName = "GetDefaultMacAddress";
                    break;
                case "getAlreadyAssignUserRoleAssociation":
                    strPrcoName = "sp_getAlreadyAssignUserRoleAssociation";
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "getUserRoleIdbyUserGroupId":
                    strPrcoName = "sp_getUserRoleIdbyUserGroupId";
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "SumUp_UserRoleGroupAssociation":
                    strPrcoName = "sp_SumUp_UserRoleGroupAssociation";
                    objLstParams.Add(iobjUser.groupid);
                    break;
                case "getCurrentGroupIdentity":
                    strPrcoName = "sp_getCurrentGroupIdentity";
                    break;
                // Sends no user Id; DefaultID, a string, goes last.
                case "Save_Group_Association_FromUserRole":
                    strPrcoName = "sp_insertUpdateGroupAssocationFromUserRole";
                    objLstParams.Add(iobjUser.SPId);
                    objLstParams.Add(iobjUser.CustomerId);
                    objLstParams.Add(iobjUser.SiteId);
                    objLstParams.Add(iobjUser.groupid);
                    objLstParams.Add(iobjUser.isAssociation);
                    objLstParams.Add(iobjUser.DefaultID);
                    break;
                case "getUsersByUserRoleID":
                    strPrcoName = "sp_getUsersByUserRoleID";
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "Save_UserRole_Group_Association":
                    strPrcoName = "sp_SaveUserRoleGroupAssociation";
                    objLstParams.Add(iobjUser.Id);
                    objLstParams.Add(iobjUser.groupid);
                    objLstParams.Add(iobjUser.isAssociation);
                    break;
                case "ListCompanyDetails":
                    strPrcoName = "Prc_CompanyDetails";
                    objLstParams.Add(iobjUser.Id);
                    break;
                case "Activate_User":
                    strPrcoName = "WebRAM_prcActivateUserwithGroup";
                    objLstParams.Add(iobjUser.Id);
                    break;
                // Unknown keys leave the name empty and the list empty, so the caller receives an
                // empty name and a null array.
                default:
                    strPrcoName = "";
                    break;
            }
            // Copies the list into an array of the same length, e.g. GetUserList yields a
            // one-element array holding SPId. An empty list returns null, which every caller
            // passes on as it is.
            if (objLstParams.Count > 0)
            {
                object[] objParameters = new object[objLstParams.Count];
                for (int i = 0; i < objLstParams.Count; i++)
                {
                    objParameters[i] = objLstParams[i];
                }
                return objParameters;
            }
            return null;
        }
    }
}
