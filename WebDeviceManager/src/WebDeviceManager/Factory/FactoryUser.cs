/*
 * Hands out the IUser implementation, so callers depend on the interface rather than on clsUser
 * directly.
 */
using WebDeviceManager.Business;
using WebDeviceManager.Interface;


namespace WebDeviceManager.Factory
{
    public class FactoryUser
    {
        public static IUser getUser()
        {
            return new clsUser();
        }
    }
}
