/*
 * Resolves assembly loads the runtime cannot satisfy by serving copies embedded as manifest
 * resources in the executing assembly. Attach hooks ResolveAssembly into the current AppDomain's
 * AssemblyResolve event once. Each resolve first checks a cache of names that already failed, then
 * reuses an already loaded assembly with the same simple name and culture. Only after that does it
 * look the lowercased name up in the static name maps and load the resource bytes, inflating those
 * ending in .compressed and adding symbol bytes when a symbol entry is mapped. The static
 * constructor fills both maps before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    [ExcludeFromCodeCoverage]
    [DebuggerStepThrough]
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, which resolve events on several threads may touch; it is held only
        /// around each dictionary access, not across any loading.
        /// </summary>
        static object nullCacheLock = new object();

        /// <summary>
        /// Full requested names, exactly as given in the event and compared case-sensitively, that
        /// found no embedded resource, so a repeat request returns null at once without scanning
        /// again.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a lowercased key built by GetAssemblyResourceName to the manifest resource name
        /// holding that assembly's bytes.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();

        /// <summary>
        /// Uses the same keys as assemblyNames but holds entries only for assemblies that also
        /// carry symbol data; a missing key just means loading without symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();
        
        /// <summary>
        /// 0 until the first Attach call, then 1; it is exchanged atomically so only one call ever
        /// gets past the check.
        /// </summary>
        static int isAttached;

        static string CultureToString(CultureInfo culture)
        {
            // Null and the invariant culture, whose Name is empty, both become the empty string,
            // so a neutral request matches a loaded assembly that has no culture.
            if (culture == null)
            {
                return string.Empty;
            }
            return culture.Name;
        }

        /// <summary>
        /// Returns the first loaded assembly whose simple name and culture match
        /// case-insensitively; version and public key are not compared, so any loaded version
        /// satisfies the request.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;

            var loadedAssemblies = currentDomain.GetAssemblies();

            foreach (var loadedAssembly in loadedAssemblies)
            {
                var assemblyName = loadedAssembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return loadedAssembly;
                }
            }

            return null;
        }

        static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
        {
            string resourceName = requestedAssemblyName.Name.ToLowerInvariant();

            // Satellite requests get the culture as a prefix: Foo.Resources with culture de gives
            // de.foo.resources, while a neutral Foo gives foo.
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                resourceName = (CultureToString(requestedAssemblyName.CultureInfo) + "." + requestedAssemblyName.Name).ToLowerInvariant();
            }

            return resourceName;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            // Copies in 81920-byte chunks until Read returns 0, which marks the end of the source.
            byte[] buffer = new byte[81920];
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, count);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            // Resources ending in .compressed hold deflate data; they are inflated fully into
            // memory because ReadStream needs the stream's Length, which DeflateStream does not
            // support.
            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = currentAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    
                    CopyTo(compressStream, memStream);

                    // Rewinds so the caller reads from the first byte; the resource and deflate
                    // streams are disposed on return, while the memory stream belongs to the
                    // caller.
                    memStream.Position = 0;
                    return memStream;
                }
            }

            // Uncompressed resources come back as the raw manifest stream, which is null when no
            // resource has that name.
            return currentAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            // An unmapped key returns null, which callers treat as not embedded.
            if (resourceNames.TryGetValue(name, out var resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Assembly bytes are required and symbols optional; both are looked up under the same key,
        /// so a symbol entry only matters when its assembly entry exists.
        /// </summary>
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            string assemblyResourceName = GetAssemblyResourceName(requestedAssemblyName);

            byte[] assemblyRawBytes;

            using (var stream = LoadStream(assemblyNames, assemblyResourceName))
            {
                // Nothing mapped, so null goes back and ResolveAssembly records the failure in
                // nullCache.
                if (stream == null)
                {
                    return null;
                }

                assemblyRawBytes = ReadStream(stream);
            }

            // Attempt to load symbol file.
            using (var stream = LoadStream(symbolNames, assemblyResourceName))
            {
                if (stream != null)
                {
                    var symbolRawBytes = ReadStream(stream);

                    // The symbol bytes are passed with the image so the in-memory assembly has
                    // debug information.
                    return Assembly.Load(assemblyRawBytes, symbolRawBytes);
                }
            }

            return Assembly.Load(assemblyRawBytes);
        }

        /// <summary>
        /// The order matters: the failure cache short-circuits, an already loaded match is reused
        /// so no second copy is loaded from bytes, and only then are resources read.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var requestedAssemblyName = e.Name;

            var requestedAssembly = new AssemblyName(requestedAssemblyName);

            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(requestedAssemblyName))
                {
                    return null;
                }
            }

            var existingAssembly = ReadExistingAssembly(requestedAssembly);

            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssembly);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // Recorded before the fallback below, so a nested resolve for the same name
                    // during Assembly.Load returns null at the cache check instead of recursing.
                    nullCache[requestedAssemblyName] = true;
                }

                // Retargetable names get one more try through the runtime's normal binding; any
                // other name falls through and returns null.
                if ((requestedAssembly.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    return Assembly.Load(requestedAssembly);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Keys are lowercased simple names in the form GetAssemblyResourceName builds; every value
        /// ends in .compressed, so LoadStream inflates each of them.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("accord", "costura.accord.dll.compressed");
            assemblyNames.Add("accord.video.directshow", "costura.accord.video.directshow.dll.compressed");
            assemblyNames.Add("accord.video", "costura.accord.video.dll.compressed");
            assemblyNames.Add("cameracontrol.devices", "costura.cameracontrol.devices.dll.compressed");
            symbolNames.Add("cameracontrol.devices", "costura.cameracontrol.devices.pdb.compressed");
            assemblyNames.Add("canon.eos.framework", "costura.canon.eos.framework.dll.compressed");
            symbolNames.Add("canon.eos.framework", "costura.canon.eos.framework.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("interop.portabledeviceapilib", "costura.interop.portabledeviceapilib.dll.compressed");
            assemblyNames.Add("interop.portabledevicetypeslib", "costura.interop.portabledevicetypeslib.dll.compressed");
            assemblyNames.Add("interop.wia", "costura.interop.wia.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("portabledevicelib", "costura.portabledevicelib.dll.compressed");
            symbolNames.Add("portabledevicelib", "costura.portabledevicelib.pdb.compressed");
            assemblyNames.Add("rssdp.native", "costura.rssdp.native.dll.compressed");
            assemblyNames.Add("websocket-sharp", "costura.websocket-sharp.dll.compressed");
        }
        
        public static void Attach(bool subscribe)
        {
            // Only the first call continues; the flag is set even when subscribe is false, so a
            // later Attach(true) will not subscribe.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            if (subscribe)
            {
                var currentDomain = AppDomain.CurrentDomain;
                currentDomain.AssemblyResolve += ResolveAssembly;
            }
        }
    }
}
