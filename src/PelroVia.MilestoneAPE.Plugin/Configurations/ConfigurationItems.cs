/*
 * Models a four-level tree, from server to door controller to door to access point, where each
 * node has an Id, a Name, a typed Parent link and a list of typed Children. Each node works out
 * its ACState from live fields every time Status is read. Servers and controllers use a Connected
 * flag, and doors use their DoorState. An access point has no state of its own and instead reads
 * the state of its parent door. Constructors set the parent link but never add the new node to
 * that parent's Children, so callers must link both directions.
 */
using System.Collections.Generic;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Properties;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Configurations
{
    /// <summary>
    /// Untyped base, so nodes of different levels can be handled together; Id and Name are fixed at
    /// construction.
    /// </summary>
    public abstract class ConfigurationItem
    {
        public string Id { get; private set; }

        public string Name { get; private set; }

        public abstract ACState Status { get; }

        protected ConfigurationItem(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    /// <summary>
    /// Adds the typed parent link and child list. Children starts empty and both properties can be
    /// replaced from outside.
    /// </summary>
    public abstract class ConfigurationItem<TParent, TChild> : ConfigurationItem
    {
        public TParent Parent { get; set; }

        public List<TChild> Children { get; set; }

        protected ConfigurationItem(string id, string name, TParent parent)
            : base(id, name)
        {
            Parent = parent;
            Children = new List<TChild>();
        }
    }

    /// <summary>
    /// Leaf node: its child type is object because access points have no typed children.
    /// </summary>
    public class AccessPointItem : ConfigurationItem<DoorItem, object>
    {
        public int ReaderNo { get; set; }

        public AccessPointItem(string id, string name, int readerNo, DoorItem parent)
            : base(id, name, parent)
        {
            ReaderNo = readerNo;
        }

        public override ACState Status
        {
            get
            {
                // A reader is Offline when it has no parent door or the door's state is still
                // Unknown, and Online otherwise. For example, a door set to Closed makes all its
                // readers Online.
                if (Parent == null || Parent.State == DoorItem.DoorState.Unknown)
                {
                    return new ACState(Id, new[] { ReaderStatusId.Offline }, ACBuiltInIconKeys.AccessPoint, ACProperties.Empty);
                }

                return new ACState(Id, new[] { ReaderStatusId.Online }, ACBuiltInIconKeys.AccessPoint, ACProperties.Empty);
            }
        }
    }

    public class DoorControllerItem : ConfigurationItem<ServerItem, DoorItem>
    {
        public bool Connected { get; set; }
        public int LacNo { get; set; }

        public override ACState Status
        {
            get
            {
                // A new controller starts with Connected false, so it reports ConnectionFailed
                // with the disconnected icon until something sets Connected.
                return Connected
                    ? new ACState(Id, new[] { DoorControllerStatusId.Connected }, ACBuiltInIconKeys.ControllerConnected, null)
                    : new ACState(Id, new[] { DoorControllerStatusId.ConnectionFailed }, ACBuiltInIconKeys.ControllerDisconnected, null);
            }
        }

        public DoorControllerItem(string id, string name, int lacNo, ServerItem parent)
            : base(id, name, parent)
        {
            Connected = false;
            LacNo = lacNo;
        }
    }

    public class DoorItem : ConfigurationItem<DoorControllerItem, AccessPointItem>
    {
        public enum DoorState
        {
            Unknown,
            Opened,
            Closed,
            ForcedOpen,
            OpenedTooLong,
            PermanentOpen,
            PermanentLocked
        }

        public DoorState State { get; set; }
        public int DoorNo { get; set; }

        public override ACState Status
        {
            get { return GetCurrentState(); }
        }

        public DoorItem(string id, string name, int doorNo, DoorControllerItem parent)
            : base(id, name, parent)
        {
            // A new door starts as Unknown, so its access points report Offline until State is
            // first set.
            State = DoorState.Unknown;
            DoorNo = doorNo;
        }

        /// <summary>
        /// Maps each DoorState to exactly one status id and an icon. OpenedTooLong and
        /// PermanentOpen reuse the plain open icon, ForcedOpen uses the open-locked icon, and the
        /// default branch covers Unknown as well as any value cast from an undefined number.
        /// </summary>
        private ACState GetCurrentState()
        {
            string iconKey;
            var stateType = new List<string>();

            switch (State)
            {
                case DoorState.Opened:
                    stateType.Add(DoorStatusId.Opened);
                    iconKey = ACBuiltInIconKeys.DoorOpen;
                    break;
                case DoorState.Closed:
                    stateType.Add(DoorStatusId.Closed);
                    iconKey = ACBuiltInIconKeys.DoorClosed;
                    break;
                case DoorState.ForcedOpen:
                    stateType.Add(DoorStatusId.ForcedOpen);
                    iconKey = ACBuiltInIconKeys.DoorOpenLocked;
                    break;
                case DoorState.OpenedTooLong:
                    stateType.Add(DoorStatusId.OpenedTooLong);
                    iconKey = ACBuiltInIconKeys.DoorOpen;
                    break;
                case DoorState.PermanentOpen:
                    stateType.Add(DoorStatusId.PermanentOpen);
                    iconKey = ACBuiltInIconKeys.DoorOpen;
                    break;
                case DoorState.PermanentLocked:
                    stateType.Add(DoorStatusId.PermanentLock);
                    iconKey = ACBuiltInIconKeys.DoorClosedLocked;
                    break;
                default:
                    stateType.Add(DoorStatusId.Unknown);
                    iconKey = ACBuiltInIconKeys.DoorUnknown;
                    break;
            }

            // The state list always holds a single status id here.
            return new ACState(Id, stateType, iconKey, ACProperties.Empty);
        }
    }

    /// <summary>
    /// Root of the tree: the parent type is object and the constructor always passes null for it.
    /// </summary>
    public class ServerItem : ConfigurationItem<object, DoorControllerItem>
    {
        public bool Connected { get; set; }

        public override ACState Status
        {
            get
            {
                // The Connected flag selects the status id and the icon, and also a connection
                // message taken from resources, which is attached as a built-in server status
                // property.
                return Connected
                    ? new ACState(Id,
                        new[]
                        {
                            ServerStatusId.Connected
                        },
                        ACBuiltInIconKeys.ServerConnected,
                        new[]
                        {
                            new ACProperty(TypeCategories.ACBuiltInStateProperties.ServerStatusConnectionMessage,
                                Resources.StateServerConnected)
                        })
                    : new ACState(Id,
                        new[]
                        {
                            ServerStatusId.ConnectionFailed
                        },
                        ACBuiltInIconKeys.ServerDisconnected,
                        new[]
                        {
                            new ACProperty(TypeCategories.ACBuiltInStateProperties.ServerStatusConnectionMessage,
                                Resources.StateServerNotConnected)
                        });
            }
        }

        public ServerItem(string id, string name)
            : base(id, name, null)
        {
        }
    }
}
