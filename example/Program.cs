// Does the host's part: loads the plug-in as the mod loader does, then plays the game's Esc > Session
// popup through the stand-ins and prints what a player would see after each step.
using System;
using Steamworks;
using StonewardsSessionVisibility;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Main adds the plug-in to its own GameObject before any menu exists, so the menu opened next
/// already carries the toggle. Between steps it advances the frame loop with Engine.RunFrames so
/// the plug-in's per-frame work can catch up. Clicks and pointer events go straight to the Button
/// found by name. Print reads everything back from the shared singletons and the document tree.
/// </summary>
static class Program
{
    static UISessionSettings OpenSessionMenu()
    {
        GameObject menu = new GameObject("SessionMenu");
        menu.AddComponent<UIDocument>();
        return menu.AddComponent<UISessionSettings>();
    }

    static Button Toggle(UISessionSettings menu) =>
        menu.GetComponent<UIDocument>().rootVisualElement.Q<Button>("StonewardsSessionVisibilityToggle");

    static void Print(string step, UISessionSettings menu)
    {
        VisualElement root = menu.GetComponent<UIDocument>().rootVisualElement;
        Button button = Toggle(menu);
        // Null means the toggle was never mounted; a display of None means it exists but is
        // hidden, as it is before hosting.
        string seen = button == null ? "no button"
            : button.style.display.value == DisplayStyle.None ? "button hidden"
            : $"button '{button.text}' ({button.style.backgroundImage.value.name}), tooltip '{button.tooltip}'";
        ulong lobby = SteamLobby.Instance.currentLobbyID;
        // A lobby id of 0 is printed as no lobby and is never passed to GetLobbyType.
        string steam = lobby == 0UL ? "no lobby" : SteamMatchmaking.GetLobbyType(new CSteamID(lobby)).ToString();
        Console.WriteLine($"== {step}: {seen}; popup {root.Q<VisualElement>("SessionSettings").resolvedStyle.height}, " +
            $"list {root.Q<ScrollView>("SessionPlayerList").resolvedStyle.height}; Steam {steam}; " +
            $"game {StoneWardsNetworkManager.Instance.HostedLobbyVisibility}");
    }

    static void Main()
    {
        SessionVisibilityPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<SessionVisibilityPlugin>();
        UISessionSettings menu = OpenSessionMenu();
        Engine.RunFrames(5);
        Print("menu created, not hosting", menu);

        StoneWardsNetworkManager.Instance.StartHost(LobbyVisibility.FriendsOnly);
        menu.BaseShow(true);
        // Ten frames let the plug-in grow the popup; the tests expect 400 to become 482 while
        // hosting.
        Engine.RunFrames(10);
        Print("hosting, Esc > Session shown", menu);

        Button button = Toggle(menu);
        button.SendEvent(new ClickEvent());
        Print("clicked", menu);

        button.SendEvent(new PointerEnterEvent());
        Print("pointer over the button", menu);

        // With Joinable false, the tests expect the tooltip to warn that the game's join lock
        // stays on once frames have run.
        SteamMatchmaking.SetLobbyData(new CSteamID(SteamLobby.Instance.currentLobbyID), "Joinable", "false");
        Engine.RunFrames(5);
        Print("lobby's Joinable set to false", menu);

        button.SendEvent(new ClickEvent());
        Print("clicked again", menu);

        UnityEngine.Object.Destroy(plugin);
        Print("plug-in destroyed, new menu", OpenSessionMenu());
    }
}
