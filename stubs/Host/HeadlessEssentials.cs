// Part of the stand-in for the Android host: the platform part of Xamarin.Essentials that Android gives the real package.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using HarmonyLib;

namespace Headless
{
    /// <summary>Xamarin.Essentials' netstandard build throws NotImplementedInReferenceAssemblyException from every
    /// internal Platform* method. Those are tiny throw-only methods (never inlined), so we detour them with Harmony
    /// prefixes; the public API and its shared logic (e.g. VersionTracking) run unchanged on top.</summary>
    public static class HeadlessEssentials
    {
        public static string Version = "1.0.0", Build = "1", PackageName = "com.example.xfapp";
        static readonly ConcurrentDictionary<string, string> Store = new ConcurrentDictionary<string, string>();
        static Harmony H;

        public static void Install()
        {
            H = new Harmony("headless.essentials");
            Patch("AppInfo", "PlatformGetVersionString", nameof(VersionString));
            Patch("AppInfo", "PlatformGetBuild", nameof(BuildString));
            Patch("AppInfo", "PlatformGetPackageName", nameof(Package));
            Patch("Launcher", "PlatformOpenAsync", nameof(OpenAsync), typeof(Uri));
            Patch("Share", "PlatformRequestAsync", nameof(ShareFiles), typeof(Xamarin.Essentials.ShareMultipleFilesRequest));
            Patch("Preferences", "PlatformContainsKey", nameof(ContainsKey));
            // PlatformGet<string> shares canonical code with every reference-type T, and Harmony's patch of the
            // closed MethodInfo is not hit through Get<__Canon>: patch the public string overloads instead.
            Patch("Preferences", "Get", nameof(GetString), typeof(string), typeof(string), typeof(string));
            Patch("Preferences", "Set", nameof(SetString), typeof(string), typeof(string), typeof(string));
        }

        static void Patch(string type, string method, string prefix, params Type[] args)
        {
            var t = typeof(Xamarin.Essentials.MainThread).Assembly.GetType("Xamarin.Essentials." + type, true);
            var m = AccessTools.Method(t, method, args.Length == 0 ? null : args) ?? throw new MissingMethodException(type, method);
            H.Patch(m, prefix: new HarmonyMethod(AccessTools.Method(typeof(HeadlessEssentials), prefix)));
        }

        // Prefixes: parameter names must match the originals; return false = skip the throwing original.
        static bool VersionString(ref string __result) { __result = Version; return false; }
        static bool BuildString(ref string __result) { __result = Build; return false; }
        static bool Package(ref string __result) { __result = PackageName; return false; }
        static bool OpenAsync(Uri uri, ref Task __result) { HeadlessForms.OpenUriHandler?.Invoke(uri); __result = Task.CompletedTask; return false; }
        static bool ShareFiles(Xamarin.Essentials.ShareMultipleFilesRequest request, ref Task __result)
        {
            foreach (var file in request.Files) { Phone.Shared = file.FullPath; Acr.UserDialogs.UserDialogs.Show($"[share] {request.Title}: {file.FullPath}"); }
            __result = Task.CompletedTask;
            return false;
        }
        static string K(string key, string sharedName) => (sharedName ?? "") + "\u0001" + key;
        static bool ContainsKey(string key, string sharedName, ref bool __result) { __result = Store.ContainsKey(K(key, sharedName)); return false; }

        static bool GetString(string key, string defaultValue, string sharedName, ref string __result)
        { __result = Store.TryGetValue(K(key, sharedName), out var v) ? v : defaultValue; return false; }
        static bool SetString(string key, string value, string sharedName)
        { if (value == null) Store.TryRemove(K(key, sharedName), out _); else Store[K(key, sharedName)] = value; return false; }
    }
}
