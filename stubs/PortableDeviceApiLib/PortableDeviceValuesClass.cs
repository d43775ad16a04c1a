// Stand-in for the PortableDeviceTypes interop's values class: a bag of property values keyed by
// property key. On Windows the real COM class takes its place.
using PortableDeviceApiLib;

namespace PortableDeviceTypesLib
{
    public class PortableDeviceValuesClass : IPortableDeviceValues
    {
        internal readonly Dictionary<_tagpropertykey, object> Values = new();

        public void GetStringValue(ref _tagpropertykey key, out string pValue) => pValue = (string)Values[key];

        public void SetStringValue(ref _tagpropertykey key, string Value) => Values[key] = Value;

        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue) => pValue = (Guid)Values[key];

        public void SetGuidValue(ref _tagpropertykey key, ref Guid Value) => Values[key] = Value;

        public void GetUnsignedLargeIntegerValue(ref _tagpropertykey key, out ulong pValue) => pValue = (ulong)Values[key];

        public void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value) => Values[key] = Value;
    }
}
