/*
 * Hooks the current AppDomain's AssemblyResolve event so that assemblies the runtime cannot find
 * are looked up by simple name in a configured set of directories, but only when that name maps to
 * a file on an allow list. Install takes effect once, under a lock, and fixes the search
 * directories (made absolute, existing ones only, without duplicates) and the allowed file names
 * (with .dll appended where missing). On each request OnResolve skips framework and resource names
 * and returns an assembly of the same simple name if one is already loaded. Failing that, it tries
 * a cached path, then each search directory and its lib subfolder, and caches the location that
 * worked.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DocumentCapture.Utility
{
    public static class ConnectorAssemblyResolver
    {
        /// <summary>
        /// Absolute, existing, case-insensitively unique directories, set only by the first Install
        /// call.
        /// </summary>
        private static string[] _searchDirs = Array.Empty<string>();
        /// <summary>
        /// Allowed file names, each ending in .dll and compared ordinally with case ignored.
        /// </summary>
        private static HashSet<string> _allowedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _lock = new object();
        /// <summary>
        /// Guarded by _lock so that a second Install neither re-reads the settings nor subscribes
        /// OnResolve twice.
        /// </summary>
        private static bool _installed;

        // 解決済みパスを保持
        private static readonly ConcurrentDictionary<string, string> _pathCache =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Null arguments become empty arrays, and an empty directory list or allow list makes
        /// every request return null. Calls after the first are ignored, even when their arguments
        /// differ.
        /// </summary>
        public static void Install(string[] searchDirectories, string[] allowedFileNames) // allowedFileNames: ["DropboxConnector.dll", ...]
        {
            if (searchDirectories == null) searchDirectories = Array.Empty<string>();
            if (allowedFileNames  == null) allowedFileNames  = Array.Empty<string>();

            lock (_lock)
            {
                if (_installed) return;
                _searchDirs = NormalizeDirs(searchDirectories);
                _allowedFiles = NormalizeAllowed(allowedFileNames);
                AppDomain.CurrentDomain.AssemblyResolve += OnResolve;
                _installed = true;
            }
        }

        private static Assembly OnResolve(object sender, ResolveEventArgs e)
        {
            var asmName = new AssemblyName(e.Name);
            var simpleName = asmName.Name;

            if (ShouldIgnore(simpleName))
                return null;

            
            // The allow check works on file names, so a request for DropboxConnector passes only
            // if DropboxConnector.dll, in any case, was allowed.
            var fileName = simpleName + ".dll";

            if (!_allowedFiles.Contains(fileName))
                return null;

            // Reusing an assembly that is already in the domain avoids loading a second copy under
            // the same simple name; the match ignores version and culture.
            var already = FindAlreadyLoaded(simpleName);
            if (already != null)
                return already;

            // キャッシュ済みパスがあれば最優先
            if (_pathCache.TryGetValue(simpleName, out var cached) && File.Exists(cached))
            {
                // If the cached file exists but fails to load, the search falls through to the
                // directories.
                var asmFromCache = TryLoad(cached, simpleName);
                if (asmFromCache != null) return asmFromCache;
            }

            // BaseDirectory の絶対パスを先に確定（相対ディレクトリから解決）
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;

            for (var i = 0; i <  _searchDirs.Length; i++)
            {
                var dir = _searchDirs[i];
                
                // NormalizeDirs already made the entries absolute, so normally dir is kept as it
                // is.
                var connectorDir = Path.IsPathRooted(dir) ? dir : Path.Combine(baseDir, dir);
                var candidate = Path.Combine(connectorDir, fileName);
                var candidateLib = Path.Combine(connectorDir, "lib", fileName);

                // The file directly in a directory is tried before its lib subfolder. With dirs
                // [A, B] the order is A\X.dll, A\lib\X.dll, B\X.dll, B\lib\X.dll, and the first
                // one that loads wins.
                var asm = TryLoad(candidate, simpleName) ?? TryLoad(candidateLib, simpleName);
                if (asm != null)
                {
                    // The cache falls back to candidate, the non-lib path, only when reading
                    // Location throws, even if the lib copy was the one loaded.
                    _pathCache[simpleName] = GetAssemblyLocationSafe(asm) ?? candidate;
                    return asm;
                }
            }

            // Returning null lets the runtime report its normal load failure.
            return null; // フォールバック（無限ループしない）
        }

        private static string[] NormalizeDirs(string[] dirs)
        {
            // 相対なら BaseDirectory からの絶対に変換
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var list = new List<string>();
            for (var i = 0; i < dirs.Length; i++)
            {
                var d = dirs[i];
                if (string.IsNullOrWhiteSpace(d)) continue;
                var full = Path.IsPathRooted(d) ? d : Path.Combine(baseDir, d);
                // Directories missing at Install time are dropped for good, because the list is
                // never rebuilt.
                if (!Directory.Exists(full)) continue;
                if (!ContainsIgnoreCase(list, full)) list.Add(full);
            }
            return list.ToArray();
        }

        private static HashSet<string> NormalizeAllowed(string[] files)
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < files.Length; i++)
            {
                var f = files[i];
                if (string.IsNullOrWhiteSpace(f)) continue;

                // 許可名は「DropboxConnector.dll」など。拡張子が無ければ .dll を付与。
                var withExt = f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? f : f + ".dll";
                if (!set.Contains(withExt)) set.Add(withExt);
            }
            return set;
        }

        private static bool ShouldIgnore(string name)
        {
            if (string.IsNullOrEmpty(name)) return true;

            // 衛星アセンブリは飛ばす（無限ループ防止）
            if (name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
                return true;

            // よくあるシステム/FW名
            if (string.Equals(name, "mscorlib", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(name, "netstandard",StringComparison.OrdinalIgnoreCase)) return true;
            // Names under the System. or Microsoft. prefixes are left to the runtime even if they
            // are on the allow list.
            if (name.StartsWith("System.",    StringComparison.OrdinalIgnoreCase)) return true;
            if (name.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase)) return true;

            return false;
        }

        private static Assembly FindAlreadyLoaded(string simpleName)
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            for (var i = 0; i < asms.Length; i++)
            {
                try
                {
                    // GetName can throw for some assemblies, and such entries are skipped rather
                    // than ending the scan.
                    var n = asms[i].GetName();
                    if (n != null && string.Equals(n.Name, simpleName, StringComparison.OrdinalIgnoreCase))
                        return asms[i];
                }
                catch { /* 動的/読み込み中 などは無視 */ }
            }
            return null;
        }

        /// <summary>
        /// Loads by assembly name first and falls back to LoadFrom on the path only if a step
        /// throws, for example when reading metadata from a file that is not an assembly. A name
        /// mismatch returns null without trying the fallback.
        /// </summary>
        private static Assembly TryLoad(string path, string simpleName)
        {
            try
            {
                // Alt回避：先に名前でロードできるなら使う
                if (!File.Exists(path)) return null;

                // Reads only the name from the file's metadata; a file whose assembly name differs
                // from the requested one yields null, so a renamed dll is not loaded.
                var an = AssemblyName.GetAssemblyName(path); // メタのみ読む（安全）
                if (!string.Equals(an.Name, simpleName, StringComparison.OrdinalIgnoreCase))
                    return null; // 間違ったdllを掴むのを防止

                // 名前ロード（Alt[0]_...パスはここを通らない）
                return Assembly.Load(an);
            }
            catch
            {
                // フォールバック：ファイルロード（Altが付く可能性あり）
                try { return File.Exists(path) ? Assembly.LoadFrom(path) : null; } catch { return null; }
            }
        }

        private static bool ContainsIgnoreCase(List<string> list, string value)
        {
            for (var i = 0; i < list.Count; i++)
                if (string.Equals(list[i], value, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        private static string GetAssemblyLocationSafe(Assembly asm)
        {
            // Location can throw for some assemblies, and null then tells OnResolve to cache its
            // own path instead.
            try { return asm.Location; } catch { return null; }
        }
    }
}
