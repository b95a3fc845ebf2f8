namespace elvoTor.Models
{
    /// <summary>
    /// Each code is the offset 0x20000000 ORed with the group 0x700 and an item number, e.g.
    /// INVALIDGRP = 0x20000702. NONE is 0 and carries no offset.
    /// </summary>
    public enum TCBADEV_Error
    {
        TCBADEV_ERROR_OFFSET = 0x20000000,                          ///< Offset for all TCBADEV_ERROR client library errors.

        TCBADEV_ERROR_NONE = 0x00000000,                            ///< SUCCESS: The error code for successful return of a function.


        /* -------- GROUP NON-VOLATILE STORAGE ---------- GROUP 0x00000700 --------------- */

        TCBADEV_ERROR_SRVNOTSUPP = (TCBADEV_ERROR_OFFSET | 0x00000701), ///< ERROR: The service called is currently not intended to be supported.
        /// <summary>
        /// The numbers are not contiguous: 0x707, 0x709 and 0x70A have no member, so casting them
        /// yields an unnamed value.
        /// </summary>
        TCBADEV_ERROR_INVALIDGRP = (TCBADEV_ERROR_OFFSET | 0x00000702), ///< ERROR: The requested group is invalid.
        TCBADEV_ERROR_INVALIDOFFSET = (TCBADEV_ERROR_OFFSET | 0x00000703), ///< ERROR: The requested offset is invalid.
        TCBADEV_ERROR_READ_WRITE_NOT_PERMITTED = (TCBADEV_ERROR_OFFSET | 0x00000704), ///< ERROR: The requested read/write operation is not supported or not permitted.
        TCBADEV_ERROR_INVALIDSIZE = (TCBADEV_ERROR_OFFSET | 0x00000705), ///< ERROR: The requested operation size (iSize) is invalid. The code must fit into the specified storage type.
        TCBADEV_ERROR_INVALIDDATA = (TCBADEV_ERROR_OFFSET | 0x00000706), ///< ERROR: The requested operation pointer was invalid (nullptr).
        TCBADEV_ERROR_BUSY = (TCBADEV_ERROR_OFFSET | 0x00000708), ///< ERROR: Either the service pointer is nullpr or the varaible is definitely not available.
        TCBADEV_ERROR_INVALIDPARM = (TCBADEV_ERROR_OFFSET | 0x0000070B), ///< ERROR: Either the service pointer is nullptr or the variable is definitely not available.
    };

    /// <summary>
    /// This has the same names and values as TCBADEV_Error but is a separate type, so moving a
    /// value between the two needs a cast.
    /// </summary>
    public enum BiosAPI_Errors
    {
        TCBADEV_ERROR_OFFSET = 0x20000000,                          ///< Offset for all TCBADEV_ERROR client library errors.

        TCBADEV_ERROR_NONE = 0x00000000,                            ///< SUCCESS: The error code for successful return of a function.


        /* -------- GROUP NON-VOLATILE STORAGE ---------- GROUP 0x00000700 --------------- */

        TCBADEV_ERROR_SRVNOTSUPP = (TCBADEV_ERROR_OFFSET | 0x00000701), ///< ERROR: The service called is currently not intended to be supported.
        TCBADEV_ERROR_INVALIDGRP = (TCBADEV_ERROR_OFFSET | 0x00000702), ///< ERROR: The requested group is invalid.
        TCBADEV_ERROR_INVALIDOFFSET = (TCBADEV_ERROR_OFFSET | 0x00000703), ///< ERROR: The requested offset is invalid.
        TCBADEV_ERROR_READ_WRITE_NOT_PERMITTED = (TCBADEV_ERROR_OFFSET | 0x00000704), ///< ERROR: The requested read/write operation is not supported or not permitted.
        TCBADEV_ERROR_INVALIDSIZE = (TCBADEV_ERROR_OFFSET | 0x00000705), ///< ERROR: The requested operation size (iSize) is invalid. The code must fit into the specified storage type.
        TCBADEV_ERROR_INVALIDDATA = (TCBADEV_ERROR_OFFSET | 0x00000706), ///< ERROR: The requested operation pointer was invalid (nullptr).
        TCBADEV_ERROR_BUSY = (TCBADEV_ERROR_OFFSET | 0x00000708), ///< ERROR: Either the service pointer is nullpr or the varaible is definitely not available.
        TCBADEV_ERROR_INVALIDPARM = (TCBADEV_ERROR_OFFSET | 0x0000070B), ///< ERROR: Either the service pointer is nullptr or the variable is definitely not available.
    };

}
