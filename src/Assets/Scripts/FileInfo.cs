/*
 * Holds one entry from the config, with its name, path, hash and section, plus the text or bytes
 * filled in by the loaders. Only entries from the templates section count as text data.
 */
namespace Assets.Plugins.ServerData.ServerDataDownload
{
    public class FileInfo
    {
        public const string SectionTemplates = "templates";
        public const string SectionFiles = "files";

        public string Name;
        /// <summary>
        /// Set by the loaders; null until this entry has been loaded.
        /// </summary>
        public string FileText;
        /// <summary>
        /// The resolved path the content came from.
        /// </summary>
        public string FileTextSource;
        public byte[] FileBinary;

        public string Path;
        public string Hash;
        public string Section;

        public bool IsTextData { get { return Section == SectionTemplates; } }

        public override string ToString()
        {
            return string.Format("{0} : {1} : {2} : {3}", Section, Path, Name, Hash);
        }
    }
}
