/*
 * Fills a case-insensitive name-to-texture cache, plus a set of names whose render failed, which
 * both fill paths skip so a name is not rendered again. WarmUpStep spreads the work out, handling
 * one queued monster per call, and EnsureAll renders a chosen set at once. ExportAll runs
 * EnsureAll over the whole catalog and writes the results to disk. Each render builds a posed
 * clone or falls back to mesh copies, trims stray parts in MainBounds, photographs the result in
 * Photograph, and destroys the studio in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using MonsterRoulette.Spawning;
using UnityEngine;

namespace MonsterRoulette.UI
{
    /// <summary>
    /// Renders a 3D portrait of every monster prefab for the tile icons: the prefab is
    /// cloned into a temporary studio object ('MR_PortraitStudio' near Y -4000),
    /// its animation is sampled for 0.25s, all behaviour/helper scripts are removed, effect/debug
    /// renderers are hidden, a temporary camera + three lights render it and then everything is
    /// destroyed - no gameplay script ever runs on the clone. If no posed clone can be built,
    /// static mesh copies are used instead. Results are cached per monster name.
    /// </summary>
    internal static class PortraitCache
    {
        /// <summary>
        /// Square texture edge in pixels; 256 × 256 = 65536 pixels, which sets the sample count in
        /// HasContent.
        /// </summary>
        private const int Size = 256;
        private static readonly Vector3 StudioPos = new Vector3(0f, -4000f, 0f);
        /// <summary>
        /// Everything in the studio goes on this layer, and the camera and lights see only it.
        /// </summary>
        private const int StudioLayer = 31;

        /// <summary>
        /// Case-insensitive, so "Tick" and "tick" share one entry.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> Portraits =
            new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> Failed =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Null until the first WarmUpStep that finds an EnemyDirector, and again after ResetQueue.
        /// </summary>
        private static Queue<KeyValuePair<string, EnemySetup>> _todo;

        public static Texture2D Get(string name)
        {
            // The Unity null check on t also rejects a texture that has been destroyed, returning
            // null as for a missing or null name.
            return name != null && Portraits.TryGetValue(name, out Texture2D t) && t != null ? t : null;
        }

        /// <summary>Renders at most one portrait per call.</summary>
        public static void WarmUpStep()
        {
            if (_todo == null)
            {
                // Without a director the queue stays null, so the next call tries to build it
                // again.
                if (EnemyDirector.instance == null)
                    return;
                _todo = new Queue<KeyValuePair<string, EnemySetup>>();
                // The queue is a snapshot, so monsters the catalog lists later are only picked up
                // after ResetQueue.
                foreach (var kv in MonsterCatalog.AllEnemies())
                    if (!Portraits.ContainsKey(kv.Key) && !Failed.Contains(kv.Key))
                        _todo.Enqueue(kv);
            }
            if (_todo.Count == 0)
                return;
            var item = _todo.Dequeue();
            // Checked again because EnsureAll may have handled this name after it was queued.
            if (Portraits.ContainsKey(item.Key) || Failed.Contains(item.Key))
                return;
            Texture2D tex = null;
            // An exception is only logged at debug level and counts as a failure, so the name
            // lands in Failed and is not retried.
            try { tex = Render(item.Value); }
            catch (Exception e) { Plugin.Log.LogDebug($"Portrait for {item.Key} failed: {e.Message}"); }
            // A null result (no parent, nothing to draw or a blank photo) is recorded as a failure
            // just like an exception.
            if (tex != null) Portraits[item.Key] = tex; else Failed.Add(item.Key);
        }

        /// <summary>Drops the queue so the next warm-up step fills it again.</summary>
        public static void ResetQueue()
        {
            // Portraits and Failed are kept, so the rebuilt queue holds only names not yet tried.
            _todo = null;
        }

        /// <summary>Renders portraits for exactly these monster names, synchronously, if they are loadable.</summary>
        public static void EnsureAll(string[] names)
        {
            if (names == null)
                return;
            // Names that are not in the catalog are skipped without notice.
            var wanted = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
            foreach (var kv in MonsterCatalog.AllEnemies())
            {
                if (!wanted.Contains(kv.Key) || Portraits.ContainsKey(kv.Key) || Failed.Contains(kv.Key))
                    continue;
                Texture2D tex = null;
                try { tex = Render(kv.Value); }
                catch (Exception e) { Plugin.Log.LogDebug($"Portrait for {kv.Key} failed: {e.Message}"); }
                if (tex != null) Portraits[kv.Key] = tex; else Failed.Add(kv.Key);
            }
        }

        /// <summary>Renders (if needed) all portraits and writes them as PNG to BepInEx/MonsterRoulette/portraits. Returns the count.</summary>
        public static int ExportAll(out string folder)
        {
            folder = Path.Combine(Paths.BepInExRootPath, "MonsterRoulette", "portraits");
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(folder);
            List<string> keys = new List<string>();
            foreach (var kv in MonsterCatalog.AllEnemies())
                keys.Add(kv.Key);
            EnsureAll(keys.ToArray());
            int saved = 0;
            foreach (string k in keys)
            {
                var p = Get(k);
                if (p == null) continue;
                // Characters that are invalid in file names become separators joined by
                // underscores, e.g. "Head/Grab" becomes "Head_Grab.png".
                string f = string.Join("_", k.Split(Path.GetInvalidFileNameChars())) + ".png";
                // Writes over any file of the same name.
                File.WriteAllBytes(Path.Combine(folder, f), p.EncodeToPNG());
                saved++;
            }
            // Lists every name in Failed, including failures from earlier warm-up steps, not just
            // this export.
            string failedNames = string.Join(", ", Failed);
            Plugin.Log.LogInfo($"MonsterRoulette: saved {saved} portraits to {folder}. No portrait: {(failedNames.Length > 0 ? failedNames : "-")}");
            return saved;
        }

        private static Texture2D Render(EnemySetup setup)
        {
            // With no parent there is nothing to clone or copy, and the caller treats null as a
            // failure.
            EnemyParent parent = MonsterCatalog.FindEnemyParent(setup);
            if (parent == null) return null;

            var studio = new GameObject("MR_PortraitStudio");
            studio.hideFlags = HideFlags.HideAndDontSave;
            studio.transform.position = StudioPos;
            try
            {
                // Strategy 1: pose-sampled animated clone.
                List<Renderer> parts = BuildPosedCopy(parent, studio.transform, setup.name);
                // Strategy 2: mesh-only static copy (fallback).
                if (parts == null || parts.Count == 0)
                    parts = BuildMeshCopy(parent, studio.transform);
                // BuildMeshCopy returns a list and never null, so only emptiness needs checking
                // here.
                if (parts.Count == 0)
                    return null;
                var bounds = MainBounds(parts);
                return Photograph(studio, bounds, ViewFor(setup.name));
            }
            finally
            {
                // Removes the clone, the mesh copies, the camera and the lights together, because
                // all are parented under the studio; it runs even when a step throws.
                UnityEngine.Object.DestroyImmediate(studio);
            }
        }

        /// <summary>Clone the prefab, strip most behaviour, sample its animation once,
        /// and keep disabled and effect renderers hidden so the photo is a clean look-alike.</summary>
        private static List<Renderer> BuildPosedCopy(EnemyParent parent, Transform studio, string setupName)
        {
            GameObject src = parent.gameObject;
            // The path is taken on the source before cloning so the matching child can be found in
            // the clone by the same path; an empty string means EnableObject is the root itself.
            string enablePath = parent.EnableObject != null ? PathTo(src.transform, parent.EnableObject.transform) : null;

            bool wasActive = src.activeSelf;
            GameObject clone;
            try
            {
                // Deactivating the source first makes the clone start inactive, so its scripts are
                // not enabled during Instantiate; the finally restores the source's own state.
                src.SetActive(false);
                clone = UnityEngine.Object.Instantiate(src, studio);
            }
            catch (Exception e)
            {
                Plugin.Log.LogDebug($"Portrait clone of {setupName} failed: {e.Message}");
                return null;
            }
            finally { src.SetActive(wasActive); }

            clone.hideFlags = HideFlags.HideAndDontSave;
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.identity;

            // Remove all other components (in passes so components that depend on others go first).
            for (int pass = 0; pass < 4; pass++)
            {
                // Up to four passes; a component that another one depends on may only be removable
                // after the dependent is gone, and the loop stops after a pass with nothing left
                // to try.
                bool any = false;
                foreach (var c in clone.GetComponentsInChildren<Component>(true))
                {
                    // Entries destroyed earlier in the same pass, and missing scripts, compare
                    // equal to null.
                    if (c == null) continue;
                    // These kept types are all that is needed to pose and draw the model.
                    if (c is Transform || c is MeshFilter || c is MeshRenderer || c is SkinnedMeshRenderer || c is Animator)
                        continue;
                    try { UnityEngine.Object.DestroyImmediate(c); any = true; } catch { }
                }
                if (!any) break;
            }

            // Show only the 'alive' body the prefab uses (prefabs often ship with several variants disabled).
            if (enablePath != null)
            {
                // If Find returns null the step is skipped, leaving the clone's children as they
                // were.
                Transform et = enablePath.Length == 0 ? clone.transform : clone.transform.Find(enablePath);
                if (et != null) et.gameObject.SetActive(true);
            }

            // Includes inactive objects so that anything switched on later is also on the layer
            // that only the studio camera and lights use.
            foreach (Transform t in clone.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = StudioLayer;

            // Only Transform, mesh, renderer and Animator components remain at this point, so
            // activating the clone runs no gameplay code.
            clone.SetActive(true);

            // Sample the animation.
            foreach (Animator a in clone.GetComponentsInChildren<Animator>())
            {
                try
                {
                    // fireEvents is off so no animation events fire, and AlwaysAnimate stops
                    // culling from skipping the update. Update(0) sets up the animator and
                    // Update(0.25f) moves it a quarter second in; on any error the pose stays as
                    // cloned.
                    a.fireEvents = false;
                    a.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                    a.Update(0f);
                    a.Update(0.25f);
                }
                catch { }
            }

            // Hide disabled and effect renderers, keep the rest.
            var result = new List<Renderer>();
            // Without the includeInactive flag, only renderers on active objects are returned.
            foreach (Renderer rend in clone.GetComponentsInChildren<Renderer>())
            {
                // Disabled renderers stay off and effect-like ones are switched off, so the camera
                // never draws them.
                if (!rend.enabled || !rend.gameObject.activeInHierarchy || IsEffect(rend))
                {
                    rend.enabled = false;
                    continue;
                }
                var smr = rend as SkinnedMeshRenderer;
                if (smr != null)
                {
                    // Makes the skinned mesh keep updating, with bounds recalculated whether or
                    // not it is in view, which MainBounds relies on.
                    smr.updateWhenOffscreen = true;
                }
                rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                rend.receiveShadows = false;
                result.Add(rend);
            }
            return result;
        }

        /// <summary>Static mesh copies of the prefab's renderers, placed relative to its root.</summary>
        private static List<Renderer> BuildMeshCopy(EnemyParent parent, Transform studio)
        {
            var result = new List<Renderer>();
            Transform root = parent.transform;
            // Multiplying by the root's inverse gives each renderer's placement relative to the
            // prefab root, and applying that as a local transform under the studio keeps the
            // parts' layout.
            var toRoot = root.worldToLocalMatrix;
            foreach (Renderer rend in root.GetComponentsInChildren<Renderer>(true))
            {
                Mesh mesh = null;
                var smr = rend as SkinnedMeshRenderer;
                // Skinned meshes are copied as their shared mesh, so this fallback shows the rest
                // shape rather than an animated pose.
                if (smr != null)
                    mesh = smr.sharedMesh;
                else if (rend is MeshRenderer)
                {
                    MeshFilter mf = rend.GetComponent<MeshFilter>();
                    if (mf != null) mesh = mf.sharedMesh;
                }
                if (mesh == null || !rend.enabled || IsEffect(rend))
                    continue;
                // Only objects below EnableObject (or below the root) must be active; the top
                // object itself is not checked.
                if (!ActiveBelow(rend.transform, parent.EnableObject != null ? parent.EnableObject.transform : root))
                    continue;
                var go = new GameObject("part");
                go.hideFlags = HideFlags.HideAndDontSave;
                go.layer = StudioLayer;
                go.transform.SetParent(studio, false);
                Matrix4x4 lm = toRoot * rend.transform.localToWorldMatrix;
                // Column 3 of the matrix is the translation; lossyScale is an approximation when
                // the matrix contains skew.
                go.transform.localPosition = lm.GetColumn(3);
                go.transform.localRotation = lm.rotation;
                go.transform.localScale = lm.lossyScale;
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterials = rend.sharedMaterials;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                result.Add(mr);
            }
            return result;
        }

        /// <summary>
        /// Walks from t up to but not including top and returns false at the first inactive object;
        /// if top is not an ancestor, the whole chain up to the scene root is checked.
        /// </summary>
        private static bool ActiveBelow(Transform t, Transform top)
        {
            for (Transform cur = t; cur != null && cur != top; cur = cur.parent)
                if (!cur.gameObject.activeSelf)
                    return false;
            return true;
        }

        /// <summary>
        /// Builds a slash path from the root's child down to the target, the form Transform.Find
        /// accepts: root → Body → Mesh gives "Body/Mesh".
        /// </summary>
        private static string PathTo(Transform root, Transform target)
        {
            if (target == root) return "";
            var parts = new List<string>();
            for (Transform t = target; t != null && t != root; t = t.parent)
                parts.Insert(0, t.name);
            return string.Join("/", parts.ToArray());
        }

        /// <summary>
        /// Returns the direction from the model centre to the camera. A positive pitch such as 50°
        /// turns forward downward, which places the camera below the model; the negative pitches
        /// place it above.
        /// </summary>
        private static Vector3 ViewFor(string setupName)
        {
            string lower = (setupName ?? "").ToLowerInvariant();
            // Ceiling monsters: seen from below.
            if (lower.Contains("ceiling") || lower.Contains("peeper"))
                return Quaternion.Euler(50f, -20f, 0f) * Vector3.forward;
            // Tick and tiny heads: from slightly above and in front.
            if (lower.Contains("tick") || lower.Contains("gnome") || lower.Contains("head grab") || lower.Contains("headgrab"))
                return Quaternion.Euler(-30f, -25f, 0f) * Vector3.forward;
            // Default: from the front, slightly above and to the side.
            return Quaternion.Euler(-12f, -28f, 0f) * Vector3.forward;
        }

        /// <summary>
        /// Tests object names case-insensitively, then the shader names of all shared materials;
        /// either match marks the renderer as an effect.
        /// </summary>
        private static bool IsEffect(Renderer r)
        {
            string n = r.gameObject.name.ToLowerInvariant();
            if (n.Contains("debug") || n.Contains("collision") || n.Contains("effect") ||
                n.Contains("particle") || n.Contains("death") || n.Contains("gib") || n.Contains("trigger"))
                return true;
            foreach (Material mat in r.sharedMaterials)
            {
                if (mat == null || mat.shader == null) continue;
                string s = mat.shader.name.ToLowerInvariant();
                if (s.Contains("particle") || s.Contains("additive")) return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the per-axis median of renderer centres; for an even count, index Count/2 picks
        /// the upper middle. Centres at x = 0, 1, 10 give a median x of 1, so a part centred at 10
        /// is more than 4 away and is hidden.
        /// </summary>
        private static Bounds MainBounds(List<Renderer> renderers)
        {
            var centers = new List<Vector3>();
            foreach (Renderer r in renderers) centers.Add(r.bounds.center);
            var xs = centers.ConvertAll(c => c.x); xs.Sort();
            var ys = centers.ConvertAll(c => c.y); ys.Sort();
            var zs = centers.ConvertAll(c => c.z); zs.Sort();
            Vector3 median = new Vector3(xs[xs.Count / 2], ys[ys.Count / 2], zs[zs.Count / 2]);
            Bounds? main = null;
            foreach (Renderer r in renderers)
            {
                // Far-away or way-too-big parts = stray effect objects that passed the checks above.
                if (Vector3.Distance(r.bounds.center, median) > 4f || r.bounds.size.magnitude > 12f)
                {
                    r.enabled = false;
                    continue;
                }
                if (!main.HasValue)
                    main = r.bounds;
                else
                {
                    Bounds b = main.Value;
                    b.Encapsulate(r.bounds);
                    main = b;
                }
            }
            // If every part was rejected, the first renderer's bounds are used so the caller
            // always gets a frame.
            return main ?? renderers[0].bounds;
        }

        private static Texture2D Photograph(GameObject studio, Bounds bounds, Vector3 dir)
        {
            // Distance so the bounding sphere fits the square viewport (vertical FOV 30 deg) with margin.
            float radius = Mathf.Max(0.2f, bounds.extents.magnitude);
            // The half field of view is 15° and sin 15° ≈ 0.2588, so the distance is about 3.94 ×
            // radius; a radius of 1 puts the camera about 3.94 away. The 0.2 floor keeps tiny
            // models from pulling the camera right onto the centre.
            float distance = radius / Mathf.Sin(Mathf.Deg2Rad * 15f) * 1.02f;

            var camGo = new GameObject("MR_PortraitCam");
            camGo.hideFlags = HideFlags.HideAndDontSave;
            camGo.transform.SetParent(studio.transform, false);
            camGo.transform.position = bounds.center + dir * distance;
            camGo.transform.LookAt(bounds.center);
            var cam = camGo.AddComponent<Camera>();
            // A disabled camera draws only on the explicit Render call below, never during normal
            // frames.
            cam.enabled = false;
            cam.cullingMask = 1 << StudioLayer; // studio layer only
            cam.clearFlags = CameraClearFlags.SolidColor;
            // The background is fully transparent, so alpha marks model pixels for HasContent and
            // for the PNG export.
            cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            cam.fieldOfView = 30f;
            cam.nearClipPlane = 0.01f;
            // Reaches well past the far side of the bounding sphere.
            cam.farClipPlane = distance + radius * 4f;
            cam.allowHDR = false;
            cam.allowMSAA = true;

            // Three lights: warm key (front-down), cool fill (left) and crimson rim (behind).
            AddLight(studio, Quaternion.LookRotation(-dir + Vector3.down * 0.4f + Vector3.right * 0.5f), new Color(1f, 0.95f, 0.88f), 1.25f);
            // All three are directional lights aimed relative to the view direction, so the
            // lighting is the same whatever angle ViewFor chose.
            AddLight(studio, Quaternion.LookRotation(-dir + Vector3.left * 0.8f), new Color(0.55f, 0.65f, 1f), 0.6f);
            AddLight(studio, Quaternion.LookRotation(dir + Vector3.down * 0.3f), new Color(1f, 0.35f, 0.3f), 0.9f);

            // Fog and ambient settings are global for the scene, so they are saved here and
            // restored in the finally.
            bool prevFog = RenderSettings.fog;
            UnityEngine.Rendering.AmbientMode prevAmbientMode = RenderSettings.ambientMode;
            Color prevAmbient = RenderSettings.ambientLight;
            // Taken from Unity's temporary pool with a 24-bit depth buffer and released in the
            // finally.
            var rt = RenderTexture.GetTemporary(Size, Size, 24, RenderTextureFormat.ARGB32);
            rt.antiAliasing = 4;
            RenderTexture prev = RenderTexture.active;
            try
            {
                RenderSettings.fog = false;
                RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
                RenderSettings.ambientLight = new Color(0.45f, 0.45f, 0.5f);
                cam.targetTexture = rt;
                cam.Render();
                // ReadPixels copies from whatever RenderTexture is active, so it must be set
                // before the read.
                RenderTexture.active = rt;
                var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
                tex.hideFlags = HideFlags.HideAndDontSave;
                tex.filterMode = FilterMode.Bilinear;
                tex.ReadPixels(new Rect(0f, 0f, Size, Size), 0, 0);
                tex.Apply();
                // Ownership of a non-blank texture passes to the caller, which caches it.
                if (HasContent(tex)) return tex;
                // A blank photo is never cached, so it is destroyed here instead of staying in memory.
                UnityEngine.Object.DestroyImmediate(tex);
                return null;
            }
            finally
            {
                // Restores the previous active target before the temporary texture is released.
                RenderTexture.active = prev;
                cam.targetTexture = null;
                RenderTexture.ReleaseTemporary(rt);
                RenderSettings.fog = prevFog;
                RenderSettings.ambientMode = prevAmbientMode;
                RenderSettings.ambientLight = prevAmbient;
            }
        }

        private static void AddLight(GameObject studio, Quaternion rot, Color col, float intensity)
        {
            var go = new GameObject("MR_PortraitLight");
            go.hideFlags = HideFlags.HideAndDontSave;
            go.transform.SetParent(studio.transform, false);
            go.transform.rotation = rot;
            var l = go.AddComponent<Light>();
            l.type = LightType.Directional;
            l.color = col;
            l.intensity = intensity;
            // The lights affect only the studio layer and so never light the game scene.
            l.cullingMask = 1 << StudioLayer;
            l.shadows = LightShadows.None;
        }

        /// <summary>
        /// Samples every 7th pixel: 65536 pixels give 9363 samples, and the threshold 65536 / 7 /
        /// 50 = 187 means at least 188 samples must be opaque-ish and not near black.
        /// </summary>
        private static bool HasContent(Texture2D tex)
        {
            Color32[] px = tex.GetPixels32();
            int filled = 0;
            for (int i = 0; i < px.Length; i += 7) // subsample ~9k of 65k pixels
                if (px[i].a > 40 && px[i].r + px[i].g + px[i].b > 30)
                    filled++;
            return filled > px.Length / 7 / 50; // >2% of samples = the monster covers at least 2% of the square
        }
    }
}
