namespace ServerData
{
    /// <summary>
    /// A generated server data element (a jdbuilder struct, a meta or condition choice) whose links to
    /// other tables can be checked once the Storage is filled; GeneratorUtils.IsAllLinksValid asks it.
    /// </summary>
    internal interface IIsAllLinksValid
    {
        /// <summary>
        /// True when every link of this element resolves to an entry of the filled Storage.
        /// </summary>
        bool IsAllLinksValid();
    }
}
