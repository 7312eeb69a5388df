/*
 * Result of ILogonDataProxy.ReadLogonData: a permission's name and id, plus a Division array.
 */
namespace BisClientProxyInterfaces.LogonData
{
    public class LogonData
    {
        public Division[] Divisions { get; set; }

        public string PermissionName { get; set; }

        public string PermissionId { get; set; }
    }
}
