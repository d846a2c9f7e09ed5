// Stand-in for Milestone XProtect's MIP SDK (VideoOS.Platform.AccessControl.Elements): the configuration elements
// a plugin hands to XProtect, with the constructors and members this project and its host call.
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.AccessControl.Plugin;

namespace VideoOS.Platform.AccessControl.Elements
{
    public abstract class ACElement
    {
        protected ACElement(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }
    }

    public class ACServer : ACElement
    {
        /// <summary>
        /// This stub keeps only id and name; the SDK's ACServer also keeps the icon key, properties
        /// and server type id passed here, so none of them can be read back in this stub.
        /// </summary>
        public ACServer(string id, string name, string iconKey, IEnumerable<ACProperty> properties, string serverTypeId)
            : base(id, name)
        {
        }
    }

    public class ACUnit : ACElement
    {
        public ACUnit(string id, string name, string iconKey, IEnumerable<ACProperty> properties, string unitTypeId, string parentUnitId)
            : base(id, name)
        {
            Properties = properties.ToList();
            InstanceTypeId = unitTypeId;
            ParentUnitId = parentUnitId;
        }

        public IEnumerable<ACProperty> Properties { get; private set; }

        public string InstanceTypeId { get; private set; }

        public string ParentUnitId { get; private set; }
    }

    public class ACStateType : ACElement
    {
        /// <summary>
        /// Icon key, properties and categories are dropped in this stub, unlike the SDK's state
        /// type, which keeps them.
        /// </summary>
        public ACStateType(string id, string displayName, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories)
            : base(id, displayName)
        {
        }
    }

    public class ACEventType : ACElement
    {
        public ACEventType(string id, string displayName, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories)
            : base(id, displayName)
        {
            Categories = categories.ToList();
        }

        public IEnumerable<string> Categories { get; private set; }
    }

    public class ACCommandType : ACElement
    {
        public ACCommandType(string name, string displayName, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories, int id)
            : base(name, displayName)
        {
        }
    }

    public class ACServerType : ACElement
    {
        public ACServerType(string name, string displayName, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories,
                            IEnumerable<string> stateTypeIds, IEnumerable<string> commandTypeIds, IEnumerable<string> eventTypeIds)
            : base(name, displayName)
        {
        }
    }

    public class ACUnitType : ACElement
    {
        public ACUnitType(string name, string displayName, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories,
                          IEnumerable<string> stateTypeIds, IEnumerable<string> commandTypeIds, IEnumerable<string> eventTypeIds)
            : base(name, displayName)
        {
            EventTypeIds = eventTypeIds.ToList();
        }

        public IEnumerable<string> EventTypeIds { get; private set; }
    }
}
