/*
 * Pairs an instance id with a zone name, either read from a parsed JSON object or given directly.
 * Unlike the other entries, it has no id of its own and no base class. The Instance property looks
 * up the id in Storage.Instances on each read, and IsAllLinksValid checks that same id.
 */
namespace ServerData
{
    using System;
    using System.Collections.Generic;

    public class InstancePoint
    {
        internal readonly Storage Storage;
        internal readonly string Zone;
        private readonly int _Instance;

        internal InstancePoint(InstancePoint other)
        {
            Storage = other.Storage;
            _Instance = other._Instance;
            Zone = other.Zone;
        }

        internal InstancePoint(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            JsonUtils.GetValues getValues = new JsonUtils.GetValues(null, hash);
            // A missing "instance" gives 0 and a missing "zone" gives an empty string.
            getValues.Get(out _Instance, "instance", default(int));
            getValues.Get(out Zone, "zone", System.String.Empty);
        }

        internal InstancePoint(Storage storage, int Instance_, string Zone_)
        {
            Storage = storage;
            _Instance = Instance_;
            Zone = Zone_;
        }

        internal Instances Instance
        {
            get
            {
                return Utils.GetFrom<Instances>(Storage.Instances, _Instance, "Instance");
            }
        }

        public override string ToString()
        {
            return String.Format("Instance={0}, Zone={1}", Utils.ToString(_Instance), Utils.ToString(Zone));
        }

        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid<Instances>(Storage.Instances, _Instance, "Instance"))
                return false;
            return true;
        }
    }
}
