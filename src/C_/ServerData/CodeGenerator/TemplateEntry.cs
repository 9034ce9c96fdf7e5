/*
 * Holds one template being turned into generated code: its identity fields, its parameter entries,
 * and separate builders for the class body and three constructor forms, while type and variable
 * names come from the owning ServerDataGenerator.
 */
using System.Collections.Generic;

namespace ServerData.CodeGenerator
{
    internal class TemplateEntry
    {
        internal int Id;
        internal string Label;
        internal string Title;
        internal string FileName;
        internal string ArrayOfChoices;
        ServerDataGenerator _generator;

        internal readonly List<Entry> Params = new List<Entry>();
        internal readonly StringBuilderWithActions sb = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbConstructor = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbConstructorWithParams = new StringBuilderWithActions();
        internal readonly StringBuilderWithActions sbCopyConstructor = new StringBuilderWithActions();

        string _typeName;

        internal List<string> RefsValidators = new List<string>();

        internal TemplateEntry(ServerDataGenerator gen)
        {
            _generator = gen;
        }

        internal bool IsServerDataEntry {
            // True only when the generator includes this template in storage and does not treat it
            // as a settings template.
            get { return _generator.IsIncludeTemplateInStorage(this) && !_generator.IsSettings(this); }
        }

        internal bool IsHasMinMaxVersion
        {
            get { return Params.Find(x => x.AdminLabel == "minVersion" || x.AdminLabel == "maxVersion") != null; }
        }

        internal string VarName
        {
            get
            {
                var typeName = TypeName;
                // Non-settings templates get a plural by appending 's' unless LastChar() already
                // gives 's', so "Item" becomes "Items"; settings templates keep the plain type
                // name.
                return !_generator.IsSettings(this) && typeName.LastChar() != 's' ? typeName + 's' : typeName;
            }
        }
        internal string TypeName
        {
            get
            {
                // Computed from Label by the generator on first read and cached for later reads.
                if (_typeName == null) _typeName = _generator.TemplateTypeName(Label);
                return _typeName;
            }
        }

        internal Entry GetParam(string name)
        {
            // Returns null when no parameter has that label; if several match, the first one wins.
            return Params.Find(a => a.AdminLabel == name);
        }
    }
}
