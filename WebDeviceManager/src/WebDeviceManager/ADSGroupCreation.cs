/*
 * Turns flat group rows into a parent-child tree for display, picks container-type child rows out
 * of a DataTable, and reads a 64-bit attribute from a directory entry.
 */
namespace WebDeviceManager
{
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.DirectoryServices;
    using System.Linq;


    public class ADSGroupCreation
    {

        private static DirectoryEntry _AdRoot;
        public static List<RecursiveObject> FillRecursive(List<FlatObject> flatObjects, int parentId)
        {
            var returnList = new List<RecursiveObject>();

            // Each call takes the items whose Parent_Id equals parentId and recurses with each
            // item's group_id. For items 1 (parent 0) and 2 (parent 1), FillRecursive(list, 0)
            // returns item 1 with item 2 as its only child. Parent links must not form a cycle, or
            // the recursion never ends.
            foreach (var fo in flatObjects.Where(x => x.Parent_Id.Equals(parentId)))
            {
                returnList.Add(new RecursiveObject
                {
                    group_id = fo.group_id,
                    Name = fo.Name,
                    Parent_Id = fo.Parent_Id,
                    Parent_Name = fo.Parent_Name,
                    ClassName = fo.ClassName,
                    ActualParentGroupid = fo.ActualParentGroupid,
                    emailid = fo.emailid,
                    Children = FillRecursive(flatObjects, fo.group_id)
                });
            }

            return returnList;
        }


        public static IEnumerable<DataRow> GetChildren(DataTable dataTable, int parentId)
        {
            // Only rows of class organizationalUnit or container are returned, and Field<int>
            // throws if Parent_Id is DBNull.
            return dataTable.Rows.Cast<DataRow>().Where(row => row.Field<int>("Parent_Id") == parentId
            && (row.Field<string>("ClassName") == "organizationalUnit" || row.Field<string>("ClassName") == "container"));
        }
        private static DirectoryEntry SearchOneLevel(DirectoryEntry path)
        {
            try
            {
                return path;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static int rowcnt;
        private static int ids;

        private static long GetInt64(DirectoryEntry entry, string attr)
        {
            // A base-scope search reads the attribute from the entry itself, and -1 is returned
            // when the attribute is absent.
            using var searcher = new DirectorySearcher(entry, String.Format("({0}=*)", attr), new[] { attr }, SearchScope.Base);
            var result = searcher.FindOne();
            if (result != null && result.Properties.Contains(attr))
            {
                return (long)result.Properties[attr][0];
            }
            return -1;
        }
    }
}
