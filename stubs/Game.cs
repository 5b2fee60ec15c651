// Stand-in for the game: its network manager and lobby visibility, its Steam lobby holder and its
// Esc > Session popup.
using System.Runtime.CompilerServices;
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.UIElements;

public enum LobbyVisibility
{
    Private = 0,
    FriendsOnly = 1,
    Public = 2
}

public sealed class StoneWardsNetworkManager
{
    public static StoneWardsNetworkManager Instance { get; } = new StoneWardsNetworkManager();

    public LobbyVisibility HostedLobbyVisibility { get; private set; }

    public void SetHostedLobbyVisibility(LobbyVisibility visibility) => HostedLobbyVisibility = visibility;

    // Runs the server and a local client, and opens a Steam lobby of the same visibility.
    public void StartHost(LobbyVisibility visibility)
    {
        NetworkServer.active = NetworkClient.active = true;
        HostedLobbyVisibility = visibility;
        SteamLobby.Instance.currentLobbyID = SteamMatchmaking.CreateLobby((ELobbyType)(int)visibility).m_SteamID;
    }

    public void StopHost()
    {
        NetworkServer.active = NetworkClient.active = false;
        SteamMatchmaking.LeaveLobby(new CSteamID(SteamLobby.Instance.currentLobbyID));
        SteamLobby.Instance.currentLobbyID = 0UL;
    }
}

public sealed class SteamLobby
{
    public static SteamLobby Instance = new SteamLobby();

    public ulong currentLobbyID;
}

// Sits beside a UIDocument, whose root it fills on Awake.
public sealed class UISessionSettings : MonoBehaviour
{
    private VisualElement screen;

    private void Awake()
    {
        screen = new VisualElement { name = "SessionSettings" };
        screen.style.height = 400f;
        screen.style.backgroundColor = new Color(0.08f, 0.09f, 0.12f, 0.95f);
        VisualElement header = new VisualElement { name = "SessionHeader" };
        header.style.backgroundColor = new Color(0.85f, 0.55f, 0.18f, 1f);
        VisualElement titleBar = new VisualElement { name = "SessionTitleBar" };
        titleBar.Add(new Label { name = "SessionTitle", text = "SESSION" });
        header.Add(titleBar);
        ScrollView players = new ScrollView { name = "SessionPlayerList" };
        players.style.height = 250f;
        Button returnButton = new Button(() => BaseShow(false)) { name = "SessionReturnButton", text = "RETURN" };
        returnButton.AddToClassList("menu-button");
        returnButton.style.unityFont = new Font { name = "MenuFont" };
        screen.Add(header);
        screen.Add(players);
        screen.Add(returnButton);
        GetComponent<UIDocument>().rootVisualElement.Add(screen);
        BaseShow(false);
    }

    // Kept out of line so that a patch on it runs whoever calls it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BaseShow(bool show) => screen.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
}
