// Stand-in for the Windows Portable Devices interop: the property key and the interfaces that
// MtpFileTransfer calls, with only the members that it calls. On Windows the real COM interop takes
// its place.
namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    public interface IPortableDeviceKeyCollection
    {
    }

    public interface IPortableDeviceValues
    {
        void GetStringValue(ref _tagpropertykey key, out string pValue);
        void SetStringValue(ref _tagpropertykey key, string Value);
        void GetGuidValue(ref _tagpropertykey key, out Guid pValue);
        void SetGuidValue(ref _tagpropertykey key, ref Guid Value);
        void GetUnsignedLargeIntegerValue(ref _tagpropertykey key, out ulong pValue);
        void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value);
    }

    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, out string pObjIDs, ref uint pcFetched);
    }

    public interface IPortableDeviceProperties
    {
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
    }

    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum);
        void Properties(out IPortableDeviceProperties ppProperties);
        void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID);
        void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie);
        void Transfer(out IPortableDeviceResources ppResources);
    }

    public interface IPortableDeviceResources
    {
        void GetStream(string pszObjectID, ref _tagpropertykey Key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream);
    }

    /// <summary>
    /// pv is the first byte of a buffer of at least cb bytes.
    /// </summary>
    public interface IStream
    {
        void RemoteRead(out byte pv, uint cb, out uint pcbRead);
        void RemoteWrite(ref byte pv, uint cb, out uint pcbWritten);
        void Commit(uint grfCommitFlags);
    }
}
