/*
 * Callback signature passing a controller's URI and whether it is now connected.
 */
using System;

namespace PelroVia.MilestoneAPE.Plugin.Managers {
    public delegate void AccessControllerConnectedStateChange(Uri uri, bool connected);
}
