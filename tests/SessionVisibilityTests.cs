/*
 * Each test loads the plug-in on a GameObject and opens a Session menu made of a UIDocument and a
 * UISessionSettings. It then drives the menu through hosting, BaseShow, Engine.RunFrames and
 * events sent straight to the toggle, and checks the element tree, inline styles, lobby state and
 * the captured log. Load order matters: loaded first, the plug-in gives a menu its toggle as soon
 * as the menu opens; loaded later, it mounts the toggle only on BaseShow(true). The constructor
 * and Dispose bracket every test so console output, hosting and frame state don't carry over.
 */
using System;
using System.IO;
using HarmonyLib;
using Steamworks;
using StonewardsSessionVisibility;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The plug-in and the stand-ins keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class SessionVisibilityTests : IDisposable
{
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;

    /// <summary>
    /// The BepInEx logger writes with Console.WriteLine, so redirecting Console here gathers the
    /// plug-in's messages into log for the Contains checks.
    /// </summary>
    public SessionVisibilityTests() => Console.SetOut(log);

    public void Dispose()
    {
        Console.SetOut(console);
        // Hosting and the frame loop are static, so both are cleared here; otherwise a host
        // started in one test would still run in the next.
        StoneWardsNetworkManager.Instance.StopHost();
        Engine.Reset();
    }

    private static SessionVisibilityPlugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<SessionVisibilityPlugin>();

    private static UISessionSettings OpenMenu()
    {
        GameObject menu = new GameObject("SessionMenu");
        menu.AddComponent<UIDocument>();
        return menu.AddComponent<UISessionSettings>();
    }

    /// <summary>
    /// Loads the plug-in before opening the menu, hosts FriendsOnly and shows the popup, but runs
    /// no frames; tests add frames where they need the per-frame update.
    /// </summary>
    private static UISessionSettings HostAndShow()
    {
        LoadPlugin();
        UISessionSettings menu = OpenMenu();
        StoneWardsNetworkManager.Instance.StartHost(LobbyVisibility.FriendsOnly);
        menu.BaseShow(true);
        return menu;
    }

    private static VisualElement Find(UISessionSettings menu, string name) => menu.GetComponent<UIDocument>().rootVisualElement.Q<VisualElement>(name);
    private static Button Toggle(UISessionSettings menu) => (Button)Find(menu, "StonewardsSessionVisibilityToggle");
    private static float Height(UISessionSettings menu, string name) => Find(menu, name).resolvedStyle.height;
    private static CSteamID Lobby => new CSteamID(SteamLobby.Instance.currentLobbyID);

    private static void AssertVisibility(ELobbyType steam, LobbyVisibility game)
    {
        Assert.Equal(steam, SteamMatchmaking.GetLobbyType(Lobby));
        Assert.Equal(game, StoneWardsNetworkManager.Instance.HostedLobbyVisibility);
    }

    [Fact]
    public void Start_a_loaded_plugin_puts_the_toggle_right_after_the_title_of_a_new_Session_menu()
    {
        LoadPlugin();
        UISessionSettings menu = OpenMenu();
        VisualElement header = Find(menu, "SessionHeader");
        Assert.Same(header, Toggle(menu).parent);
        // If the title bar sits at index 0 of the header, the toggle must be at index 1, directly
        // after it.
        Assert.Equal(header.IndexOf(Find(menu, "SessionTitleBar")) + 1, header.IndexOf(Toggle(menu)));
        Assert.Contains("initialized", log.ToString());
    }

    [Fact]
    public void Mount_takes_the_Return_buttons_look_and_showing_again_keeps_one_toggle()
    {
        LoadPlugin();
        UISessionSettings menu = OpenMenu();
        Button returnButton = (Button)Find(menu, "SessionReturnButton");
        Button toggle = Toggle(menu);
        Assert.Equal(returnButton.GetClasses(), toggle.GetClasses());
        // Same compares references, so the toggle must reuse the very Font object the Return
        // button resolves to.
        Assert.Same(returnButton.resolvedStyle.unityFont, toggle.style.unityFont.value);
        Assert.Equal("StonewardsSessionVisibility_NormalFrame", toggle.style.backgroundImage.value.name);
        menu.BaseShow(true);
        // Showing twice must neither add a second toggle nor move it: the same Button stays at
        // index 1 of the header.
        menu.BaseShow(true);
        Assert.Same(toggle, Toggle(menu));
        Assert.Equal(1, Find(menu, "SessionHeader").IndexOf(toggle));
    }

    [Theory]
    [InlineData(0.9f, 0.85f, 0.2f, 1f)]
    [InlineData(0.9f, 0.6f, 0.2f, 0.4f)]
    [InlineData(0.9f, 0.3f, 0.88f, 1f)]
    public void Without_an_opaque_warm_ancestor_the_toggle_goes_into_the_titles_parent(float r, float g, float b, float a)
    {
        LoadPlugin();
        UISessionSettings menu = OpenMenu();
        // The toggle would otherwise land in the header, as the first test shows; after
        // recoloring, showing again must move it into SessionTitleBar.
        Find(menu, "SessionHeader").style.backgroundColor = new Color(r, g, b, a);
        menu.BaseShow(true);
        Assert.Same(Find(menu, "SessionTitleBar"), Toggle(menu).parent);
    }

    [Theory]
    [InlineData("SessionTitle")]
    [InlineData("SessionReturnButton")]
    public void A_popup_without_its_title_or_Return_button_gets_a_warning_and_no_toggle(string missing)
    {
        UISessionSettings menu = OpenMenu();
        // The menu opens before the plug-in loads, so the rename happens before anything is
        // mounted, and BaseShow(true) meets a popup without that element.
        Find(menu, missing).name = "Renamed";
        LoadPlugin();
        menu.BaseShow(true);
        Assert.Null(Toggle(menu));
        Assert.Contains("Native Session title or Return button not found", log.ToString());
    }

    [Fact]
    public void Hiding_the_popup_mounts_nothing()
    {
        UISessionSettings menu = OpenMenu();
        LoadPlugin();
        // Here too the plug-in loads after the menu, so only BaseShow(true) mounts the toggle;
        // BaseShow(false) leaves it absent.
        menu.BaseShow(false);
        Assert.Null(Toggle(menu));
        menu.BaseShow(true);
        Assert.NotNull(Toggle(menu));
    }

    [Fact]
    public void Show_the_toggle_appears_only_while_hosting_and_names_the_games_mode()
    {
        LoadPlugin();
        UISessionSettings menu = OpenMenu();
        Engine.RunFrames(5);
        Assert.Equal(DisplayStyle.None, Toggle(menu).style.display.value);
        StoneWardsNetworkManager.Instance.StartHost(LobbyVisibility.FriendsOnly);
        menu.BaseShow(true);
        Assert.Equal(DisplayStyle.Flex, Toggle(menu).style.display.value);
        Assert.Equal("VISIBILITY: FRIENDS", Toggle(menu).text);
        Assert.Equal("Click to switch Friends / Public.", Toggle(menu).tooltip);
    }

    [Theory]
    [InlineData("plain client")]
    [InlineData("not the owner")]
    [InlineData("other mode")]
    public void The_toggle_hides_from_a_plain_client_a_host_who_does_not_own_the_lobby_and_an_other_mode(string who)
    {
        UISessionSettings menu = HostAndShow();
        // Each row breaks one condition for showing the toggle: the server stops, Steam reports
        // user 2 as lobby owner, or the game's mode becomes Private.
        if (who == "plain client") Mirror.NetworkServer.active = false;
        else if (who == "not the owner") SteamMatchmaking.SetLobbyOwner(Lobby, new CSteamID(2UL));
        else StoneWardsNetworkManager.Instance.SetHostedLobbyVisibility(LobbyVisibility.Private);
        Engine.RunFrames(5);
        Assert.Equal(DisplayStyle.None, Toggle(menu).style.display.value);
    }

    [Theory]
    [InlineData("FALSE", "The game's join lock remains active after changing visibility.")]
    [InlineData("true", "Click to switch Friends / Public.")]
    public void The_tooltip_tells_of_the_join_lock_only_when_Joinable_is_false_in_any_case(string joinable, string tooltip)
    {
        UISessionSettings menu = HostAndShow();
        SteamMatchmaking.SetLobbyData(Lobby, "Joinable", joinable);
        Engine.RunFrames(5);
        Assert.Equal(tooltip, Toggle(menu).tooltip);
    }

    [Fact]
    public void Toggle_a_click_switches_Steam_and_the_game_to_Public_and_a_second_back_to_Friends()
    {
        UISessionSettings menu = HostAndShow();
        // Two clicks make a round trip: each one flips both the Steam lobby type and the game's
        // own setting, and the label follows.
        Toggle(menu).SendEvent(new ClickEvent());
        AssertVisibility(ELobbyType.k_ELobbyTypePublic, LobbyVisibility.Public);
        Assert.Equal("VISIBILITY: PUBLIC", Toggle(menu).text);
        Toggle(menu).SendEvent(new ClickEvent());
        AssertVisibility(ELobbyType.k_ELobbyTypeFriendsOnly, LobbyVisibility.FriendsOnly);
        Assert.Equal("VISIBILITY: FRIENDS", Toggle(menu).text);
    }

    [Fact]
    public void A_click_from_a_host_who_no_longer_owns_the_lobby_changes_nothing_and_says_why()
    {
        UISessionSettings menu = HostAndShow();
        // User 2 takes ownership, so the click must leave both FriendsOnly values in place and log
        // the reason.
        SteamMatchmaking.SetLobbyOwner(Lobby, new CSteamID(2UL));
        Toggle(menu).SendEvent(new ClickEvent());
        AssertVisibility(ELobbyType.k_ELobbyTypeFriendsOnly, LobbyVisibility.FriendsOnly);
        Assert.Contains("not the owner of an active Steam lobby", log.ToString());
    }

    [Fact]
    public void Expand_grows_the_popup_and_its_player_list_by_82_once_and_only_while_hosting()
    {
        LoadPlugin();
        UISessionSettings menu = OpenMenu();
        Engine.RunFrames(5);
        // Before hosting the popup stays at 400; hosting takes it to 482, and the list ends at
        // 332, so by the 82 in the test's name it started at 250.
        Assert.Equal(400f, Height(menu, "SessionSettings"));
        StoneWardsNetworkManager.Instance.StartHost(LobbyVisibility.FriendsOnly);
        Engine.RunFrames(10);
        Assert.Equal(482f, Height(menu, "SessionSettings"));
        Assert.Equal(332f, Height(menu, "SessionPlayerList"));
    }

    [Theory]
    [InlineData("SessionSettings", 199f)]
    [InlineData("SessionPlayerList", 99f)]
    public void Expansion_waits_until_the_popup_and_list_heights_have_resolved(string element, float unresolved)
    {
        UISessionSettings menu = HostAndShow();
        float resolved = Height(menu, element);
        // While the height reads 199 or 99 it must stay untouched. Once the earlier value returns,
        // it grows by 82, so a popup restored to 400 ends at 482.
        Find(menu, element).style.height = unresolved;
        Engine.RunFrames(5);
        Assert.Equal(unresolved, Height(menu, element));
        Find(menu, element).style.height = resolved;
        Engine.RunFrames(5);
        Assert.Equal(resolved + 82f, Height(menu, element));
    }

    [Fact]
    public void A_new_popup_is_expanded_again()
    {
        HostAndShow();
        // Expansion is per popup: the first menu was already grown, yet a second one opened
        // afterwards must also reach 482 within five frames.
        Engine.RunFrames(5);
        UISessionSettings second = OpenMenu();
        Engine.RunFrames(5);
        Assert.Equal(482f, Height(second, "SessionSettings"));
    }

    [Fact]
    public void Highlight_pointer_and_focus_swap_to_the_hover_frame_and_back()
    {
        LoadPlugin();
        Button toggle = Toggle(OpenMenu());
        // Pointer and focus pairs run through the same checks, so either kind of highlight must
        // swap and restore both frame and text color.
        foreach ((EventBase on, EventBase off) in new (EventBase, EventBase)[]
                 { (new PointerEnterEvent(), new PointerLeaveEvent()), (new FocusInEvent(), new FocusOutEvent()) })
        {
            toggle.SendEvent(on);
            Assert.Equal("StonewardsSessionVisibility_HoverFrame", toggle.style.backgroundImage.value.name);
            Assert.Equal(new Color(1f, .97f, .83f, 1f), toggle.style.color.value);
            toggle.SendEvent(off);
            Assert.Equal("StonewardsSessionVisibility_NormalFrame", toggle.style.backgroundImage.value.name);
            Assert.Equal(new Color(.96f, .94f, .88f, 1f), toggle.style.color.value);
        }
    }

    [Theory]
    [InlineData(false, 0.75f, 0.64f, 0.45f, 0.20f, 0.25f, 0.31f)]
    [InlineData(true, 0.97f, 0.85f, 0.60f, 0.27f, 0.33f, 0.40f)]
    public void The_frame_has_stepped_clear_corners_a_light_border_and_a_dark_middle(bool hovered, float br, float bg, float bb, float ir, float ig, float ib)
    {
        LoadPlugin();
        Button toggle = Toggle(OpenMenu());
        if (hovered) toggle.SendEvent(new PointerEnterEvent());
        Texture2D frame = toggle.style.backgroundImage.value;
        // On the bottom row, x 0 and x 24 must be clear corner pixels, x 8 must be border color,
        // and (16,16) must be the dark middle.
        Assert.Equal(Color.clear, frame.GetPixel(0, 0));
        Assert.Equal(Color.clear, frame.GetPixel(24, 0));
        Assert.Equal(new Color(br, bg, bb, 1f), frame.GetPixel(8, 0));
        Assert.Equal(new Color(ir, ig, ib, 1f), frame.GetPixel(16, 16));
    }

    [Fact]
    public void Unload_removes_the_patches_and_destroys_the_frame_textures()
    {
        SessionVisibilityPlugin plugin = LoadPlugin();
        Texture2D frame = Toggle(OpenMenu()).style.backgroundImage.value;
        UnityEngine.Object.Destroy(plugin);
        // Uses == rather than Assert.Null because Unity's overloaded operator reports a destroyed
        // object as null while the reference stays set.
        Assert.True(frame == null);
        // HasAnyPatches looks up patches under the plug-in's Guid as the Harmony owner id; none
        // may remain.
        Assert.False(Harmony.HasAnyPatches(SessionVisibilityPlugin.Guid));
        // With the patches gone, a newly opened menu gets no toggle.
        Assert.Null(Toggle(OpenMenu()));
    }
}
