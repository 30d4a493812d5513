// Stand-in of Plugin.Permissions (Plugin.Permissions, Plugin.Permissions.Abstractions): package not served here.
// The user allows every permission asked for: a permission is Unknown until requested, then Granted for this phone.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugins;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Photos,
        Storage,
    }

    public enum PermissionStatus
    {
        Unknown,
        Granted,
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        readonly PerPhone<HashSet<Permission>> _granted = new PerPhone<HashSet<Permission>>(() => new HashSet<Permission>());

        internal PermissionsImplementation()
        {
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_granted)
                return Task.FromResult(_granted.Value.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Unknown);
        }

        /// <summary>Android asks for a rationale only after the user refused once; nobody refuses here.</summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            lock (_granted)
            {
                foreach (var permission in permissions)
                {
                    if (_granted.Value.Add(permission))
                        Console.WriteLine($"[permission] {permission} allowed");
                    result[permission] = PermissionStatus.Granted;
                }
            }
            return Task.FromResult(result);
        }
    }
}
