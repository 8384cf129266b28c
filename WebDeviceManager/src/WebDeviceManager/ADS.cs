/*
 * Lists the domains visible from the current security context and every person-type user of a
 * given domain as a flat record. Both methods open their own DirectoryEntry and searcher on each
 * call and share no state, so they may be called in any order. Each user is encoded as one string
 * of seven æ-separated fields, which callers must split in this order: samaccountname, givenName,
 * initials, sn, mail, telephoneNumber, otherTelephone.
 */
namespace WebDeviceManager
{
    using global::Common;
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;

    public static class ADS
    {
        private static int count = 0;

        /// <summary>
        /// Example code provided directly from the MSDN Library
        /// http://msdn.microsoft.com/en-us/library/system.directoryservices.directorysearcher.aspx
        /// </summary>
        public static List<string> GetDomainList()
        {
            // Works as in ActiveDirectoryConnector.GetDomainList. A searcher with only a filter
            // string searches the current domain, and every name value of each domain result is
            // added. On failure, the error is logged and the names gathered so far are returned.
            List<string> domainCollection = new List<string>();

            try
            {
                // Connection to the Root-DSE
                using DirectoryEntry rootDSE = new DirectoryEntry("LDAP://");

                // creates a domain search
                using DirectorySearcher srcDomain = new DirectorySearcher("objectCategory=Domain");

                // apply search
                using SearchResultCollection colDomain = srcDomain.FindAll();

                // collects the Domain names
                foreach (SearchResult objDomain in colDomain)
                {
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
        /// Gets the new ads user list.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public static List<string> Get_New_ADS_USER_LIST(string DomainName, string username, string password)
        {
            // Reads every person-type user under DomainName with the given credentials and returns
            // one æ-separated record per user, in samaccountname order. A user whose record cannot
            // be built is left out silently. A failure of the search itself is logged and rethrown
            // to the caller, whereas the connector's list method returns an empty list instead.
            try
            {
                List<string> ADS_LINE = new List<string>();
                List<string> ADS_OBJECT = new List<string>();
                using DirectoryEntry entry = new DirectoryEntry("LDAP://" + DomainName.ToString());
                entry.Username = username.ToString();
                entry.Password = password.ToString();
                using DirectorySearcher search = new DirectorySearcher(entry);
                // The filter has no account placeholder, so every person-type user matches. The
                // server sorts by samaccountname, and PageSize 4000 lets FindAll page through
                // large results.
                search.Filter = "(&(objectClass=user)(objectCategory=person))";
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
                        using DirectoryEntry user = result.GetDirectoryEntry();
                        try
                        {
                            // samaccountname is required: if it is missing, ToString on the null
                            // Value throws here and the empty catch below skips this user
                            // entirely.
                            ADS_LINE.Add(user.Properties["samaccountname"].Value.ToString());
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();

                            sb.Append(user.Properties["samaccountname"].Value.ToString());

                            try
                            {
                                // Every optional attribute is handled the same way. A present,
                                // non-empty value adds æ plus the value; an absent one adds a bare
                                // æ, because ToString on a null Value throws into the catch. Every
                                // record therefore has exactly six separators: user1 with only
                                // mail M set gives user1æææMææ. sn and the later fields are
                                // trimmed, but givenName and initials are not.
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

                            // Trim affects only outer white space, so trailing empty fields keep
                            // their æ separators.
                            ADS_OBJECT.Add(sb.ToString().Trim());
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    return ADS_OBJECT;
                }
                catch (Exception innerEx)
                {
                    // An enumeration failure is logged here and again by the outer handler, then
                    // rethrown; no partial list is returned.
                    Log.WriteLog(innerEx.ToString(), "ActiveDirectoryConnector > Get_New_ADS_USER_LIST");
                    throw;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "ActiveDirectoryConnector > Get_New_ADS_USER_LIST");
                throw;
            }
        }






    }

}
