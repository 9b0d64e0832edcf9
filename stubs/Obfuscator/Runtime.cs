// Stand-in for the runtime of the obfuscator that ObfuscationSettingsAttribute names
// (RuntimeSupport, IntegrityChecks, TypeResolution), which is not served here. The integrity
// check stays in force: ComputeDigest is a real SHA-256 digest, no matching value is made for it,
// and OnTampered throws.
namespace RuntimeSupport
{
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// One-time setup of the obfuscator's runtime.
    /// </summary>
    internal static class RuntimeInitializer
    {
        /// <summary>
        /// Runs the module initializer of the calling assembly, once; later calls do nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnsureInitialized()
        {
            RuntimeHelpers.RunModuleConstructor(Assembly.GetCallingAssembly().ManifestModule.ModuleHandle);
        }
    }
}

namespace IntegrityChecks
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Integrity checks of the assembly.
    /// </summary>
    internal static class IntegrityGuard
    {
        /// <summary>
        /// Returns the Base64 SHA-256 digest of the salt followed by the value.
        /// </summary>
        public static string ComputeDigest(string value, string salt)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + value)));
            }
        }

        /// <summary>
        /// Called when a check fails: always throws.
        /// </summary>
        public static void OnTampered()
        {
            throw new InvalidOperationException("The integrity check of the assembly failed.");
        }
    }
}

namespace TypeResolution
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Resolves metadata tokens of the calling assembly.
    /// </summary>
    internal static class TypeHandleResolver
    {
        /// <summary>
        /// Returns the handle of the type with the given metadata token in the calling assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RuntimeTypeHandle Resolve(int token)
        {
            return Assembly.GetCallingAssembly().ManifestModule.ResolveType(token).TypeHandle;
        }
    }
}
