/*
 * Base server data record keyed by an integer Id that doubles as its hash code.
 */
using System.Diagnostics.CodeAnalysis;

namespace ServerData {
    public class ServerDataEntry
    {
        internal readonly int Id;
        internal ServerDataEntry(int id)
        {
            Id = id;
        }

        public virtual bool IsHasMinMaxVersions { get { return false; } }

        public override int GetHashCode()
        {
            return Id;
        }
    }
}
