namespace SyreVia
{
    #region ResourceScope enum

    //
    //  Scope of enumeration
    //
    public enum ResourceScope
    {
        /// <summary>
        /// Values match the Win32 RESOURCE_* scope constants; keep them unchanged.
        /// </summary>
        Connected = 0x00000001,
        GlobalNetwork = 0x00000002,
        Remembered = 0x00000003,
        Recent = 0x00000004,
        Context = 0x00000005,
    } // enum ResourceScope

    #endregion

    #region ResourceType enum

    //
    //  Type of enumeration
    //
    public enum ResourceType
    {
        Any = 0x00000000,
        Disk = 0x00000001,
        Print = 0x00000002,
        /// <summary>
        /// Eight, not three: the values follow the Win32 RESOURCETYPE_* constants, so do not
        /// renumber.
        /// </summary>
        Reserved = 0x00000008,
    } // enum ResourceType

    #endregion

    #region ResourceDisplaytype enum

    //
    //  Display type (used by UI to choose appropriate icon)
    //
    public enum ResourceDisplaytype
    {
        /// <summary>
        /// Values match the Win32 RESOURCEDISPLAYTYPE_* constants, from 0 through 0x0b.
        /// </summary>
        Generic = 0x00000000,
        Domain = 0x00000001,
        Server = 0x00000002,
        Share = 0x00000003,
        File = 0x00000004,
        Group = 0x00000005,
        Network = 0x00000006,
        Root = 0x00000007,
        Shareadmin = 0x00000008,
        Directory = 0x00000009,
        Tree = 0x0000000a,
        Ndscontainer = 0x0000000b,
    } // enum ResourceDisplaytype

    #endregion
}
