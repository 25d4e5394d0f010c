// Stand-in for the car platform's code-access permissions (Microsoft.Automotive.Security.Permissions):
// every demand passes, as it does in the platform's full-trust host.
namespace Microsoft.Automotive.Security.Permissions
{
    public enum SmsPermissionAccess
    {
        DIALSMS
    }

    public enum CredentialsPermissionAccess
    {
        READ
    }

    public sealed class SmsPermission
    {
        public SmsPermission(SmsPermissionAccess access) { }

        public void Demand() { }
    }

    public sealed class CredentialsPermission
    {
        public CredentialsPermission(CredentialsPermissionAccess access) { }

        public void Demand() { }
    }
}
