/*
 * Holds one user's profile, login, session, domain and grouping values as plain properties, and
 * exposes them to the user data-access layer through the CRUD interface. The CRUD methods pass the
 * whole object to UserDAC, which reads whichever properties it needs. Callers fill the relevant
 * properties first and then call an insert, read or single-value method. The object keeps no
 * validation or cross-field rules, so any combination of values is passed through as set.
 */
using WebDeviceManager.Interface;
using WebDeviceManager.DataAccess;
using WebDeviceManager.Common;
using System.Collections.Generic;
using System;

namespace WebDeviceManager.Business
{
    /// <summary>
    /// Implements both the user and the generic CRUD contracts, so it can be handled through either
    /// interface.
    /// </summary>
    public class clsUser : IUser, ICrud
    {
        #region Private Variable Declaration

        /// <summary>
        /// Backing fields with no logic of their own; each one is read and written only through its
        /// matching property.
        /// </summary>
        private int _Id;
        private string _UserName;
        private int _SPId;
        private int _groupid;
        private bool _isAssociation;
        private string _isUserOrUserGroup;
        private string _FirstName;
        private string _Password;
        private string _Mode;
        private string _MiddleName;
        private string _LastName;
        private string _EmailId;
        private string _PrevEmailId;
        private string _ProfilePic;
        private string _Operation;
        private string _ContactNumber;
        private string _MobileNumber;
        private string _IsEnabled;
        /// <summary>
        /// Group and role are held as interfaces, so any implementation can be attached; both stay
        /// null unless assigned.
        /// </summary>
        private IUserGroup _ObjUserGroup;
        private IUserRole _ObjUserRole;
        private int _CustomerId;
        private int _SiteId;
        private string _Parameter;
        /// <summary>
        /// Starts at 0, which is the value sent onward when no logged-in user has been set.
        /// </summary>
        private int iLoggedInUserID = 0;
        private string _Operation_Name;
        private string _Is_Procedure;
        private string _OS_Type;
        private string strThemeName;
        private string _Domain_Name;
        private bool _Is_In_Domain;
        private string _DomainName;
        /// <summary>
        /// Null until assigned; no property creates an empty list.
        /// </summary>
        private List<int> _customerIdList;

        /// <summary>
        /// Session and connection-tracking values; the two DateTime fields default to
        /// DateTime.MinValue when unset.
        /// </summary>
        private string _SessionId;
        private string _ASPState_SessionId;
        private string _Destination_Server;
        private string _Type;
        private DateTime _Start_Time;
        private DateTime _Stop_Time;

        private string _DefaultID;
        private string _GroupList;

        #endregion

        #region Public Variable Declaration

        /// <summary>
        /// Every property is a direct pass-through to its field, with no trimming, null checks or
        /// change tracking.
        /// </summary>
        public int Id { get { return _Id; } set { _Id = value; } }
        public int SPId { get { return _SPId; } set { _SPId = value; } }
        public int groupid { get { return _groupid; } set { _groupid = value; } }

        public bool isAssociation { get { return _isAssociation; } set { _isAssociation = value; } }
        public string isUserOrUserGroup { get { return _isUserOrUserGroup; } set { _isUserOrUserGroup = value; } }

        public string UserName { get { return _UserName; } set { _UserName = value; } }
        public string Password { get { return _Password; } set { _Password = value; } }
        public string Mode { get { return _Mode; } set { _Mode = value; } }
        public string FirstName { get { return _FirstName; } set { _FirstName = value; } }
        public string MiddleName { get { return _MiddleName; } set { _MiddleName = value; } }
        public string LastName { get { return _LastName; } set { _LastName = value; } }
        public string EmailId { get { return _EmailId; } set { _EmailId = value; } }
        public string PrevEmailId { get { return _PrevEmailId; } set { _PrevEmailId = value; } }
        public string ProfilePic { get { return _ProfilePic; } set { _ProfilePic = value; } }
        public string Operation { get { return _Operation; } set { _Operation = value; } }
        public string ContactNumber { get { return _ContactNumber; } set { _ContactNumber = value; } }
        public string MobileNumber { get { return _MobileNumber; } set { _MobileNumber = value; } }
        public string IsEnabled { get { return _IsEnabled; } set { _IsEnabled = value; } }

        public IUserGroup ObjUserGroup { get { return _ObjUserGroup; } set { _ObjUserGroup = value; } }
        public IUserRole ObjUserRole { get { return _ObjUserRole; } set { _ObjUserRole = value; } }
        public int CustomerId { get { return _CustomerId; } set { _CustomerId = value; } }
        public int SiteId { get { return _SiteId; } set { _SiteId = value; } }

        public string Parameter { get { return _Parameter; } set { _Parameter = value; } }

        public int LoggedInUserID { get { return iLoggedInUserID; } set { iLoggedInUserID = value; } }

        public string Operation_Name { get { return _Operation_Name; } set { _Operation_Name = value; } }
        public string Is_Procedure { get { return _Is_Procedure; } set { _Is_Procedure = value; } }
        public string OS_Type { get { return _OS_Type; } set { _OS_Type = value; } }
        public string ThemeName { get { return strThemeName; } set { strThemeName = value; } }
        public string Domain_Name { get { return _Domain_Name; } set { _Domain_Name = value; } }
        public bool Is_In_Domain { get { return _Is_In_Domain; } set { _Is_In_Domain = value; } }

        public string DomainName { get { return _DomainName; } set { _DomainName = value; } }
        /// <summary>
        /// Handing out the list gives callers the same instance, so changes they make to it are
        /// seen by this object.
        /// </summary>
        public List<int> customerIdList { get { return _customerIdList; } set { _customerIdList = value; } }

        public string SessionId { get { return _SessionId; } set { _SessionId = value; } }
        public string ASPState_SessionId { get { return _ASPState_SessionId; } set { _ASPState_SessionId = value; } }
        public string Destination_Server { get { return _Destination_Server; } set { _Destination_Server = value; } }
        public string Type { get { return _Type; } set { _Type = value; } }
        public DateTime Start_Time { get { return _Start_Time; } set { _Start_Time = value; } }
        public DateTime Stop_Time { get { return _Stop_Time; } set { _Stop_Time = value; } }

        public string DefaultID { get { return _DefaultID; } set { _DefaultID = value; } }
        public string GroupList { get { return _GroupList; } set { _GroupList = value; } }

        #endregion


        #region ICrud Members

        /// <summary>
        /// Hands this object to UserDAC for the insert and returns whatever it produces.
        /// </summary>
        public object InsertToDatabase()
        {
            try
            {
                return UserDAC.InsertToDatabase(this);
            }
            catch (Exception ex)
            {
                // Exceptions from the data layer are rethrown to the caller rather than handled
                // here.
                throw ex;
            }
        }

        public object UpdateToDatabase()
        {
            try
            {
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The read uses whatever properties are currently set on this object as its inputs.
        /// </summary>
        public object ReadFromDatabase()
        {
            try
            {
                return UserDAC.ReadFromDatabase(this);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public object DeleteFromDatabase()
        {
            try
            {
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the single value that UserDAC.ReadSingleValueFromDatabase yields for this
        /// object's current property values.
        /// </summary>
        public object ReadSingleValueFromDatabase()
        {
            try
            {
                return UserDAC.ReadSingleValueFromDatabase(this);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
       

        #endregion


    }
}
