/*
 * Adds a Friends/Public visibility button to the game's Session settings screen and uses it to
 * switch the hosted Steam lobby type. Awake finds the game's lobby and network-manager members by
 * reflection, then patches UISessionSettings Awake and BaseShow with postfixes that insert the
 * button into the amber header above the title. A click reads the current mode from the network
 * manager, asks Steam for the opposite lobby type, and on success passes the matching value to the
 * game's setter. Update runs every 0.35 seconds to enlarge the popup once per screen and to
 * refresh the button's label, visibility and tooltip. Static fields hold the reflected members,
 * the mounted elements and two generated textures, and OnDestroy clears or destroys them.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using Steamworks;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace StonewardsSessionVisibility
{
    // 0.1.0: Esc > Session presents a lobby-style Friends/Public toggle.
    // Steam mutates the live lobby first. The game's local mode property follows
    // only after Steam accepts that change, keeping its matchmaking API unpatched.
    [BepInPlugin(Guid, Name, Version)]
    public sealed class SessionVisibilityPlugin : BaseUnityPlugin
    {
        public const string Guid = "dev.stonewards.sessionvisibility";
        public const string Name = "Stonewards Session Visibility";
        public const string Version = "0.1.0";

        private Harmony _harmony;
        private float _nextUIRefresh;
        /// <summary>
        /// -999 matches no Mode value, so RefreshUI's cache check misses and the label is
        /// rewritten. TrySetVisibility uses -1 for the same purpose.
        /// </summary>
        private int _lastDisplayedMode = -999;
        private bool _lastDisplayedLocked;

        /// <summary>
        /// Static handle to the live instance so the static Harmony postfixes and UI callbacks can
        /// reach the instance Logger and display cache. It is null before Awake and after
        /// OnDestroy, so callers check it.
        /// </summary>
        private static SessionVisibilityPlugin _plugin;
        private static Type _steamLobbyType;
        private static FieldInfo _steamLobbyInstanceField;
        private static FieldInfo _lobbyIdField;
        private static PropertyInfo _hostedModeProperty;
        private static MethodInfo _setHostedModeMethod;
        private static VisualElement _sessionScreen;
        private static VisualElement _sessionHeader;
        private static Button _visibilityButton;
        private static bool _buttonHovered;
        private static Texture2D _normalButtonTexture;
        private static Texture2D _hoverButtonTexture;
        private static bool _sessionLayoutExpanded;
        /// <summary>
        /// Added once per screen instance to both the popup height and its player ScrollView
        /// height, making room for the taller header.
        /// </summary>
        private const float ExtraSessionHeight = 82f;
        /// <summary>
        /// Side length of the generated square button texture. It is also the bound InsideStaircase
        /// checks coordinates against.
        /// </summary>
        private const int CornerTextureSize = 32;
        /// <summary>
        /// The stepped corners reach at most 8 pixels in, plus the border. A 12-pixel 9-slice keeps
        /// them at fixed size while the middle of the texture stretches across the 39-pixel-high
        /// button.
        /// </summary>
        private const int CornerSlice = 12;

        /// <summary>
        /// The numbers are compared with the integer read from HostedLobbyVisibility and converted
        /// back with Enum.ToObject, so they must equal the game's own values for these modes.
        /// </summary>
        private enum Mode
        {
            Friends = 1,
            Public = 2
        }

        private void Awake()
        {
            _plugin = this;
            // Any of these lookups can return null. Every later use checks for null and bails out
            // instead of dereferencing it.
            _steamLobbyType = AccessTools.TypeByName("SteamLobby");
            if (_steamLobbyType != null)
            {
                _steamLobbyInstanceField = AccessTools.Field(_steamLobbyType, "Instance");
                _lobbyIdField = AccessTools.Field(_steamLobbyType, "currentLobbyID");
            }
            // The manager type is referenced directly at compile time, while SteamLobby and
            // UISessionSettings are found by name.
            Type network = typeof(StoneWardsNetworkManager);
            _hostedModeProperty = AccessTools.Property(network, "HostedLobbyVisibility");
            _setHostedModeMethod = AccessTools.Method(network, "SetHostedLobbyVisibility");
            // Using the plugin Guid as the Harmony id means UnpatchSelf in OnDestroy removes only
            // the patches made here.
            _harmony = new Harmony(Guid);

            Type sessionSettings = AccessTools.TypeByName("UISessionSettings");
            MethodInfo awake = sessionSettings == null ? null : AccessTools.Method(sessionSettings, "Awake");
            MethodInfo postAwake = AccessTools.Method(typeof(SessionVisibilityPlugin), nameof(OnSessionSettingsAwake));
            MethodInfo show = sessionSettings == null ? null : AccessTools.Method(sessionSettings, "BaseShow");
            MethodInfo postShow = AccessTools.Method(typeof(SessionVisibilityPlugin), nameof(OnSessionSettingsShown));
            // Prefer Awake: mounting there gives the section enough layout cycles
            // to size/position itself. Show remains as a fallback only.
            if (awake != null && postAwake != null)
                _harmony.Patch(awake, postfix: new HarmonyMethod(postAwake));
            else
                Logger.LogWarning("Could not patch UISessionSettings.Awake; trying BaseShow instead.");
            // Both postfixes can run for the same screen. MountVisibilityButton finds and reuses
            // an existing button by name, so this does not create a duplicate.
            if (show != null && postShow != null)
                _harmony.Patch(show, postfix: new HarmonyMethod(postShow));
            else
                Logger.LogWarning("Could not patch UISessionSettings.BaseShow; menu integration may be unavailable.");

            // Only a warning. Each reflected member is null-checked where it is used, so missing
            // members make the button stay hidden or the switch return false.
            if (_steamLobbyType == null || _lobbyIdField == null || _hostedModeProperty == null || _setHostedModeMethod == null)
                Logger.LogWarning("Lobby metadata differs from the inspected build. Switching will fail safely.");

            Logger.LogInfo($"{Name} v{Version} initialized. Host-only; use Esc > Session.");
        }

        private void Update()
        {
            // Uses unscaled time so the refresh keeps running while the game is paused with a time
            // scale of zero.
            if (Time.unscaledTime < _nextUIRefresh) return;
            _nextUIRefresh = Time.unscaledTime + 0.35f;
            ExpandSessionLayout();
            RefreshUI();
        }

        /// <summary>
        /// In Mirror, both server and client are active only on a host, not on a dedicated server
        /// or a remote client.
        /// </summary>
        private static bool Hosting => NetworkServer.active && NetworkClient.active;

        /// <summary>
        /// Returns true only while hosting, when the game's SteamLobby singleton holds a nonzero
        /// lobby ID and the local Steam user owns that lobby. lobbyId is already filled when the
        /// ownership test fails.
        /// </summary>
        private static bool TryGetLobby(out CSteamID lobbyId)
        {
            lobbyId = default;
            if (!Hosting || _steamLobbyInstanceField == null || _lobbyIdField == null) return false;
            try
            {
                object instance = _steamLobbyInstanceField.GetValue(null);
                if (instance == null) return false;
                // Unboxing with this cast only works if the field holds a ulong. Any other stored
                // type throws, which is caught below and logged.
                ulong raw = (ulong)_lobbyIdField.GetValue(instance);
                // Zero means no lobby has been created or joined yet.
                if (raw == 0UL) return false;
                lobbyId = new CSteamID(raw);
                return SteamMatchmaking.GetLobbyOwner(lobbyId) == SteamUser.GetSteamID();
            }
            catch (Exception ex)
            {
                _plugin?.Logger.LogWarning("Cannot resolve current Steam lobby: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Any underlying value other than 1 or 2 returns false. In that case RefreshUI hides the
        /// button and ToggleFromMenu does nothing. The default of Friends is meaningless unless the
        /// method returns true.
        /// </summary>
        private static bool TryReadMode(out Mode mode)
        {
            mode = Mode.Friends;
            if (!Hosting || _hostedModeProperty == null) return false;
            StoneWardsNetworkManager manager = StoneWardsNetworkManager.Instance;
            if (manager == null) return false;
            try
            {
                // Convert.ToInt32 accepts the boxed enum because enums implement IConvertible.
                int raw = Convert.ToInt32(_hostedModeProperty.GetValue(manager, null));
                if (raw != (int)Mode.Friends && raw != (int)Mode.Public) return false;
                mode = (Mode)raw;
                return true;
            }
            catch (Exception ex)
            {
                _plugin?.Logger.LogWarning("Cannot read lobby visibility: " + ex.Message);
                return false;
            }
        }

        private static bool IsGameLocked(CSteamID lobbyId)
        {
            // Only the exact text "false", in any letter case, counts as locked. Any other value
            // of the Joinable key counts as unlocked.
            return string.Equals(SteamMatchmaking.GetLobbyData(lobbyId, "Joinable"), "false", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true only when Steam accepts the new lobby type and the game's setter runs
        /// without throwing. Ownership and the reflected members are checked before anything is
        /// changed.
        /// </summary>
        private static bool TrySetVisibility(Mode requestedMode)
        {
            if (_plugin == null) return false;
            if (!TryGetLobby(out CSteamID lobbyId))
            {
                _plugin.Logger.LogWarning("Cannot change visibility: not the owner of an active Steam lobby.");
                return false;
            }
            if (_setHostedModeMethod == null || _hostedModeProperty == null)
            {
                _plugin.Logger.LogError("Game visibility state is unavailable. No change made.");
                return false;
            }
            ELobbyType lobbyType;
            switch (requestedMode)
            {
                case Mode.Friends: lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly; break;
                case Mode.Public: lobbyType = ELobbyType.k_ELobbyTypePublic; break;
                default: return false;
            }

            try
            {
                if (!SteamMatchmaking.SetLobbyType(lobbyId, lobbyType))
                {
                    _plugin.Logger.LogWarning("SteamMatchmaking.SetLobbyType returned false.");
                    return false;
                }
                StoneWardsNetworkManager manager = StoneWardsNetworkManager.Instance;
                if (manager == null) throw new InvalidOperationException("Network manager missing");
                // Converts the mode number into the property's own type before passing it to the
                // setter, e.g. Public becomes that type's value 2.
                object value = Enum.ToObject(_hostedModeProperty.PropertyType, (int)requestedMode);
                _setHostedModeMethod.Invoke(manager, new object[] { value });
                // -1 matches no mode, so the RefreshUI call below always rewrites the label and
                // tooltip.
                _plugin._lastDisplayedMode = -1;
                bool locked = IsGameLocked(lobbyId);
                _plugin.Logger.LogInfo("Lobby visibility set to " + requestedMode + (locked ? "; Stonewards currently blocks new joins." : "; joining rules unchanged."));
                RefreshUI();
                return true;
            }
            catch (Exception ex)
            {
                _plugin.Logger.LogError("Failed changing lobby visibility: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Harmony postfix. Harmony supplies the patched UISessionSettings object as __instance,
        /// typed as object because that type is only known by name.
        /// </summary>
        private static void OnSessionSettingsAwake(object __instance)
        {
            MountVisibilityButton(__instance);
        }

        /// <summary>
        /// Harmony binds show by name to the patched method's argument, so hide calls are ignored
        /// here.
        /// </summary>
        private static void OnSessionSettingsShown(object __instance, bool show)
        {
            if (!show) return;
            MountVisibilityButton(__instance);
            RefreshUI();
        }

        /// <summary>
        /// Walks up from the title's parent and stops before the screen. It returns the first
        /// ancestor whose resolved background is fairly opaque and red-dominant, e.g. r 0.8, g 0.5,
        /// b 0.2, a 1 passes because 0.8 &gt; 0.56 and 0.8 &gt; 0.214. If none matches it returns
        /// the title's direct parent, which is rejected by the caller if it is the screen itself.
        /// </summary>
        private static VisualElement FindSessionHeader(Label title, VisualElement screen)
        {
            // The visible Session header is an amber bar below the panel border.
            // Stop before the screen background; containers may themselves be warm.
            VisualElement fallback = title.parent;
            for (VisualElement current = title.parent; current != null && current != screen; current = current.parent)
            {
                Color color = current.resolvedStyle.backgroundColor;
                if (color.a > 0.45f && color.r > color.g * 1.12f && color.r > color.b * 1.07f)
                    return current;
            }
            return fallback;
        }

        private static void MountVisibilityButton(object menu)
        {
            // The whole mount is wrapped in try, so a failed lookup or style write is logged and
            // the menu is left as the game built it.
            if (_plugin == null) return;
            try
            {
                UnityEngine.Component component = menu as UnityEngine.Component;
                UIDocument document = component == null ? null : component.GetComponent<UIDocument>();
                VisualElement root = document == null ? null : document.rootVisualElement;
                VisualElement screen = root == null ? null : root.Q<VisualElement>("SessionSettings");
                Label title = screen == null ? null : screen.Q<Label>("SessionTitle");
                Button returnButton = screen == null ? null : screen.Q<Button>("SessionReturnButton");
                if (screen == null || title == null || returnButton == null)
                {
                    _plugin.Logger.LogWarning("Native Session title or Return button not found; visibility control unavailable.");
                    return;
                }
                VisualElement header = FindSessionHeader(title, screen);
                if (header == null || header == screen) return;

                // Embed in the existing Session header: same color language,
                // z-order, and no empty band added under the title.
                header.style.height = StyleKeyword.Auto;
                header.style.minHeight = 118f;
                header.style.flexDirection = FlexDirection.Column;
                header.style.alignItems = Align.Center;
                header.style.justifyContent = Justify.Center;
                header.style.flexShrink = 0f;
                header.style.paddingTop = 8f;
                header.style.paddingBottom = 10f;
                // Retrieve through this plugin's explicit marker, not by CSS class.
                Button button = screen.Q<Button>("StonewardsSessionVisibilityToggle");
                if (button == null)
                {
                    // The initial text is a placeholder. RefreshUI overwrites it once the lobby
                    // and mode have been read.
                    button = new Button(ToggleFromMenu) { name = "StonewardsSessionVisibilityToggle", text = "VISIBILITY: PUBLIC" };
                    // Copies the Return button's USS classes to pick up the game's button styling.
                    // The inline styles set below take precedence over them.
                    foreach (string className in returnButton.GetClasses()) button.AddToClassList(className);
                    // Pointer and focus events both drive one static hover flag, so keyboard focus
                    // also shows the hover frame.
                    button.RegisterCallback<PointerEnterEvent>(_ => { _buttonHovered = true; ApplyGameButtonStyle(); });
                    button.RegisterCallback<PointerLeaveEvent>(_ => { _buttonHovered = false; ApplyGameButtonStyle(); });
                    button.RegisterCallback<FocusInEvent>(_ => { _buttonHovered = true; ApplyGameButtonStyle(); });
                    button.RegisterCallback<FocusOutEvent>(_ => { _buttonHovered = false; ApplyGameButtonStyle(); });
                }
                // Copy the Return button's resolved font explicitly when it has one.
                Font controlFont = returnButton.resolvedStyle.unityFont;
                if (controlFont != null) button.style.unityFont = controlFont;

                button.style.position = Position.Relative;
                button.style.alignSelf = Align.Center;
                button.style.flexGrow = 0f;
                button.style.flexShrink = 0f;
                // 55 percent of the header width, clamped between 220 and 350 units.
                button.style.width = new Length(55f, LengthUnit.Percent);
                button.style.minWidth = 220f;
                button.style.maxWidth = 350f;
                button.style.height = 39f;
                button.style.marginTop = 7f;
                button.style.marginBottom = 0f;
                button.style.marginLeft = 0f;
                button.style.marginRight = 0f;
                button.style.paddingLeft = 8f;
                button.style.paddingRight = 8f;
                button.style.fontSize = 17f;
                button.style.unityFontStyleAndWeight = FontStyle.Bold;
                button.style.unityTextAlign = TextAnchor.MiddleCenter;
                button.style.borderLeftWidth = 0f;
                button.style.borderRightWidth = 0f;
                button.style.borderTopWidth = 0f;
                button.style.borderBottomWidth = 0f;
                // The slices match CornerSlice so the 9-slice keeps the texture's corners
                // unscaled.
                button.style.unitySliceLeft = CornerSlice;
                button.style.unitySliceRight = CornerSlice;
                button.style.unitySliceTop = CornerSlice;
                button.style.unitySliceBottom = CornerSlice;
                button.style.unityBackgroundImageTintColor = Color.white;
                button.style.borderTopLeftRadius = 0f;
                button.style.borderTopRightRadius = 0f;
                button.style.borderBottomLeftRadius = 0f;
                button.style.borderBottomRightRadius = 0f;
                // The button is passed explicitly because _visibilityButton is not assigned until
                // further down.
                ApplyGameButtonStyle(button);

                // Place directly after the title within the same header band.
                VisualElement titleChild = title;
                while (titleChild.parent != null && titleChild.parent != header) titleChild = titleChild.parent;
                int insertIndex = header.IndexOf(titleChild) + 1;
                // The button is re-inserted only when it is not already a child of the header at
                // the expected index.
                if (button.parent != header || header.IndexOf(button) != insertIndex) header.Insert(insertIndex, button);
                // A different screen instance resets the flag so ExpandSessionLayout grows it
                // once. The same screen keeps the flag, so its height is not increased twice.
                if (_sessionScreen != screen) _sessionLayoutExpanded = false;
                _sessionScreen = screen;
                _sessionHeader = header;
                _visibilityButton = button;
                _buttonHovered = false;
                ApplyGameButtonStyle();
                // Forces the following RefreshUI to write the label onto the freshly mounted
                // button.
                _plugin._lastDisplayedMode = -999;
                RefreshUI();
                _plugin.Logger.LogInfo("Visibility toggle embedded in expanded Session title header.");
            }
            catch (Exception ex)
            {
                _plugin.Logger.LogError("Could not mount Session visibility toggle: " + ex);
            }
        }

        private static void ToggleFromMenu()
        {
            // If the mode cannot be read the click does nothing. Otherwise Public becomes Friends
            // and anything else becomes Public.
            if (TryReadMode(out Mode current)) TrySetVisibility(current == Mode.Public ? Mode.Friends : Mode.Public);
        }

        // A pixel stair easing in from every edge, giving the button stepped corners.
        private static int StairInset(int distanceFromEdge)
        {
            // Distance 0–1 gives an inset of 8, 2–3 gives 6, 4–5 gives 4, 6–7 gives 2, and 8 or
            // more gives 0.
            if (distanceFromEdge < 2) return 8;
            if (distanceFromEdge < 4) return 6;
            if (distanceFromEdge < 6) return 4;
            if (distanceFromEdge < 8) return 2;
            return 0;
        }

        /// <summary>
        /// A pixel is inside when its column distance clears the inset for its row distance and the
        /// reverse. For example, (0,0) needs 8 and is outside, (8,0) passes with 8 ≥ 8 and 0 ≥ 0,
        /// and (1,6) fails because 1 &lt; 2. Out-of-range coordinates return false, so the caller
        /// can probe two pixels past the edge.
        /// </summary>
        private static bool InsideStaircase(int x, int y)
        {
            if (x < 0 || y < 0 || x >= CornerTextureSize || y >= CornerTextureSize) return false;
            int horizontalDistance = Mathf.Min(x, CornerTextureSize - 1 - x);
            int verticalDistance = Mathf.Min(y, CornerTextureSize - 1 - y);
            return horizontalDistance >= StairInset(verticalDistance) && verticalDistance >= StairInset(horizontalDistance);
        }

        // Pixels within two of the stair edge form the light border; the rest is the dark interior.
        private static Texture2D CreateButtonTexture(bool hovered)
        {
            Texture2D texture = new Texture2D(CornerTextureSize, CornerTextureSize, TextureFormat.RGBA32, false);
            texture.name = hovered ? "StonewardsSessionVisibility_HoverFrame" : "StonewardsSessionVisibility_NormalFrame";
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            // HideAndDontSave keeps the textures from being saved or unloaded as unused assets,
            // which is why OnDestroy destroys them explicitly.
            texture.hideFlags = HideFlags.HideAndDontSave;
            Color interior = hovered ? new Color(0.27f, 0.33f, 0.40f, 1f) : new Color(0.20f, 0.25f, 0.31f, 1f);
            Color border = hovered ? new Color(0.97f, 0.85f, 0.60f, 1f) : new Color(0.75f, 0.64f, 0.45f, 1f);
            Color[] pixels = new Color[CornerTextureSize * CornerTextureSize];
            for (int y = 0; y < CornerTextureSize; ++y)
                for (int x = 0; x < CornerTextureSize; ++x)
                {
                    if (!InsideStaircase(x, y))
                        pixels[y * CornerTextureSize + x] = Color.clear;
                    else
                    {
                        // Probes beyond the texture bounds count as outside, so the straight outer
                        // edges get the border as well as the stepped corners.
                        bool insideTwice = InsideStaircase(x - 2, y) && InsideStaircase(x + 2, y)
                            && InsideStaircase(x, y - 2) && InsideStaircase(x, y + 2);
                        pixels[y * CornerTextureSize + x] = insideTwice ? interior : border;
                    }
                }
            texture.SetPixels(pixels);
            // Builds no mipmaps and releases the CPU-side copy, so the pixels cannot be read back
            // afterwards.
            texture.Apply(false, true);
            return texture;
        }

        /// <summary>
        /// Creates both textures on first use and reuses them, choosing between them by the shared
        /// hover flag. A null argument falls back to the mounted button.
        /// </summary>
        private static void ApplyGameButtonStyle(Button button = null)
        {
            if (button == null) button = _visibilityButton;
            if (button == null) return;
            if (_normalButtonTexture == null) _normalButtonTexture = CreateButtonTexture(false);
            if (_hoverButtonTexture == null) _hoverButtonTexture = CreateButtonTexture(true);
            button.style.backgroundColor = Color.clear;
            button.style.backgroundImage = new StyleBackground(_buttonHovered ? _hoverButtonTexture : _normalButtonTexture);
            button.style.color = _buttonHovered ? new Color(1f, .97f, .83f, 1f) : new Color(.96f, .94f, .88f, 1f);
        }

        private static void ExpandSessionLayout()
        {
            // Runs only while hosting, with a mounted screen that is attached to a panel, and only
            // until the flag is set for that screen.
            if (_sessionLayoutExpanded || _sessionScreen == null || _sessionScreen.panel == null || !Hosting) return;
            VisualElement content = _sessionScreen.Q<VisualElement>("unity-content-container");
            ScrollView scrollView = null;
            // Walks up from the content container to the first ancestor that is a ScrollView.
            for (VisualElement current = content; current != null; current = current.parent)
            {
                scrollView = current as ScrollView;
                if (scrollView != null) break;
            }
            float screenHeight = _sessionScreen.resolvedStyle.height;
            float viewHeight = scrollView == null ? 0f : scrollView.resolvedStyle.height;
            // If the screen is under 200 units tall or the viewport under 100, including when no
            // ScrollView was found, it returns without setting the flag, so a later Update
            // retries. For example, 600 and 300 become 682 and 382.
            if (screenHeight < 200f || viewHeight < 100f) return;
            _sessionScreen.style.height = screenHeight + ExtraSessionHeight;
            _sessionScreen.style.minHeight = screenHeight + ExtraSessionHeight;
            scrollView.style.height = viewHeight + ExtraSessionHeight;
            scrollView.style.minHeight = viewHeight + ExtraSessionHeight;
            _sessionLayoutExpanded = true;
            _plugin?.Logger.LogInfo("Expanded Session popup and player viewport by " + ExtraSessionHeight + " UI units.");
        }

        /// <summary>
        /// Shows the button only when this player owns the current lobby and the mode reads as 1 or
        /// 2, and hides it otherwise. The label, frame and tooltip are rewritten only when the mode
        /// or join lock changes.
        /// </summary>
        private static void RefreshUI()
        {
            if (_visibilityButton == null || _visibilityButton.panel == null) return;
            Mode mode = Mode.Friends;
            bool showButton = TryGetLobby(out CSteamID lobby) && TryReadMode(out mode);
            _visibilityButton.style.display = showButton ? DisplayStyle.Flex : DisplayStyle.None;
            if (!showButton) return;
            bool locked = false;
            // A failure reading the lock is treated as unlocked rather than hiding the button.
            try { locked = IsGameLocked(lobby); } catch { }
            int displayState = (int)mode;
            // Cache hit, so the current text and style already match the mode and lock state.
            if (_plugin != null && _plugin._lastDisplayedMode == displayState && _plugin._lastDisplayedLocked == locked) return;
            if (_plugin != null)
            {
                _plugin._lastDisplayedMode = displayState;
                _plugin._lastDisplayedLocked = locked;
            }
            _visibilityButton.text = mode == Mode.Public ? "VISIBILITY: PUBLIC" : "VISIBILITY: FRIENDS";
            ApplyGameButtonStyle();
            _visibilityButton.tooltip = locked ? "The game's join lock remains active after changing visibility." : "Click to switch Friends / Public.";
        }

        private void OnDestroy()
        {
            // Removes both postfixes so later session screens are no longer modified. The static
            // references are cleared below because they outlive this instance.
            if (_harmony != null) _harmony.UnpatchSelf();
            if (_plugin == this) _plugin = null;
            _sessionScreen = null;
            _sessionHeader = null;
            _visibilityButton = null;
            _buttonHovered = false;
            _sessionLayoutExpanded = false;
            if (_normalButtonTexture != null) Destroy(_normalButtonTexture);
            if (_hoverButtonTexture != null) Destroy(_hoverButtonTexture);
            _normalButtonTexture = null;
            _hoverButtonTexture = null;
        }
    }
}
