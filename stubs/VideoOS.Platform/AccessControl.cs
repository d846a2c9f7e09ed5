// Stand-in for Milestone XProtect's MIP SDK (VideoOS.Platform.AccessControl): the built-in icon keys and type
// categories this project names. XProtect maps them to its own icons and categories; here each is its own name.
namespace VideoOS.Platform.AccessControl
{
    public static class ACBuiltInIconKeys
    {
        public const string AccessPoint = "AccessPoint";
        public const string Command = "Command";
        public const string Controller = "Controller";
        public const string ControllerConnected = "ControllerConnected";
        public const string ControllerDisconnected = "ControllerDisconnected";
        public const string ControllerUnknown = "ControllerUnknown";
        public const string Door = "Door";
        public const string DoorClosed = "DoorClosed";
        public const string DoorClosedLocked = "DoorClosedLocked";
        public const string DoorOpen = "DoorOpen";
        public const string DoorOpenLocked = "DoorOpenLocked";
        public const string DoorOpenUnlocked = "DoorOpenUnlocked";
        public const string DoorUnknown = "DoorUnknown";
        public const string Server = "Server";
        public const string ServerConnected = "ServerConnected";
        public const string ServerDisconnected = "ServerDisconnected";
    }
}

namespace VideoOS.Platform.AccessControl.TypeCategories
{
    public static class ACBuiltInCommandTypeCategories
    {
        public const string AccessRequest = "AccessRequest";
        public const string GrantAccess = "GrantAccess";
    }

    public static class ACBuiltInEventTypeCategories
    {
        public const string AccessRequest = "AccessRequest";
        public const string Alarm = "Alarm";
        public const string CredentialHolderAccessDenied = "CredentialHolderAccessDenied";
        public const string CredentialHolderAccessGranted = "CredentialHolderAccessGranted";
    }

    public static class ACBuiltInStateTypeCategories
    {
        public const string DoorStateClosed = "DoorStateClosed";
        public const string DoorStateLocked = "DoorStateLocked";
        public const string DoorStateOpen = "DoorStateOpen";
        public const string ServerStatusConnectionConnected = "ServerStatusConnectionConnected";
        public const string ServerStatusConnectionNotConnected = "ServerStatusConnectionNotConnected";
        public const string Warning = "Warning";
    }

    public static class ACBuiltInUnitTypeCategories
    {
        public const string AccessPoint = "AccessPoint";
        public const string Door = "Door";
    }
}

namespace VideoOS.Platform.AccessControl.Plugin
{
    // Reached as TypeCategories.ACBuiltInStateProperties beside a using of VideoOS.Platform.AccessControl.Plugin.
    public static class TypeCategories
    {
        public static class ACBuiltInStateProperties
        {
            public const string ServerStatusConnectionMessage = "ServerStatusConnectionMessage";
        }
    }
}
