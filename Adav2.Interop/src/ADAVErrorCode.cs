namespace Adav2.Interop
{
    /// <summary>
    /// Result of a native ADAV call; every other value is a failure whose details ADAVException
    /// reads.
    /// </summary>
    public enum ADAVErrorCode
    {
        OK = 0
    }
}
