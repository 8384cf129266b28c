/*
 * Gives each entity five parameterless data calls returning object, plus the Is_Procedure and
 * Operation_Name selectors that UserDAC switches on.
 */
namespace WebDeviceManager.Common
{
    public interface ICrud
    {
        object InsertToDatabase();
        object UpdateToDatabase();
        object ReadFromDatabase();
        object DeleteFromDatabase();
        object ReadSingleValueFromDatabase();
        string OS_Type {get;set;}
        string Is_Procedure { get;set;}
        string Operation_Name { get;set;}

    }
}
