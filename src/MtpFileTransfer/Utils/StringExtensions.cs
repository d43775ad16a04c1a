namespace MtpFileTransfer.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Maps a snake-case name such as "get_device_storages" onto the enum member GetDeviceStorages;
        /// null when no member has that name.
        /// </summary>
        public static T? FromSnakeCase<T>(this string value) where T : struct, Enum
        {
            var name = string.Concat(value.Split('_')
                .Select(part => part.Length == 0 ? part : char.ToUpperInvariant(part[0]) + part.Substring(1)));

            return Enum.IsDefined(typeof(T), name) ? (T)Enum.Parse(typeof(T), name) : null;
        }
    }
}
