using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using PhantomBrigade;
using QFSW.QC;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The boot scene as the engine loads it: its objects, each serialized engine-object reference filled with a
    /// fresh object of its type under its owner, lists and arrays empty but for those read from their first entry.
    /// </summary>
    public static class Scene
    {
        // How far references are followed from a scene object: its fields, their objects' fields, and so on; a
        // type is not made again under an object of its own type.
        private const int depthLimit = 8;
        private static readonly List<Type> filling = new List<Type>();

        private static readonly Assembly game = typeof(Heartbeat).Assembly;

        /// <summary>The view types the loader's one group instantiates: every non-abstract CIView.</summary>
        private static IEnumerable<Type> ViewTypes() => GameTypes().Where(t => t.IsSubclassOf(typeof(CIView)) && !t.IsAbstract && !t.ContainsGenericParameters);

        /// <summary>
        /// The other scene objects: behaviours of the game or its libraries that the game's code reaches through a
        /// static instance of their own type (<c>ins</c>, <c>instance</c>, <c>Instance</c>) or through the static
        /// fields that their Awake sets, and that it does not make itself.
        /// </summary>
        private static IEnumerable<Type> SingletonTypes()
        {
            HashSet<MemberInfo> read = StaticsRead();
            return GameTypes().Concat(typeof(QuantumConsole).Assembly.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(MonoBehaviour)) && !t.IsAbstract && !t.ContainsGenericParameters && !t.IsSubclassOf(typeof(CIView)) && t != typeof(CIViewLoader) && t != typeof(Heartbeat)
                    && (new[] { "ins", "instance", "Instance" }.Any(name => Instance(t, name) is MemberInfo m && read.Contains(m))
                        || t.Assembly == game && t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is MethodInfo awake
                            && Calls(awake, 0x80, 0x80).Any(c => c.Item2.DeclaringType == t && read.Contains(c.Item2))))
                .OrderBy(t => t.FullName);
        }

        // The static field or property getter of that name holding the type itself.
        private static MemberInfo Instance(Type t, string name)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            if (t.GetField(name, flags) is FieldInfo field && field.FieldType == t)
                return field;
            return t.GetProperty(name, flags) is PropertyInfo property && property.PropertyType == t ? property.GetMethod : null;
        }

        // Static fields loaded and methods called by the game's code, outside instance methods of their own type.
        private static HashSet<MemberInfo> StaticsRead()
        {
            var read = new HashSet<MemberInfo>();
            foreach (Type t in GameTypes())
                foreach (MethodBase method in Methods(t))
                    foreach ((int at, MemberInfo member) in Calls(method, 0x7E, 0x28))
                        if (method.IsStatic || member.DeclaringType != t)
                            read.Add(member);
            return read;
        }

        private static Dictionary<FieldInfo, List<Type>> lookedUpOn;

        // The components that the game's code looks up on the object a field refers to (GetComponent<T>() or
        // GetComponentInChildren<T>() on it).
        private static List<Type> LookedUpOn(FieldInfo field)
        {
            if (lookedUpOn == null)
            {
                lookedUpOn = new Dictionary<FieldInfo, List<Type>>();
                foreach (Type t in GameTypes())
                    foreach (MethodBase method in Methods(t))
                    {
                        byte[] il = Body(method);
                        foreach ((int at, MemberInfo member) in Calls(method, 0x6F, 0x28))
                            if (member is MethodInfo call && call.IsGenericMethod && call.Name is "GetComponent" or "GetComponentInChildren" && call.GetParameters().Length == 0
                                && (at >= 6 && il[at - 6] == 0x02 && il[at - 5] == 0x7B ? Member(method, il, at - 4)
                                    // or on a copy made of it on the spot: Instantiate(field).GetComponent<T>()
                                    : at >= 10 && il[at - 10] == 0x7B && il[at - 5] == 0x28 && Member(method, il, at - 4)?.Name == "Instantiate" ? Member(method, il, at - 9) : null) is FieldInfo on
                                && !call.GetGenericArguments()[0].IsAbstract
                                && !(call.Name == "GetComponentInChildren" && NullChecked(method, il, at + 5)))
                            {
                                if (!lookedUpOn.TryGetValue(on, out List<Type> types))
                                    lookedUpOn[on] = types = new List<Type>();
                                if (!types.Contains(call.GetGenericArguments()[0]))
                                    types.Add(call.GetGenericArguments()[0]);
                            }
                        // or on a copy of it kept in a local: var copy = Instantiate(field[.gameObject]); ... copy.GetComponent<T>()
                        foreach ((int at, MemberInfo member) in Calls(method, 0x28, 0x28))
                        {
                            if (member.Name != "Instantiate" || at + 6 >= il.Length
                                || !((at >= 5 && il[at - 5] == 0x7B ? Member(method, il, at - 4)
                                    : at >= 10 && il[at - 10] == 0x7B && Member(method, il, at - 4)?.Name == "get_gameObject" ? Member(method, il, at - 9) : null) is FieldInfo on))
                                continue;
                            int local = il[at + 5] >= 0x0A && il[at + 5] <= 0x0D ? il[at + 5] - 0x0A : il[at + 5] == 0x13 ? il[at + 6] : -1;
                            foreach ((int get, MemberInfo looked) in Calls(method, 0x6F, 0x6F))
                                if (local >= 0 && get > at && looked is MethodInfo call && call.IsGenericMethod && call.Name == "GetComponent" && call.GetParameters().Length == 0
                                    && !call.GetGenericArguments()[0].IsAbstract && (local < 4 ? il[get - 1] == 0x06 + local : il[get - 2] == 0x11 && il[get - 1] == local))
                                {
                                    if (!lookedUpOn.TryGetValue(on, out List<Type> types))
                                        lookedUpOn[on] = types = new List<Type>();
                                    if (!types.Contains(call.GetGenericArguments()[0]))
                                        types.Add(call.GetGenericArguments()[0]);
                                }
                        }
                    }
                // And on a copy of it that a method makes of its object argument (Instantiate, then GetComponent<T>() on the copy):
                // the object field loaded last before the call is that argument.
                var copying = new Dictionary<MethodBase, List<Type>>();
                foreach (Type t in GameTypes())
                    foreach (MethodBase method in Methods(t))
                        if (method.GetParameters().Any(p => p.ParameterType == typeof(GameObject)) && Calls(method, 0x28, 0x6F).Any(c => c.Item2.Name == "Instantiate"))
                        {
                            var looked = Calls(method, 0x28, 0x6F).Select(c => c.Item2).OfType<MethodInfo>()
                                .Where(m => m.IsGenericMethod && m.Name == "GetComponent" && m.GetParameters().Length == 0 && !m.GetGenericArguments()[0].IsAbstract).Select(m => m.GetGenericArguments()[0]).ToList();
                            if (looked.Count > 0)
                                copying[method] = looked;
                        }
                foreach (Type t in GameTypes())
                    foreach (MethodBase method in Methods(t))
                    {
                        var loads = Calls(method, 0x7B, 0x7B).Where(c => c.Item2 is FieldInfo f && f.FieldType == typeof(GameObject)).ToList();
                        foreach ((int at, MemberInfo member) in Calls(method, 0x28, 0x6F))
                            if (member is MethodBase call && copying.TryGetValue(call, out List<Type> looked) && loads.LastOrDefault(l => l.Item1 < at).Item2 is FieldInfo on)
                            {
                                if (!lookedUpOn.TryGetValue(on, out List<Type> types))
                                    lookedUpOn[on] = types = new List<Type>();
                                types.AddRange(looked.Except(types).ToList());
                            }
                    }
            }
            return lookedUpOn.TryGetValue(field, out List<Type> found) ? found : new List<Type>();
        }

        // The member that the token at this place in the method's instructions names, if it names one.
        private static MemberInfo Member(MethodBase method, byte[] il, int at)
        {
            try { return method.Module.ResolveMember(BitConverter.ToInt32(il, at), method.DeclaringType.GetGenericArguments(), method.IsGenericMethod ? method.GetGenericArguments() : null); }
            catch (Exception) { return null; }
        }

        // Whether the value just looked up is compared with null within the next few instructions (ldnull, then
        // the equality operator): a child that the code expects may be missing (a merged mesh put there later) is
        // not one the scene holds.
        private static bool NullChecked(MethodBase method, byte[] il, int from)
        {
            for (int i = from; i < from + 20 && i + 5 < il.Length; i++)
                if (il[i] == 0x14 && il[i + 1] == 0x28 && method.Module.ResolveMember(BitConverter.ToInt32(il, i + 2)) is MethodInfo op && op.Name is "op_Equality" or "op_Inequality")
                    return true;
            return false;
        }

        private static Dictionary<FieldInfo, (Type, List<Type>, List<Type>)> prefabs;

        // The prefab fields whose copies a game method makes (UIHelper.CreateUIObject or GetInstanceFromPool of the
        // field's type): the subclass the method casts its copies to is what the prefab is, and the components it
        // looks for among a copy's children (GetComponentInChildren<T>()) are under it, those it looks up on a copy (GetComponent<T>()) on it.
        private static (Type, List<Type>, List<Type>) Prefab(FieldInfo field)
        {
            if (prefabs == null)
            {
                prefabs = new Dictionary<FieldInfo, (Type, List<Type>, List<Type>)>();
                foreach (Type t in GameTypes())
                    foreach (MethodBase method in Methods(t))
                    {
                        var calls = Calls(method, 0x28, 0x6F).Select(c => c.Item2).OfType<MethodInfo>().Where(m => m.IsGenericMethod).ToList();
                        var copied = calls.Where(m => m.DeclaringType == typeof(UIHelper) && (m.Name == "CreateUIObject" || m.Name == "GetInstanceFromPool")).Select(m => m.GetGenericArguments()[0]).ToList();
                        if (copied.Count == 0)
                            continue;
                        var casts = Calls(method, 0x75, 0x75).Select(c => c.Item2).OfType<Type>().ToList();
                        var children = calls.Where(m => m.Name == "GetComponentInChildren" && m.GetParameters().Length == 0).Select(m => m.GetGenericArguments()[0]).ToList();
                        var beside = calls.Where(m => m.Name == "GetComponent" && m.GetParameters().Length == 0 && !m.GetGenericArguments()[0].IsAbstract).Select(m => m.GetGenericArguments()[0]).ToList();
                        foreach (FieldInfo copiedField in Calls(method, 0x7B, 0x7B).Select(c => c.Item2).OfType<FieldInfo>().Where(f => copied.Contains(f.FieldType)).Distinct())
                        {
                            Type cast = casts.FirstOrDefault(c => c.IsSubclassOf(copiedField.FieldType) && !c.IsAbstract);
                            prefabs.TryGetValue(copiedField, out var known);
                            if (cast != null || children.Count > 0 || beside.Count > 0)
                                prefabs[copiedField] = (cast ?? known.Item1 ?? copiedField.FieldType, (known.Item2 ?? new List<Type>()).Union(children).ToList(),
                                    (known.Item3 ?? new List<Type>()).Union(beside).ToList());
                        }
                    }
            }
            return prefabs.TryGetValue(field, out var found) ? found : (field.FieldType, new List<Type>(), new List<Type>());
        }

        private static HashSet<MemberInfo> firstRead;

        // The list and array fields that the game's code reads entry 0 of (the field, 0, then the list's indexer or the element).
        private static HashSet<MemberInfo> FirstRead()
        {
            if (firstRead != null)
                return firstRead;
            firstRead = new HashSet<MemberInfo>();
            foreach (Type t in GameTypes())
                foreach (MethodBase method in Methods(t))
                {
                    byte[] il = Body(method);
                    foreach ((int at, MemberInfo member) in Calls(method, 0x7B, 0x7B))
                        if (member is FieldInfo field && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>)
                            && at + 10 < il.Length && il[at + 5] == 0x16 && il[at + 6] == 0x6F && method.Module.ResolveMember(BitConverter.ToInt32(il, at + 7)).Name == "get_Item"
                            || member is FieldInfo array && array.FieldType.IsArray && at + 6 < il.Length && il[at + 5] == 0x16 && (il[at + 6] >= 0x8F && il[at + 6] <= 0x9A || il[at + 6] == 0xA3))
                            firstRead.Add(member);
                }
            return firstRead;
        }

        private static readonly Dictionary<Type, List<Type>> siblings = new Dictionary<Type, List<Type>>();

        // The components that a type's own code looks up on its own object (GetComponent<T>() on itself, its
        // gameObject or its transform), for it and its base types.
        private static List<Type> Siblings(Type type) => Looked(type, siblings, false);

        // The fields that such a look-up fills.
        private static readonly HashSet<FieldInfo> lookedUpInto = new HashSet<FieldInfo>();

        private static bool LookedUpInto(FieldInfo field)
        {
            Siblings(field.DeclaringType);
            return lookedUpInto.Contains(field);
        }

        private static readonly Dictionary<Type, List<Type>> children = new Dictionary<Type, List<Type>>();

        // The components that a game type's own code looks for among its children (GetComponentsInChildren<T>(bool)).
        private static List<Type> Children(Type type) => type.Assembly == game ? Looked(type, children, true) : new List<Type>();

        private static List<Type> Looked(Type type, Dictionary<Type, List<Type>> cache, bool children)
        {
            if (cache.TryGetValue(type, out List<Type> found))
                return found;
            found = type.BaseType != null && type.BaseType != typeof(MonoBehaviour) ? new List<Type>(Looked(type.BaseType, cache, children)) : new List<Type>();
            foreach (MethodBase method in Methods(type))
            {
                byte[] il = Body(method);
                foreach ((int at, MemberInfo member) in Calls(method, 0x28, 0x6F))
                    if (member is MethodInfo call && call.IsGenericMethod && call.Name == (children ? "GetComponentsInChildren" : "GetComponent") && call.GetParameters().Length == (children ? 1 : 0)
                        && (children ? at >= 2 && il[at - 2] == 0x02 && (il[at - 1] == 0x16 || il[at - 1] == 0x17)
                            : il[at - 1] == 0x02 || at >= 6 && il[at - 6] == 0x02 && method.Module.ResolveMember(BitConverter.ToInt32(il, at - 4)).Name is "get_gameObject" or "get_transform"))
                    {
                        Type sibling = call.GetGenericArguments()[0];
                        if (typeof(Component).IsAssignableFrom(sibling) && !sibling.IsAbstract && !found.Contains(sibling))
                            found.Add(sibling);
                        if (!children && at + 9 < il.Length && il[at + 5] == 0x7D && method.Module.ResolveMember(BitConverter.ToInt32(il, at + 6)) is FieldInfo into)
                            lookedUpInto.Add(into);
                    }
            }
            return cache[type] = found;
        }

        private static IEnumerable<MethodBase> Methods(Type t) =>
            t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Cast<MethodBase>()
                .Concat(t.GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));

        private static byte[] Body(MethodBase method)
        {
            try { return method.GetMethodBody()?.GetILAsByteArray(); }
            catch (Exception) { return null; }
        }

        // The members that the method's instructions with these one-byte opcodes name, with where each stands.
        private static IEnumerable<(int, MemberInfo)> Calls(MethodBase method, byte opcode, byte other)
        {
            byte[] il = Body(method);
            if (il == null)
                yield break;
            for (int i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != opcode && il[i] != other)
                    continue;
                MemberInfo member;
                try { member = method.Module.ResolveMember(BitConverter.ToInt32(il, i + 1), method.DeclaringType.GetGenericArguments(), method.IsGenericMethod ? method.GetGenericArguments() : null); }
                catch (Exception) { continue; }
                if (member != null)
                    yield return (i, member);
            }
        }

        private static IEnumerable<Type> GameTypes()
        {
            try { return game.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>
        /// Builds the scene's objects inactive, fills their references, then activates them in order, so each
        /// wakes with its references in place: the entry point, the UI, the other scene objects.
        /// </summary>
        public static void Load()
        {
            // The project's layer table: the layers the code names (those it also numbers in Constants at their numbers).
            string[] layers = { "Environment", "Units", "Ground", "ImpactTriggers", "OverlapTrigger", "SimulationProxy", "UnitSelection", "UnitPathEnd", "PuppetRagdoll" };
            for (int i = 0; i < layers.Length; i++)
                LayerMask.SetLayerName(8 + i, layers[i]);
            LayerMask.SetLayerName(Constants.debrisLayer, "Debris");
            LayerMask.SetLayerName(Constants.propLayer, "Props");

            var heartbeat = new GameObject("Heartbeat");
            heartbeat.SetActive(false);
            heartbeat.AddComponent<Heartbeat>();
            heartbeat.AddComponent<HeartbeatLateUpdate>();

            var roots = new List<GameObject> { heartbeat };
            foreach (Type type in SingletonTypes())
            {
                var go = new GameObject(type.Name);
                go.SetActive(false);
                Add(go, type, 0);
                roots.Add(go);
            }

            // The pilot portraits, each found by the selection the code asks for.
            foreach (string selection in new[] { "combatSelection", "combatTarget" })
            {
                var go = new GameObject("PilotView " + selection);
                go.SetActive(false);
                ((PilotView)Add(go, typeof(PilotView), 0)).selectionID = selection;
                roots.Add(go);
            }

            // The view prefabs are assets: kept under an inactive holder, so only the loader's copies run.
            var prefabHolder = new GameObject("Prefabs");
            prefabHolder.SetActive(false);
            Object.DontDestroyOnLoad(prefabHolder);
            var prefabs = new List<CIView>();
            foreach (Type type in ViewTypes())
            {
                var go = new GameObject(type.Name);
                go.transform.SetParent(prefabHolder.transform, false);
                var view = (CIView)Add(go, type, 0);
                // Kept through the gameplay UI's hiding, as the menus usable over it (main menu, pause, boot, dialogs)
                // must be; which of the others the scene lets hide with it is not known here.
                view.permanent = true;
                prefabs.Add(view);
            }

            // The first-run screen's pages: 0 the welcome, then those its Awake keys (1 language, 2 brightness, 3 scaling),
            // each with its nav buttons; on its page a language button for each language data/ ships (keyed by its raw
            // value) and a scaling button for each level of the UI scaling setting.
            var boot = prefabs.OfType<CIViewPauseBoot>().First();
            for (int i = 0; i < 4; i++)
                boot.pages.Add(new CIViewPauseBoot.BootPage { holder = Child("page " + i, boot.transform), showNavButtons = true });
            PhantomBrigade.Data.DataManagerText.RefreshLocalizationListBuiltin();
            foreach (string language in PhantomBrigade.Data.DataManagerText.optionLevels.Keys)
                boot.languageButtons.Add(new CIViewPauseBoot.ButtonLinkLanguage { button = (CIButton)Add(Child(language, boot.pages[1].holder.transform), typeof(CIButton), 1), key = language });
            var scaling = PhantomBrigade.Data.UtilitiesYAML.LoadDataFromFile<PhantomBrigade.Data.DataContainerGameSetting>(
                PhantomBrigade.Data.Paths.GetMultiLinkerFolder(typeof(PhantomBrigade.Data.DataContainerGameSetting)), "display_ui_scaling.yaml");
            foreach (string level in scaling?.levels?.Keys ?? Enumerable.Empty<string>())
                boot.scalingButtons.Add(new CIViewPauseBoot.ButtonLinkScaling { button = (CIButton)Add(Child(level, boot.pages[3].holder.transform), typeof(CIButton), 1), key = level });

            // The main menu's buttons are those whose handlers act without a running campaign: a new one, a save loaded,
            // options, mods (every data reloaded, not under a campaign), credits, exit to desktop (no campaign to tear down
            // in the main menu). The pause menu's act on the running campaign: save (its state), load, options,
            // difficulty (the campaign's own), exit to menu (the campaign shut down), exit to desktop (saved, torn down).
            var menu = prefabs.OfType<CIViewPauseRoot>().First();
            menu.buttonsMain.AddRange(new[] { menu.buttonNewGame, menu.buttonLoad, menu.buttonOptions, menu.buttonMods, menu.buttonCredits, menu.buttonExitToDesktop });
            menu.buttonsPause.AddRange(new[] { menu.buttonSave, menu.buttonLoad, menu.buttonOptions, menu.buttonDifficulty, menu.buttonExitToMenu, menu.buttonExitToDesktop });
            menu.buttonsAll.AddRange(menu.buttonsMain.Union(menu.buttonsPause));

            // A bar that the code hands an adjustment callback (a bar field loaded in a method that sets one) is a slider the player drags.
            var sliders = GameTypes().SelectMany(Methods).Where(m => Calls(m, 0x7D, 0x7D).Any(c => c.Item2.Name == nameof(CIBar.callbackOnAdjustment)))
                .SelectMany(m => Calls(m, 0x7B, 0x7B)).Select(c => c.Item2).OfType<FieldInfo>().Where(f => f.FieldType == typeof(CIBar)).ToList();
            foreach (MonoBehaviour owner in prefabHolder.GetComponentsInChildren<MonoBehaviour>(true))
                foreach (FieldInfo field in sliders.Where(f => f.DeclaringType.IsInstanceOfType(owner)))
                    if (field.GetValue(owner) is CIBar bar)
                        bar.adjustable = true;

            // The cursor follows the pointer with a short smoothing time.
            GameCursorSystem cursor = roots.Select(r => r.GetComponent<GameCursorSystem>()).FirstOrDefault(c => c != null);
            if (cursor != null)
                cursor.positionDampingTimeForCursor = cursor.rotationDampingTimeForCursor = 0.1f;

            // The unit data panel stands twice, for the target (above) and for the selected unit, each found by its flag.
            var selectionPanel = new GameObject(nameof(CIViewCombatUnitData) + " selection");
            selectionPanel.transform.SetParent(prefabHolder.transform, false);
            var panel = (CIViewCombatUnitData)Add(selectionPanel, typeof(CIViewCombatUnitData), 0);
            panel.selection = true;
            panel.permanent = true;
            prefabs.Add(panel);

            // The tutorial hint stands twice, the main one (above) and the conditional one, each found by its ID.
            var hintConditional = new GameObject(nameof(CIViewTutorialHint) + " conditional");
            hintConditional.transform.SetParent(prefabHolder.transform, false);
            var hint = (CIViewTutorialHint)Add(hintConditional, typeof(CIViewTutorialHint), 0);
            hint.instanceID = "HintConditional";
            hint.permanent = true;
            prefabs.Add(hint);

            // The part info panel stands twice, the primary one (above) and the secondary one, each found by its flag.
            var infoSecondary = new GameObject(nameof(CIViewBaseCustomizationInfo) + " secondary");
            infoSecondary.transform.SetParent(prefabHolder.transform, false);
            var info = (CIViewBaseCustomizationInfo)Add(infoSecondary, typeof(CIViewBaseCustomizationInfo), 0);
            info.primary = false;
            info.permanent = true;
            prefabs.Add(info);

            // The base's background strip has its tile to lay out.
            HQHelperEnvironment environment = roots.Select(r => r.GetComponent<HQHelperRoot>()).FirstOrDefault(r => r != null)?.helperEnvironment;
            environment?.tilesPrimary.Add(new HQHelperEnvironment.BackgroundTile { prefab = Child("tile", environment.transform) });

            // The wind the weather finds in the scene.
            var wind = new GameObject(nameof(WindZone));
            wind.SetActive(false);
            wind.AddComponent<WindZone>();
            roots.Add(wind);

            // The game's camera is in use and is the scene's main camera, driven by the camera brain on its object.
            GameCameraSystem cameras = roots.Select(r => r.GetComponent<GameCameraSystem>()).FirstOrDefault(c => c != null);
            if (cameras?.unityCamera != null)
            {
                cameras.useCamera = true;
                cameras.unityCamera.tag = "MainCamera";
                cameras.cameraBrain = cameras.unityCamera.GetComponent<CinemachineBrain>() ?? cameras.unityCamera.gameObject.AddComponent<CinemachineBrain>();
                // The overworld camera's zoom range, which the scene holds: from where it starts, far enough back to frame the map.
                cameras.overworldCameraConfiguration.zoomDistanceMin = 700f;
                cameras.overworldCameraConfiguration.zoomDistanceMax = 1000f;
                // The scene's other virtual cameras (the helpers', which their code turns on to show their view) stand off.
                foreach (CinemachineVirtualCameraBase other in roots.SelectMany(r => r.GetComponentsInChildren<CinemachineVirtualCameraBase>(true)))
                    if (other != cameras.basicCamera)
                        other.enabled = false;
            }

            var ui = new GameObject("UI Root");
            ui.SetActive(false);
            var loader = (CIViewLoader)Add(ui, typeof(CIViewLoader), 0);
            // The UI's root is on the loader's own object, above the views, where their elements find it among their parents.
            Object.DestroyImmediate(loader.root.gameObject);
            loader.root = ui.AddComponent<UIRoot>();
            loader.groups = new List<CIViewLoader.ViewGroup> { new CIViewLoader.ViewGroup { name = "Views", parent = ui.transform, prefabs = prefabs } };
            roots.Insert(1, ui);

            foreach (GameObject root in roots)
                root.SetActive(true);

            // The overworld map's ground (art, a terrain under the terrain's holder) is a flat box on the environment layer at
            // height 0, covering the playable map: the game camera's bounds.
            if (OverworldSceneHelper.ins?.terrainHolder != null)
            {
                GameObject ground = Child("Ground", OverworldSceneHelper.ins.terrainHolder.transform);
                ground.layer = LayerMasks.environmentLayerID;
                Bounds map = GameCameraSystem.GetBounds();
                var box = ground.AddComponent<BoxCollider>();
                box.center = new Vector3(map.center.x, 0f, map.center.z);
                box.size = new Vector3(map.size.x, 0f, map.size.z);
            }
        }

        private static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        /// <summary>
        /// A prefab that the code loads is a blank placeholder that holds the components which the loading method
        /// looks for on it or its copies (GetComponent or GetComponentInChildren of a type), filled as the scene's are.
        /// </summary>
        public static void FillPrefab(GameObject prefab)
        {
            MethodBase loader = new System.Diagnostics.StackTrace().GetFrames().Select(f => f.GetMethod()).FirstOrDefault(m => m?.DeclaringType?.Assembly == game);
            if (loader == null)
                return;
            var calls = Calls(loader, 0x28, 0x6F).Select(c => c.Item2).OfType<MethodInfo>().Where(m => m.Name.StartsWith("GetComponent")).ToList();
            IEnumerable<Type> lookedFor = calls.Where(m => m.IsGenericMethod).Select(m => m.GetGenericArguments()[0]);
            if (calls.Any(m => !m.IsGenericMethod))
                lookedFor = lookedFor.Concat(Calls(loader, 0xD0, 0xD0).Select(c => c.Item2).OfType<Type>());
            List<Type> moved = MovedOut(loader);
            foreach (Type type in lookedFor.Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface).Distinct())
            {
                if (prefab.GetComponentInChildren(type, true) != null)
                    continue;
                if (!moved.Contains(type))
                {
                    Add(prefab, type, 1);
                    continue;
                }
                // One that the method takes out of the copy stands on a child of its own, with what its own code looks for
                // among its children by an interface (the first game type that is one).
                GameObject own = Child(type.Name, prefab.transform);
                Add(own, type, 1);
                foreach (Type looked in Methods(type).SelectMany(m => Calls(m, 0x28, 0x6F)).Select(c => c.Item2).OfType<MethodInfo>()
                    .Where(m => m.IsGenericMethod && m.Name == "GetComponentInChildren" && m.GetGenericArguments()[0].IsInterface).Select(m => m.GetGenericArguments()[0]).Distinct())
                    if (GameTypes().Where(t => looked.IsAssignableFrom(t) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract).OrderBy(t => t.Name).FirstOrDefault() is Type one)
                        Add(Child(one.Name, own.transform), one, 2);
            }
            // A unit's impact box stands on the layer that projectiles are cast against.
            foreach (PhantomBrigade.Combat.View.CombatView view in prefab.GetComponentsInChildren<PhantomBrigade.Combat.View.CombatView>(true))
                if (view.colliderImpact != null)
                    view.colliderImpact.gameObject.layer = LayerMasks.impactTriggersLayerID;
            // An overworld entity's view holds its trigger on the layer the map's pointer looks for, with the listener that
            // takes the id of the entity the view is linked to.
            foreach (PhantomBrigade.Overworld.View.OverworldView view in prefab.GetComponentsInChildren<PhantomBrigade.Overworld.View.OverworldView>(true))
            {
                GameObject trigger = Child("Trigger", view.transform);
                trigger.layer = LayerMasks.overlapTriggersID;
                trigger.AddComponent<SphereCollider>().isTrigger = true;
                trigger.AddComponent<PhantomBrigade.Overworld.OverworldTriggerListener>();
            }
        }

        // The components whose object the method takes out of its copy (a local's transform given another parent right
        // after): on the prefab they stand on a child of their own.
        private static List<Type> MovedOut(MethodBase method)
        {
            byte[] il = Body(method);
            var moved = new List<Type>();
            if (il == null)
                return moved;
            var locals = method.GetMethodBody().LocalVariables;
            var calls = Calls(method, 0x6F, 0x28).ToList();
            foreach ((int at, MemberInfo member) in calls)
            {
                int local = at >= 2 && il[at - 2] == 0x11 ? il[at - 1] : at >= 1 && il[at - 1] >= 0x06 && il[at - 1] <= 0x09 ? il[at - 1] - 0x06 : -1;
                if (member.Name == "get_transform" && local >= 0 && local < locals.Count && calls.Any(c => c.Item1 > at && c.Item1 <= at + 20 && c.Item2.Name == "set_parent"))
                    moved.Add(locals[local].LocalType);
            }
            return moved;
        }

        /// <summary>
        /// Adds a component to an object with its references filled, as the scene holds it, beside the components
        /// that its code looks up on its own object. A hideable is set up as its own auto-configuration sets up one
        /// made with nothing but a panel.
        /// </summary>
        private static Component Add(GameObject go, Type type, int depth)
        {
            Component component = go.AddComponent(type);
            if (component == null)
                return null;
            foreach (Type sibling in Siblings(type))
                if (go.GetComponent(sibling) == null)
                    Add(go, sibling, depth);
            foreach (Type child in Children(type))
                if (go.GetComponentInChildren(child, true) == null && depth < depthLimit && !filling.Contains(child))
                    Add(Child(child.Name, go.transform), child, depth + 1);
            Fill(component, component.transform, depth);
            // A button holds its sprite first among its elements, as the code reads it by index (TryGetSprite(0)).
            if (component is CIBase button && !button.elements.Exists(e => e?.widget is UISprite))
                button.elements.Insert(0, new CIElement { widget = (UISprite)Add(Child("sprite", button.transform), typeof(UISprite), depth + 1) });
            if (component is UIHideable)
                typeof(UIHideable).GetMethod("AutoConfig", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(component, null);
            return component;
        }

        private static void Fill(object owner, Transform under, int depth)
        {
            filling.Add(owner.GetType());
            for (Type t = owner.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        continue;
                    object value = field.GetValue(owner), filled = value;
                    // A reference that the owner's code fills by looking up the component beside it is that component.
                    if (value == null && owner is Component && LookedUpInto(field))
                        filled = under.GetComponent(field.FieldType);
                    (Type built, List<Type> children, List<Type> beside) prefab = Prefab(field);
                    filled = Fresh(prefab.built, field.Name, filled, under, depth);
                    // A prefab holds what the code casts its copies to and looks for among their children.
                    if (filled != value && filled is Component copied)
                    {
                        foreach (Type child in prefab.children)
                            if (copied.GetComponentInChildren(child, true) == null)
                                Add(Child(child.Name, copied.transform), child, depth + 1);
                        // And what it looks up on a copy itself.
                        foreach (Type sibling in prefab.beside)
                            if (typeof(Component).IsAssignableFrom(sibling) && copied.GetComponent(sibling) == null)
                                Add(copied.gameObject, sibling, depth + 1);
                    }
                    // The components that the code looks up on the object of a fresh reference are on it.
                    if (filled != value && filled is Component or GameObject)
                        foreach (Type looked in LookedUpOn(field))
                        {
                            GameObject target = filled is Component c ? c.gameObject : (GameObject)filled;
                            if (target.GetComponent(looked) == null)
                                Add(target, looked, depth + 1);
                        }
                    // A list or array that the code reads from its first entry holds one.
                    if (filled is IList list && list.Count == 0 && FirstRead().Contains(field) && depth < depthLimit
                        && Fresh(field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0], field.Name, null, under, depth) is object entry)
                    {
                        if (list.IsFixedSize)
                        {
                            var one = Array.CreateInstance(field.FieldType.GetElementType(), 1);
                            one.SetValue(entry, 0);
                            filled = one;
                        }
                        else
                            list.Add(entry);
                    }
                    if (!ReferenceEquals(filled, value))
                        field.SetValue(owner, filled);
                }
            filling.RemoveAt(filling.Count - 1);
        }

        private static object Fresh(Type type, string name, object value, Transform under, int depth)
        {
            if (type.IsArray)
                return value ?? Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return value ?? Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type))
            {
                // An abstract component type is filled with the first concrete type (by name) derived from it.
                if (value == null && type.IsAbstract && typeof(Component).IsAssignableFrom(type))
                    type = type.Assembly.GetTypes().Concat(GameTypes()).Where(t => t.IsSubclassOf(type) && !t.IsAbstract && !t.ContainsGenericParameters)
                        .OrderBy(t => t.Name, StringComparer.Ordinal).FirstOrDefault() ?? type;
                // A reference to an object of its own type above it is that object, as in the prefab they are part of.
                if (value == null && filling.Contains(type) && typeof(Component).IsAssignableFrom(type) && under != null)
                    return under.gameObject.GetComponentInParent(type, true);
                if (value is Object existing && existing != null || type.IsAbstract || depth >= depthLimit || filling.Contains(type))
                    return value;
                if (type == typeof(GameObject))
                    return Child(name, under);
                if (type == typeof(Transform))
                    return Child(name, under).transform;
                if (typeof(Component).IsAssignableFrom(type))
                {
                    return Add(Child(name, under), type, depth + 1);
                }
                // An asset: the engine's blank placeholder of its type.
                Object asset = Resources.Load(name, type);
                if (asset is ScriptableObject)
                    Fill(asset, under, depth + 1);
                return asset;
            }
            // A serializable class is always there in a scene object, with its own references filled.
            if (type.IsClass && type != typeof(string) && !type.IsAbstract && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(IEnumerable).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly && depth < depthLimit && !filling.Contains(type))
            {
                if (value == null)
                {
                    if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                        return null;
                    value = Activator.CreateInstance(type, true);
                }
                Fill(value, under, depth + 1);
            }
            return value;
        }

        private static GameObject Child(string name, Transform under)
        {
            var go = new GameObject(name);
            if (under != null)
                go.transform.SetParent(under, false);
            return go;
        }
    }
}
