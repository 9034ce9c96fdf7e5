using System.Collections.Generic;

namespace ServerData.CodeGenerator
{
    /// <summary>
    /// One parameter of an admin template (its id, label, title, data type and type data) and the C# types
    /// that ServerDataGenerator gives it while it writes the template's class.
    /// </summary>
    internal class Entry
    {
        internal int AdminId;
        internal string AdminLabel;
        internal string AdminTitle;
        internal string AdminDataType;
        internal Dictionary<string, object> AdminData;
        internal bool IsSettings;

        /// <summary>Type of the member as other templates see it (a link to it takes this type).</summary>
        internal string TypeName;

        /// <summary>Type of the stored value: a parameter type of the dynamic constructor.</summary>
        internal string VariableTypeName;

        internal string VariableName
        {
            get { return ServerDataGenerator.VariableName(AdminLabel); }
        }

        /// <summary>The member that holds the stored value: the id fields of links, indexes and objects are "_" + name.</summary>
        internal string ToStringVariableName
        {
            get
            {
                if (AdminDataType == "index" || AdminDataType == "object")
                    return "_" + VariableName;
                if (AdminDataType == "link" || AdminDataType == "link_product" || AdminDataType == "elink")
                {
                    var multiple = JsonUtils.JsonGet("multiple", AdminData, string.Empty);
                    var valueField = JsonUtils.JsonGet<string>("value_field", AdminData, null);
                    if (multiple == "on" || valueField == null || valueField == "id")
                        return "_" + VariableName;
                }
                return VariableName;
            }
        }
    }
}
