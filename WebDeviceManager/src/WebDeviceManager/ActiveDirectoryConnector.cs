/*
 * Authenticates users by binding to a directory server with their own credentials and searching
 * for their person-user object by sAMAccountName. It then reports the account state, the mail
 * address or the group names, and it also lists domains, domain users and one user's contact
 * fields. Each user lookup first turns the word and in a filter template into &, then replaces a
 * placeholder with the account name passed through EscapeLdapFilterValue. No state is shared
 * between calls, so they may run in any order. Depending on the method, a failure becomes an
 * exception with a user-facing message, a $-separated status string, or a logged empty result.
 */
namespace WebDeviceManager
{
    using global::Common;
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;
    using System.Linq;

    public static class ActiveDirectoryConnector
    {
        /// <summary>
        /// Defines the count
        /// </summary>
        private static int count = 0;

        /// <summary>
        /// Escapes a value so that it can be placed safely inside an LDAP search filter.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty input is returned unchanged, so the caller gets back exactly what it
            // passed.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            System.Text.StringBuilder escaped = new System.Text.StringBuilder();
            foreach (char c in value)
            {
                // Each character that has meaning inside a filter value becomes a backslash
                // followed by its two hex digits, so a*b(c) becomes a\2ab\28c\29 and cannot add a
                // wildcard or close the filter early. The backslash itself is escaped too;
                // otherwise an input that already contains \2a would be read by the server as an
                // escaped asterisk. All other characters are copied as they are.
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Check the user login status on the specified active directory path.
        /// </summary>
        /// <param name="userName">User name for active directory.</param>
        /// <param name="password">User password for active directory.</param>
        /// <param name="ServerName">ipaddress/dbname</param>
        /// <returns>Success/failure.</returns>
        public static bool IsUserLoggedIn(string userName, string password, string ServerName)
        {
            try
            {
                int index = userName.IndexOf("@");
                if (index >= 0)
                {
                    userName = userName.Substring(0, index);
                }

                // Creating the entry does not contact the server; the bind with these credentials
                // happens when FindOne runs. That is why wrong passwords and unreachable servers
                // show up as exceptions from that call rather than here.
                DirectoryEntry de = new DirectoryEntry("LDAP://" + ServerName, userName, password);
                DirectorySearcher deSearch = new DirectorySearcher(de);
                // The template writes the word and in place of &, and it is replaced before the
                // account name goes in, so a name such as standby keeps its letters. In the other
                // order it would become st&by. The finished filter reads
                // (&(objectCategory=person)(objectClass=user)(samaccountname=user1)).
                string filterExpression = "(and(objectCategory=person)(objectClass=user)(samaccountname=usertosearch))";
                deSearch.Filter = filterExpression.Replace("and", "&");
                deSearch.Filter = deSearch.Filter.Replace("usertosearch", EscapeLdapFilterValue(userName));
                deSearch.PropertiesToLoad.Add("memberOf");
                deSearch.PropertiesToLoad.Add("userAccountControl");
                // FindOne returns null when the bind succeeded but no matching user exists under
                // ServerName.
                SearchResult result = deSearch.FindOne();
                if (result != null)
                {
                    // userAccountControl is parsed from its first value; if the attribute was not
                    // returned, the indexer throws and one of the handlers below reports the
                    // failure.
                    int uac = Convert.ToInt32(result.Properties["userAccountControl"][0].ToString());
                    // The account counts as inactive only when bit 0x2 is set, and all other bits
                    // are ignored. For example, 512 & 2 is 0, so 512 passes, while 514 & 2 is 2,
                    // so 514 is rejected.
                    if (!Convert.ToBoolean(uac & 0x2))
                    {
                        return true;
                    }
                    else
                    {
                        // This exception and the not-found one below are thrown inside the try, so
                        // the final catch wraps them. Callers therefore see the generic unhandled
                        // message and find this text in InnerException.
                        throw new Exception("User [" + userName + "] is inactive.");
                    }
                }
                else
                {
                    throw new Exception("User [" + userName + "] not found in the specified active directory path.");
                }
            }
            catch (System.DirectoryServices.Protocols.LdapException ldapEx)
            {
                // LDAP error code 49 is reported as bad credentials; every other LdapException
                // code is reported as an unreachable server.
                if (ldapEx.ErrorCode == 49)
                {
                    throw new Exception("Invalid user authentication. Please input a valid user name & password and try again.", ldapEx);
                }
                else
                {
                    throw new Exception("Active directory server not found.", ldapEx);
                }
            }
            catch (System.DirectoryServices.Protocols.DirectoryOperationException directoryOperationEx)
            {
                throw new Exception("Invalid active directory path.", directoryOperationEx);
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException directoryCOMEx)
            {
                // Extended error 8333 is reported as a bad path, and any other directory COM error
                // as bad credentials. This handler must stay above the COMException one:
                // DirectoryServicesCOMException derives from COMException and would otherwise be
                // caught there as a missing server.
                if (directoryCOMEx.ExtendedError == 8333)
                {
                    throw new Exception("Invalid active directory path.", directoryCOMEx);
                }
                else
                {
                    throw new Exception("Invalid user authentication. Please input a valid user name & password and try again.", directoryCOMEx);
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                // Any remaining COM failure is reported as a missing server.
                throw new Exception("Active directory server not found.", comEx);
            }
            catch (ArgumentException argEx)
            {
                // An ArgumentException whose Source is the System.DirectoryServices assembly is
                // reported as a bad filter; any other ArgumentException gets the generic message.
                if (argEx.Source == "System.DirectoryServices")
                {
                    throw new Exception("Invalid search filter expression.", argEx);
                }
                else
                {
                    throw new Exception("Unhandeled exception occured while authenticating user using active directory.", argEx);
                }
            }
            catch (Exception ex)
            {
                // Everything not matched above, including the inactive and not-found exceptions
                // thrown in the try, is wrapped in one generic message with the cause kept as
                // InnerException.
                throw new Exception("Unhandeled exception occured while authenticating user using active directory.", ex);
            }
        }

        /// <summary>
        /// Check the user login status on the specified active directory path.
        /// </summary>
        /// <param name="userName">User name for active directory.</param>
        /// <param name="password">User password for active directory.</param>
        /// <param name="ServerName">ipaddress/dbname</param>
        /// <returns>Mail, user name and status separated by '$'.</returns>
        public static string IsUserAuthorised(string userName, string password, string ServerName)
        {
            try
            {
                if (userName.Contains("\\"))
                {
                    var array = userName.Split('\\');
                    userName = array[1].Trim();
                }
                else if (userName.Contains("@"))
                {
                    var array = userName.Split('@');
                    userName = array[0].Trim();
                }

                // Only mail is loaded and userAccountControl is not read, so unlike IsUserLoggedIn
                // this method returns OK for any account that binds and is found.
                DirectoryEntry de = new DirectoryEntry("LDAP://" + ServerName, userName, password);
                DirectorySearcher deSearch = new DirectorySearcher(de);
                string filterExpression = "(and(objectCategory=person)(objectClass=user)(samaccountname=usertosearch))";
                deSearch.Filter = filterExpression.Replace("and", "&");
                deSearch.Filter = deSearch.Filter.Replace("usertosearch", EscapeLdapFilterValue(userName));
                deSearch.PropertiesToLoad.Add("mail");
                SearchResult result = deSearch.FindOne();
                if (result != null)
                {
                    // The answer is always three $-separated fields: mail, account name and
                    // status. A user without mail yields an empty first field, for example
                    // $user1$OK. Success is signalled only by the literal OK in the third field.
                    if (result.Properties["mail"].Count > 0)
                    {
                        string Email = result.Properties["mail"][0].ToString().Trim() + "$" + userName + "$" + "OK";
                        return Email;
                    }
                    else
                    {
                        string Email = string.Empty + "$" + userName + "$" + "OK";
                        return Email;
                    }

                }
                else
                {
                    // Not found is returned rather than thrown; the third field carries the
                    // message instead of OK.
                    return string.Empty + "$" + userName + "$User [" + userName + "] not found in the specified active directory path.";
                }
            }
            catch (System.DirectoryServices.Protocols.LdapException ldapEx)
            {
                // Every handler returns a string instead of throwing, so failures reach the caller
                // only through the third field. The second field is userName as it stood when the
                // failure happened: already stripped if the search failed, and as passed in if the
                // failure came earlier.
                if (ldapEx.ErrorCode == 49)
                {
                    return string.Empty + "$" + userName + "$Invalid user authentication. Please input a valid user name & password and try again.";
                }
                else
                {
                    return string.Empty + "$" + userName + "$Active directory server not found.";
                }
            }
            catch (System.DirectoryServices.Protocols.DirectoryOperationException directoryOperationEx)
            {
                return string.Empty + "$" + userName + "$Invalid active directory path.";
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException directoryCOMEx)
            {
                // The same mapping as in IsUserLoggedIn applies: 8333 means a bad path, and any
                // other directory COM error means bad credentials. This handler stays above the
                // COMException one because of the type derivation.
                if (directoryCOMEx.ExtendedError == 8333)
                {
                    return string.Empty + "$" + userName + "$Invalid active directory path.";
                }
                else
                {
                    return string.Empty + "$" + userName + "$Invalid user authentication. Please input a valid user name & password and try again.";
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                return string.Empty + "$" + userName + "$Active directory server not found.";
            }
            catch (ArgumentException argEx)
            {
                if (argEx.Source == "System.DirectoryServices")
                {
                    return string.Empty + "$" + userName + "$Invalid search filter expression.";
                }
                else
                {
                    return string.Empty + "$" + userName + "$Unhandeled exception occured while authenticating user using active directory.";
                }
            }
            catch (Exception ex)
            {
                return string.Empty + "$" + userName + "$Unhandeled exception occured while authenticating user using active directory.";
            }
        }

        /// <summary>
        /// Check the user login status on the specified active directory path.
        /// </summary>
        /// <param name="userName">User name for active directory.</param>
        /// <param name="password">User password for active directory.</param>
        /// <returns>Success/failure.</returns>
        public static bool IsUserLoggedIn(string userName, string password, string ServerName, out List<string> strGroups)
        {
            try
            {
                // The list is assigned first so the out parameter is definitely assigned on the
                // success path; when the method throws, the caller gets no list.
                strGroups = new List<string>();

                int index = userName.IndexOf("@");
                if (index >= 0)
                {
                    userName = userName.Substring(0, index);
                }

                DirectoryEntry de = new DirectoryEntry("LDAP://" + ServerName, userName, password);
                DirectorySearcher deSearch = new DirectorySearcher(de);
                string filterExpression = "(and(objectCategory=person)(objectClass=user)(samaccountname=usertosearch))";
                deSearch.Filter = filterExpression.Replace("and", "&");
                deSearch.Filter = deSearch.Filter.Replace("usertosearch", EscapeLdapFilterValue(userName));
                deSearch.PropertiesToLoad.Add("memberOf");
                deSearch.PropertiesToLoad.Add("userAccountControl");
                SearchResult result = deSearch.FindOne();
                if (result != null)
                {
                    int uac = Convert.ToInt32(result.Properties["userAccountControl"][0].ToString());
                    if (!Convert.ToBoolean(uac & 0x2))
                    {
                        // Each memberOf value is a group's distinguished name, and only its first
                        // component is kept. For CN=Sales Team,OU=Groups,DC=corp,DC=local, the
                        // value is lowercased, split on commas to cn=sales team, and stripped of
                        // cn=, giving sales team.
                        int groupCount = result.Properties["memberOf"].Count;
                        for (int i = 0; i < groupCount; i++)
                        {
                            // Lowercasing happens before the cn= removal so the prefix matches
                            // whatever casing the server used. As a result, group names from this
                            // method are always lower case.
                            string inGroup = result.Properties["memberOf"][i].ToString().ToLower();
                            string[] grps = inGroup.Split(',');
                            strGroups.Add(grps[0].Trim().Replace("cn=", string.Empty));
                        }


                        return true;
                    }
                    else
                    {
                        // As in the other overload, this exception and the not-found one are
                        // wrapped by the final catch, and no group list reaches the caller.
                        throw new Exception("User [" + userName + "] is inactive.");
                    }
                }
                else
                {
                    throw new Exception("User [" + userName + "] not found in the specified active directory path.");
                }
            }
            catch (System.DirectoryServices.Protocols.LdapException ldapEx)
            {
                if (ldapEx.ErrorCode == 49)
                {
                    throw new Exception("Invalid user authentication. Please input a valid user name & password and try again.", ldapEx);
                }
                else
                {
                    throw new Exception("Active directory server not found.", ldapEx);
                }
            }
            catch (System.DirectoryServices.Protocols.DirectoryOperationException directoryOperationEx)
            {
                throw new Exception("Invalid active directory path.", directoryOperationEx);
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException directoryCOMEx)
            {
                if (directoryCOMEx.ExtendedError == 8333)
                {
                    throw new Exception("Invalid active directory path.", directoryCOMEx);
                }
                else
                {
                    throw new Exception("Invalid user authentication. Please input a valid user name & password and try again.", directoryCOMEx);
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                throw new Exception("Active directory server not found.", comEx);
            }
            catch (ArgumentException argEx)
            {
                if (argEx.Source == "System.DirectoryServices")
                {
                    throw new Exception("Invalid search filter expression.", argEx);
                }
                else
                {
                    throw new Exception("Unhandeled exception occured while authenticating user using active directory.", argEx);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unhandeled exception occured while authenticating user using active directory.", ex);
            }
        }

        /// <summary>
        /// Gets the new ADS user list.
        /// </summary>
        /// <param name="DomainName">Name of the domain.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        public static List<string> Get_New_ADS_USER_LIST(string DomainName, string username, string password)
        {
            // Returns the sAMAccountName of every person-type user under DomainName, sorted
            // ascending; on any failure it logs the error and returns an empty list.
            try
            {
                List<string> ADS_USER_LIST = new List<string>();
                DirectoryEntry entry = new DirectoryEntry("LDAP://" + DomainName.ToString());
                entry.Username = username.ToString();
                entry.Password = password.ToString();
                DirectorySearcher search = new DirectorySearcher(entry);
                // The filter has no account placeholder, so it matches every person-type user and
                // the result grows with the directory.
                search.Filter = "(&(objectClass=user)(objectCategory=person))";
                // The server is asked to sort by samaccountname, so the list arrives in
                // alphabetical order without sorting in memory. PageSize 4000 makes FindAll fetch
                // results page by page, so a large directory is read beyond a single server reply.
                search.Sort.PropertyName = "samaccountname";
                search.Sort.Direction = System.DirectoryServices.SortDirection.Ascending;
                search.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                search.PageSize = 4000;
                count = count + 1;

                try
                {
                    using SearchResultCollection results = search.FindAll();
                    foreach (SearchResult result in results)
                    {
                        // Each result is opened as its own DirectoryEntry, and samaccountname is
                        // read from that entry rather than from the search result.
                        using DirectoryEntry user = result.GetDirectoryEntry();
                        try
                        {
                            // If a user has no samaccountname, Value is null and ToString throws.
                            // The exception is logged here, then rethrown and logged again by both
                            // outer handlers, so the whole list is dropped for an empty one rather
                            // than returned in part.
                            ADS_USER_LIST.Add((user.Properties["samaccountname"].Value.ToString()));
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog(ex.ToString(), "ActiveDirectoryConnector > Get_New_ADS_USER_LIST");
                            throw;
                        }
                    }
                    return ADS_USER_LIST;
                }
                catch (Exception ex)
                {
                    Log.WriteLog(ex.ToString(), "ActiveDirectoryConnector > Get_New_ADS_USER_LIST");
                    throw;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "ActiveDirectoryConnector > Get_New_ADS_USER_LIST");
                return new List<string>();
            }
        }

        /// <summary>
        /// Example code provided directly from the MSDN Library
        /// http://msdn.microsoft.com/en-us/library/system.directoryservices.directorysearcher.aspx
        /// </summary>
        public static List<string> GetDomainList()
        {
            // Collects the name values of each domain object found by a default searcher. On
            // failure, the error is logged and the names gathered so far are returned, possibly
            // none.
            List<string> domainCollection = new List<string>();
            // Connection to the Root-DSE
            try
            {
                using DirectoryEntry rootDSE = new DirectoryEntry("LDAP://");

                // creates a domain search
                using DirectorySearcher srcDomain = new DirectorySearcher("objectCategory=Domain");

                // apply search
                using SearchResultCollection colDomain = srcDomain.FindAll();

                // collects the Domain names
                foreach (SearchResult objDomain in colDomain)
                {
                    // A searcher built from a filter string alone has no explicit search root, so
                    // it searches the current domain. Each result's name values are added as they
                    // come, duplicates included.
                    ResultPropertyCollection propDomain = objDomain.Properties;
                    foreach (Object name in propDomain["name"])
                    {
                        domainCollection.Add(name.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "ActiveDirectoryConnector > GetDomainList");
            }

            return domainCollection;

        }

        /// <summary>
        /// Finds the child of the partitions container whose path matches domainName and returns
        /// that child's name property, or an empty string when no child matches. Failures before
        /// the enumeration, such as a failed RootDSE read, are not caught and reach the caller.
        /// </summary>
        public static string GetDomainFqdn(string domainName)
        {
            //Search the root DSE for its configuration naming context
            DirectoryEntry directoryObject = new DirectoryEntry("LDAP://RootDSE");
            // configurationNamingContext from RootDSE gives the DN of the configuration partition,
            // which becomes the base of the search below.
            DirectoryEntry partitionsEntry = new DirectoryEntry("LDAP://" + directoryObject.Properties["configurationNamingContext"].Value);
            DirectorySearcher searcher = new DirectorySearcher(partitionsEntry);
            searcher.Filter = "(&(objectClass=crossRefContainer))";
            searcher.PropertiesToLoad.Add("distinguishedName");
            searcher.SearchScope = SearchScope.Subtree;
            // The first crossRefContainer under the configuration partition is the container whose
            // children are enumerated next. If none is found, result is null and the indexing
            // below throws outside the try.
            SearchResult result = searcher.FindOne();

            //Get the real LDAP path to the Partitions container
            string partitionsLocation = (string)result.Properties["distinguishedName"][0];
            string domainFullyQualifiedDomainName = string.Empty;

            //Search the subordinate entries for one whose path matches the
            //domain name. If the entry is found, return its name.
            try
            {
                string ldapPath = "LDAP://" + partitionsLocation;
                DirectoryEntry PartitionRoot = new DirectoryEntry(ldapPath);
                foreach (DirectoryEntry entry in PartitionRoot.Children)
                {
                    // domainName is matched, without case and taken literally, against the first
                    // component of each child's ADsPath (/CN=<domainName>,), so only the child of
                    // that name matches. Match yields an empty string when nothing matches.
                    string path = System.Text.RegularExpressions.Regex.Match(entry.Path.ToString(), "/CN=" + System.Text.RegularExpressions.Regex.Escape(domainName) + ",", System.Text.RegularExpressions.RegexOptions.IgnoreCase).ToString();
                    if (path != "")
                    {
                        // Child names are unique under the partitions container, so at most one
                        // child matches.
                        domainFullyQualifiedDomainName = entry.Properties["name"].Value.ToString();
                    }
                    // Each child is closed and disposed inside the loop, and the partitions entry
                    // is closed after the loop.
                    entry.Close();
                    entry.Dispose();
                }
                PartitionRoot.Close();
                PartitionRoot.Dispose();
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException e)
            {
                // Only directory COM errors during the enumeration are caught here; they are
                // logged, and the name found so far, or an empty string, is returned.
                Log.WriteLog(e.ToString(), "ActiveDirectoryConnector > GetDomainFqdn");
            }

            return domainFullyQualifiedDomainName;
        }

        /// <summary>
        /// Unions the group names that three separate lookups find for the same user. Each lookup
        /// already turns its own failures into an empty list, so one failing source does not hide
        /// the results of the others.
        /// </summary>
        public static List<string> GetDomainUserGroups(string DomainName, string userName, string password)
        {
            try
            {
                var originalGroups = GetDomainUserGroups_Original(DomainName, userName, password);
                var obdavioGroups = GetDomainUserGroups_OBDAVIO(DomainName, userName, password);
                var afGroups = GetDomainUserGroups_AF(DomainName, userName, password);

                // Concat keeps the order Original, OBDAVIO, AF. Distinct then drops repeats
                // case-sensitively and keeps the first occurrence: if all three report Sales, the
                // result holds one Sales, but Sales and sales would both stay.
                var allGroups = originalGroups.Concat(obdavioGroups).Concat(afGroups).ToList();
                var distinctGroups = allGroups.Distinct().ToList();

                return distinctGroups;
            }
            catch (Exception ex)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Looks the user up by identity through the account-management API, binding with the
        /// user's own credentials, and returns the trimmed Name of each group that GetGroups
        /// yields. The PrincipalContext is disposed by the using block.
        /// </summary>
        public static List<string> GetDomainUserGroups_Original(string DomainName, string userName, string password)
        {
            List<string> adUsersGroups = new List<string>();
            try
            {
                using (PrincipalContext pc = new PrincipalContext(ContextType.Domain, DomainName, userName, password))
                {
                    // A user that FindByIdentity cannot resolve gives an empty list. Any exception
                    // does the same, including a group result in the loop that cannot be cast to
                    // GroupPrincipal.
                    UserPrincipal user = UserPrincipal.FindByIdentity(pc, userName);
                    if (user != null)
                    {
                        PrincipalSearchResult<Principal> groups = user.GetGroups();
                        foreach (GroupPrincipal group in groups)
                        {
                            adUsersGroups.Add(group.Name.Trim());
                        }
                    }
                }
                return adUsersGroups;
            }
            catch (Exception ex)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Searches for the user by escaped sAMAccountName and collects the first component of each
        /// memberOf value. No failure propagates: an entry whose memberOf cannot be read is
        /// skipped, and a failed search returns an empty list.
        /// </summary>
        public static List<string> GetDomainUserGroups_OBDAVIO(string DomainName, string username, string password)
        {
            List<string> ADS_OBJECT = new List<string>();
            try
            {
                List<string> strGroups = new List<string>();
                DirectoryEntry entry = new DirectoryEntry("LDAP://" + DomainName.ToString());
                entry.Username = username.ToString();
                entry.Password = password.ToString();
                DirectorySearcher search = new DirectorySearcher(entry);
                search.Filter = "(and(objectCategory=person)(objectClass=user)(samaccountname=usertosearch))".Replace("and", "&");
                search.Filter = search.Filter.Replace("usertosearch", EscapeLdapFilterValue(username));
                search.Sort.PropertyName = "samaccountname";
                search.Sort.Direction = System.DirectoryServices.SortDirection.Ascending;
                search.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                search.PageSize = 4000;
                count = count + 1;

                try
                {
                    using SearchResultCollection results = search.FindAll();
                    foreach (SearchResult result in results)
                    {
                        using DirectoryEntry ent = result.GetDirectoryEntry();
                        try
                        {
                            foreach (var item in ent.Properties["memberOf"])
                            {
                                // Splitting into at most two parts isolates the first component.
                                // CN=Sales,OU=Groups,DC=corp becomes CN=Sales plus the rest, and
                                // removing CN= leaves Sales. The removal is case-sensitive, so a
                                // value written cn=Sales keeps its prefix.
                                var array = item.ToString().Split(new[] { ',' }, 2);
                                strGroups.Add(array[0].Replace("CN=", "").Trim());
                            }
                        }
                        catch (Exception innerEx)
                        {

                        }
                    }
                    // The collected names are assigned only after the whole loop finishes, so an
                    // exception from FindAll or the enumeration returns the still-empty list.
                    ADS_OBJECT = strGroups;
                }
                catch (Exception ex)
                {
                    return ADS_OBJECT;
                }

            }
            catch (Exception ex)
            {
                return ADS_OBJECT;
            }

            return ADS_OBJECT;
        }

        /// <summary>
        /// Reads memberOf straight from the search results instead of opening each entry. No
        /// PropertiesToLoad are set, so the results carry all the attributes the server returns by
        /// default.
        /// </summary>
        public static List<string> GetDomainUserGroups_AF(string DomainName, string UserName, string password)
        {
            try
            {
                DirectoryEntry dirEntry = new DirectoryEntry("LDAP://" + DomainName, UserName, password);
                var searcher = new DirectorySearcher(dirEntry);
                var filterExpression = "(and(objectCategory=person)(objectClass=user)(samaccountname=usertosearch))".Replace("and", "&");

                // The filter contains no format placeholders, so string.Format with an empty
                // argument array returns it unchanged.
                searcher.Filter = string.Format(filterExpression, new object[] { });
                searcher.Filter = searcher.Filter.Replace("usertosearch", EscapeLdapFilterValue(UserName));
                searcher.PageSize = 5000;
                using var results = searcher.FindAll();
                var count = 0;
                var groups = new List<string>();

                foreach (SearchResult result in results)
                {
                    var dAttributes = result.Properties["memberOf"];

                    foreach (var groupName in dAttributes)
                    {
                        // The group name is the text between the first = and the following comma.
                        // Splitting CN=Sales,OU=Groups,DC=corp on = gives CN, Sales,OU, Groups,DC
                        // and corp, and cutting the second piece at its comma gives Sales.
                        groups.Add(groupName.ToString().Split('=')[1].Split(',')[0].Trim());
                        count++;
                    }
                }

                return groups;
            }
            catch (Exception ex)
            {
                // Any failure gives an empty list, including a memberOf value that has no = in it.
                return new List<string>();
            }
        }

        /// <summary>
        /// Gets the new ADS user string.
        /// </summary>
        /// <param name="DomainName">Name of the domain.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>System.String.</returns>
        public static string Get_New_ADS_USER_string(string DomainName, string username, string password)
        {
            // Returns one record for the user whose sAMAccountName equals username: seven fields
            // joined by æ, in the order samaccountname, givenName, initials, sn, mail,
            // telephoneNumber, otherTelephone. No match, or any failure, gives an empty string.
            string strList = string.Empty;
            try
            {
                strList = string.Empty;
                List<string> ADS_GROUP_USER_LIST = new List<string>();
                DirectoryEntry entry = new DirectoryEntry("LDAP://" + DomainName.ToString());
                entry.Username = username.ToString();
                entry.Password = password.ToString();
                DirectorySearcher search = new DirectorySearcher(entry);
                string filterExpression = "(and(objectCategory=person)(objectClass=user)(samaccountname=usertosearch))";
                search.Filter = filterExpression.Replace("and", "&");
                search.Filter = search.Filter.Replace("usertosearch", EscapeLdapFilterValue(username));
                search.Sort.PropertyName = "samaccountname";
                search.Sort.Direction = System.DirectoryServices.SortDirection.Ascending;
                search.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                search.PageSize = 4000;
                count = count + 1;

                try
                {
                    // The return inside the loop means only the first search result is ever used.
                    foreach (SearchResult result in search.FindAll())
                    {
                        DirectoryEntry user = result.GetDirectoryEntry();
                        try
                        {
                            ADS_GROUP_USER_LIST.Add((user.Properties["samaccountname"].Value.ToString()));
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.Append(user.Properties["samaccountname"].Value.ToString());
                            try
                            {
                                // A missing attribute has a null Value, so ToString throws and the
                                // catch appends an empty field. Either way exactly one æ is added,
                                // which keeps every record at six separators. A user with only
                                // givenName G and sn S yields user1æGææSæææ.
                                if (!string.IsNullOrEmpty(user.Properties["givenName"].Value.ToString()))
                                {
                                    var s = user.Properties["givenName"].Value.ToString(); sb.Append("æ" + s);
                                    
                                }
                                else
                                {
                                    sb.Append("æ" + (string.Empty));
                                }
                            }
                            catch (Exception ex)
                            {
                                sb.Append("æ" + (string.Empty));
                            }

                            try
                            {
                                if (!string.IsNullOrEmpty(user.Properties["initials"].Value.ToString()))
                                {
                                    var s = user.Properties["initials"].Value.ToString(); sb.Append("æ" + s);
                                }
                                else
                                {
                                    sb.Append("æ" + (string.Empty));
                                }
                            }
                            catch (Exception ex)
                            {
                                sb.Append("æ" + (string.Empty));
                            }

                            try
                            {
                                if (!string.IsNullOrEmpty(user.Properties["sn"].Value.ToString()))
                                {
                                    var s = user.Properties["sn"].Value.ToString();
                                    sb.Append("æ" + s.Trim());
                                }
                                else
                                {
                                    sb.Append("æ" + (string.Empty));
                                }
                            }
                            catch (Exception ex)
                            {
                                sb.Append("æ" + (string.Empty));
                            }

                            try
                            {
                                if (!string.IsNullOrEmpty(user.Properties["mail"].Value.ToString()))
                                {
                                    var s = user.Properties["mail"].Value.ToString();
                                    sb.Append("æ" + s.Trim());
                                }
                                else
                                {
                                    sb.Append("æ" + (string.Empty));
                                }
                            }
                            catch (Exception ex)
                            {
                                sb.Append("æ" + (string.Empty));
                            }

                            try
                            {
                                if (!string.IsNullOrEmpty(user.Properties["telephoneNumber"].Value.ToString()))
                                {
                                    var s = user.Properties["telephoneNumber"].Value.ToString();
                                    sb.Append("æ" + s.Trim());
                                }
                                else
                                {
                                    sb.Append("æ" + (string.Empty));
                                }
                            }
                            catch (Exception ex)
                            {
                                sb.Append("æ" + (string.Empty));
                            }

                            try
                            {
                                if (!string.IsNullOrEmpty(user.Properties["otherTelephone"].Value.ToString()))
                                {
                                    var s = string.Join(",", user.Properties["otherTelephone"].Cast<object>());
                                    sb.Append("æ" + s.Trim());
                                }
                                else
                                {
                                    sb.Append("æ" + (string.Empty));
                                }
                            }
                            catch (Exception ex)
                            {
                                sb.Append("æ" + (string.Empty));
                            }

                            // Trim removes only surrounding white space, so empty trailing fields
                            // keep their æ separators.
                            strList = sb.ToString().Trim();
                            return strList;
                        }
                        catch (Exception ex)
                        {
                            // A missing samaccountname, or any other failure while building the
                            // matched user's record, returns an empty string without logging.
                            return string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog(ex.ToString(), "ActiveDirectoryConnector > Get_New_ADS_USER_LIST");
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "ActiveDirectoryConnector > Get_New_ADS_USER_LIST");
                return string.Empty;
            }

            // Reached only when the search finds no user, in which case strList is still empty.
            return strList;
        }


    }

}
