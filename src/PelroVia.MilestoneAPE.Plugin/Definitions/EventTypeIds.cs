/*
 * Event type identifier strings; connection and video verification events use plain names, while
 * door, access point and access control events use dotted category paths.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class EventTypeId {
        /// <summary>
        /// The constants for server connection events carry "System" values, so searching logs or
        /// events by value needs "SystemConnected" and "SystemDisconnected", not a "Server" string.
        /// </summary>
        internal const string ServerConnected = "SystemConnected";
        internal const string ServerDisconnected = "SystemDisconnected";
        internal const string VideoVerificationRequest = "VideoVerificationRequest";
         internal const string ControllerConnectionLost = "ControllerConnectionLost";
        internal const string ControllerConnectionEstablished = "ControllerConnectionEstablished";
        /// <summary>
        /// Door events share the "Door.State." prefix and differ only in the last segment: alarm,
        /// physical state or mode.
        /// </summary>
        internal const string DoorStateAlarm = "Door.State.DoorAlarm";
        internal const string DoorStatePhysical = "Door.State.DoorPhysicalState";
        internal const string DoorStateMode = "Door.State.DoorMode";
        internal const string AccessPointStateEnabled = "AccessPoint.State.Enabled";
        internal const string AccessControlDeniedCredential = "AccessControl.Denied.Credential";
        internal const string AccessControlDeniedCredentialNotFound = "AccessControl.Denied.CredentialNotFound";
        internal const string AccessControlAccessGrantedCredential = "AccessControl.AccessGranted.Credential";
    }
}
